/*
 * Rewrites an XML show file so that device, variable and expression references carrying the
 * "Showmaster" prefix point to "Manager", and module names ending in ".mxm6" become ".mxm".
 * Convert opens InputFileName, can skip a fixed 1104-byte binary prefix that it keeps in Header,
 * parses the rest as XML and passes the root to ProcessXML. ProcessXML leaves files whose
 * ProductVersion begins with "7" untouched. When edits were made, Convert writes the prefix back,
 * followed by the edited XML, to either the input file or OutputFileName. Progress messages go out
 * through eventLog, which is raised without a null check, so it needs a subscriber whenever a
 * conversion runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace MShowConvertor
{
    public class ShowConvertor
    {
        public delegate void delegateLog(string txt);

        /// <summary>
        /// Filled by Convert only when CheckHeader is set, and written back unchanged in front of
        /// the converted XML.
        /// </summary>
        private byte[] Header;

        public event delegateLog eventLog;

        public string InputFileName { get; set; }
        public string OutputFileName { get; set; }

        /// <summary>
        /// When true, the result overwrites InputFileName and OutputFileName is ignored.
        /// </summary>
        public bool ConvertInPlace { get; set; }
        /// <summary>
        /// When true, the first 1104 bytes are treated as an opaque binary prefix: they are kept
        /// out of XML parsing and copied into the output as they are.
        /// </summary>
        public bool CheckHeader { get; set; }

        public ShowConvertor()
        {

        }


        /// <summary>
        /// Prefixed text ("Showmaster." becomes "Manager.") is replaced inside the Action and
        /// Description attributes and in the Text of every descendant Expression. ObjectParams Name
        /// values, and Ref Name values whose Type contains "Device", are replaced whole with
        /// "Manager" when they merely contain "Showmaster". For example, a Ref with Type "Device"
        /// and Name "Showmaster" ends up with the Name "Manager". Missing attributes are skipped.
        /// </summary>
        private void ProcessCueElement(XElement xCue)
        {
            XAttribute xAction = xCue.Attribute("Action");
            if (xAction != null)
            {
                if (xAction.Value.Contains("Showmaster."))
                {
                    xAction.Value = xAction.Value.Replace("Showmaster.", "Manager.");
                }
            }
            XAttribute xDescription = xCue.Attribute("Description");
            if (xDescription != null)
            {
                if (xDescription.Value.Contains("Showmaster."))
                {
                    xDescription.Value = xDescription.Value.Replace("Showmaster.", "Manager.");
                }

            }
            var CueParams = xCue.Descendants("ObjectParams");
            foreach (var oParams in CueParams)
            {
                XAttribute attrs = oParams.Attribute("Name");
                if (attrs != null)
                {
                    if (attrs.Value.Contains("Showmaster"))
                    {
                        attrs.Value = "Manager";
                    }
                }
            }
            var CueExpressions = xCue.Descendants("Expression");
            foreach (var oExpre in CueExpressions)
            {
                XAttribute attr = oExpre.Attribute("Text");
                if (attr != null)
                {
                    if (attr.Value.Contains("Showmaster."))
                    {
                        attr.Value = attr.Value.Replace("Showmaster.", "Manager.");
                    }
                }
            }
            var CueTextRef = xCue.Descendants("Ref");
            foreach (var oTextRef in CueTextRef)
            {
                XAttribute attTextRefType = oTextRef.Attribute("Type");
                XAttribute attTextRefName = oTextRef.Attribute("Name");
                if ((attTextRefType != null) && (attTextRefName != null))
                {
                    if ((attTextRefType.Value.Contains("Device")) && (attTextRefName.Value.Contains("Showmaster")))
                    {
                        attTextRefName.Value = "Manager";
                    }
                }
            }
        }

        /// <summary>
        /// Only ModuleName changes, and ".mxm6" is replaced wherever it appears, so "Dmx.mxm6"
        /// becomes "Dmx.mxm".
        /// </summary>
        private void ProcessNonManagerDevice(XElement xDev)
        {
            XAttribute dAttr = xDev.Attribute("ModuleName");
            if (dAttr != null)
            {
                if (dAttr.Value.Contains(".mxm6"))
                {
                    dAttr.Value = dAttr.Value.Replace(".mxm6", ".mxm");
                }
            }
        }
        /// <summary>
        /// Unlike cue processing, this assumes the device has a Name attribute, a Variables child
        /// and a DeviceData/Variables child, and that each variable has a Name. If any of these is
        /// missing, a NullReferenceException is thrown. For example, "Showmaster.Time" becomes
        /// "Manager.Time".
        /// </summary>
        private void ProcessManagerDevice(XElement xDev)
        {
            //Manager            
            eventLog("Changing Root Device Name");
            xDev.Attribute("Name").Value = "Manager";

            eventLog("Changing Root Device Variable Names");
            var DeviceVariables = xDev.Element("Variables").Elements();
            foreach (var DV in DeviceVariables)
            {
                string szName = DV.Attribute("Name").Value;
                if (szName.Contains("Showmaster."))
                {
                    DV.Attribute("Name").Value = szName.Replace("Showmaster.", "Manager.");
                }
            }

            eventLog("Changing Root Device Data Variable Names");
            var DeviceVariablesData = xDev.Element("DeviceData").Element("Variables").Elements();
            foreach (var DV in DeviceVariablesData)
            {
                string szName = DV.Attribute("Name").Value;
                if (szName.Contains("Showmaster."))
                {
                    DV.Attribute("Name").Value = szName.Replace("Showmaster.", "Manager.");
                }
            }
        }

        /// <summary>
        /// Devices are handled first, then Tasks, then CuesLibrary. Changing attribute values while
        /// Descendants is being enumerated lazily is fine, because the element tree itself is not
        /// restructured.
        /// </summary>
        private void UpdateManagerDevice(XElement Doc)
        {
            /*
             * Do these updates of varaible on the whole showfile
             */

            var ManagerDevices = Doc.Descendants("Device");
            foreach (var Device in ManagerDevices)
            {
                // Ignores case but compares the whole name, so "Showmaster2" counts as another
                // device and only has its module name converted. Every Device element needs a Name
                // attribute here.
                if (string.Compare(Device.Attribute("Name").Value, "Showmaster", true) == 0)
                {
                    ProcessManagerDevice(Device);
                }
                else
                {
                    ProcessNonManagerDevice(Device);
                }
            }

            eventLog("Changing Variable Names in Task Cues and start expressions");
            var tasks = Doc.Descendants("Tasks");
            foreach (var tData in tasks)
            {
                //Task Start Expression
                var expressions = tData.Descendants("Expression");
                // Descendants also reaches Expressions nested inside cues, so those are rewritten
                // here and again in ProcessCueElement. The second pass finds no "Showmaster."
                // left, so it changes nothing.
                foreach (var oExpre in expressions)
                {
                    XAttribute attr = oExpre.Attribute("Text");
                    if (attr != null)
                    {
                        if (attr.Value.Contains("Showmaster."))
                        {
                            attr.Value = attr.Value.Replace("Showmaster.", "Manager.");
                        }
                    }
                }

                //Task Cues Expresssions
                var Cues = tData.Descendants("Cue");
                foreach (XElement xCue in Cues)
                {
                    //Replacements here
                    ProcessCueElement(xCue);
                } //Cue


            }//Task

            eventLog("Changing Variable Names in Cues Library");
            var cLibs = Doc.Descendants("CuesLibrary");
            foreach (var cLibData in cLibs)
            {
                var Cues = cLibData.Descendants("Cue");
                foreach (XElement xCue in Cues)
                {
                    //Replacements here
                    ProcessCueElement(xCue);
                }//Cue
            }//Cues
        }

        /// <summary>
        /// A missing ProductVersion counts as needing an update. "7.1" returns false, while "6.5"
        /// returns true.
        /// </summary>
        private bool IsUpdateNeeded(XElement Doc)
        {
            XAttribute rootVersion = Doc.Attribute("ProductVersion");
            if (rootVersion != null)
            {
                if (rootVersion.Value.StartsWith("7"))
                    return false;
                else
                    return true;
            }
            return true;
        }

        /// <summary>
        /// Returns true once the update has run, even if nothing matched, so Convert still rewrites
        /// the file.
        /// </summary>
        private bool ProcessXML(XElement Doc)
        {
            if (IsUpdateNeeded(Doc))
            {
                UpdateManagerDevice(Doc);
                return true;
            }
            return false;
        }


        public bool Convert()
        {
            int fromLegacySize = 1104;

            XElement doc = null;

            if (CheckHeader)
            {
                // The prefix is read through its own stream, which is closed before the file is
                // opened again for parsing.
                using (FileStream stream = File.OpenRead(InputFileName))
                using (BinaryReader sr = new BinaryReader(stream))
                {
                    Header = sr.ReadBytes(fromLegacySize);
                }
            }

            bool SaveAtEnd = false;

            using (FileStream fs = File.OpenRead(InputFileName))
            {
                if (CheckHeader)
                {
                    // The seek makes XElement.Load start reading at the first byte after the
                    // prefix.
                    fs.Seek(fromLegacySize, SeekOrigin.Begin);
                }

                // The whole tree is loaded into memory, and this stream is closed before any
                // writing starts, which lets ConvertInPlace overwrite the same file.
                doc = XElement.Load(fs);

                SaveAtEnd = ProcessXML(doc);
            }



            if (SaveAtEnd == true)
            {
                string szSaveFileName;
                //Save the Stuff if needed
                if (ConvertInPlace == true)
                {
                    szSaveFileName = InputFileName;
                }
                else
                {
                    szSaveFileName = OutputFileName;
                }

                // FileMode.Create truncates an existing file, so the whole output is rebuilt from
                // Header and doc.
                using (FileStream fileStream = File.Open(szSaveFileName, FileMode.Create))
                {
                    if (CheckHeader)
                    {
                        fileStream.Write(Header, 0, fromLegacySize);
                    }

                    // XElement.Save writes an XML declaration and its own formatting, so the
                    // layout of the output can differ from the input.
                    doc.Save(fileStream);
                }
            }


            // The result is true whether or not a file was written; errors come out as exceptions
            // instead.
            return true;
        }


    }
}
