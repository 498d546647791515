using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace velbeVel
{
    /// <summary>
    /// This is the JSON envelope for traffic in both directions over UDP.
    /// </summary>
    public class GUIMessage
    {
        //  This is the structure of every message sent or recieved between the GUI and contoller (stored in JSON format)
        //  control: <the name of the GUI element sending or recieving the message>
        //  type: <the type of the message - one of {ParameterUpdate, Event} - sent FROM the GUI
        //  key: <the URL-like location of either the field being updated or the event being sent from the GUI>
        //  value: the value to be updated
        [JsonProperty(Required = Required.Default)]
        public string control;
        /// <summary>
        /// type and key are required, so incoming JSON without them fails deserialization.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public string type;
        [JsonProperty(Required = Required.Always)]
        public string key;
        /// <summary>
        /// value may be any JSON. Arrays arrive as JArray, objects as JObject and integers as
        /// Int64.
        /// </summary>
        [JsonProperty(Required = Required.Default)]
        public object value;
    }
}
