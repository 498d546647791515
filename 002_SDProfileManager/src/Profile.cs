/*
 * Holds one profile folder: its path, folder name, manifest text and parsed JSON, plus the tick
 * state and plugin-list data used during an update. Only Uuid, Path, Name and IsLinked notify
 * bound views through Set.
 */
using System;
using System.Text.Json.Nodes;

namespace SDProfileManager
{
    public class Profile : ObservableBase, IComparable
    {
        private string _Uuid;        
        private string _Name;
        private string _Path;
        private bool _IsLinked;

        public string Uuid { 
            get => _Uuid;
            set => Set(ref _Uuid, value);
        }
        public string Path
        {
            get => _Path;
            set => Set(ref _Path, value);
        }
        public string Name
        {
            get => _Name;
            set => Set(ref _Name, value);
        }
       
        public string Manifest { get; set; }        
        public JsonNode json { get; set; }
        public bool IsLinked
        {
            get => _IsLinked;
            set => Set(ref _IsLinked, value);
        }
        public bool IsInManifest { get; set; }
        public int DeviceType { get; set; }
        /// <summary>
        /// Orders by Name with the culture-aware String.Compare, so null names come first;
        /// comparing with anything but a Profile throws InvalidCastException.
        /// </summary>
        public int CompareTo(object o)
        {
            Profile other = (Profile)o;            
            return String.Compare(Name, other.Name);
        }
    }
}
