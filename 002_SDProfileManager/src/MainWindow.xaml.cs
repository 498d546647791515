/*
 * Lists the profile folders under a chosen root and lets the user tick them. On update it writes a
 * marker into each ticked profile's manifest.json and rewrites the Profiles array in the plugin
 * folder's manifest.json to list the ticked profiles. UpdateRoot sets the path fields that
 * FindProfiles and UpdateAlrotecManifest read, so it must run first. The constructor points it at
 * the default folder under roaming AppData, and Window_Loaded fills the list. FindProfiles
 * rebuilds the shared Profiles collection, which the list box shows and every button handler reads
 * or changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using System.Windows.Forms;
using SDProfileManager.Properties;
using System.Reflection;

namespace SDProfileManager
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Cleared and refilled in place by FindProfiles and never reassigned here, so the item
        /// source bound in the constructor stays valid.
        /// </summary>
        public ObservableCollection<Profile> Profiles { get; set; }
        /// <summary>
        /// Set only by UpdateRoot; the other three paths are built from it.
        /// </summary>
        string ElgatoRoot = "";
        string ElgatoProfilesRoot = "";
        string ElgatoPluginsRoot = "";        
        string AlrotecPluginRoot = "";

        public MainWindow()
        {
            InitializeComponent();           
            Profiles = new ObservableCollection<Profile>();
            string ApplicationData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            // The result is ignored. If the default folder is missing, the status shows the
            // failure and the later FindProfiles finds no profiles folder, so the list stays
            // empty.
            UpdateRoot(ApplicationData + @"\Elgato\StreamDeck");
                        
            listProfiles.ItemsSource = Profiles;            
            lblVersion.Content = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void SetStatus(string s)
        {
            // s is a resource key, not display text. FindResource throws if the application has no
            // resource with that key, so every status key used here needs an entry.
            lblStatus.Content = System.Windows.Application.Current.FindResource(s);
        }

        private bool UpdateProfileManifest(Profile profile)
        {
            bool Result = true;
            try
            {
                // Only a ticked profile whose manifest lacks InstalledByPluginUUID is rewritten, and
                // an existing mark is never removed here. Any failure returns false; a profile with
                // nothing to write returns true.
                if (profile.IsLinked && profile.json["InstalledByPluginUUID"] == null)
                {
                    // PreconfiguredName is copied from Name, which LoadProfileManifest read from
                    // this same manifest.
                    profile.json["InstalledByPluginUUID"] = "com.elgato.alrotec";
                    profile.json["PreconfiguredName"] = profile.Name;
                    var options = new JsonSerializerOptions() { WriteIndented = true  };
                    string json = profile.json.ToJsonString(options);
                    // A StreamWriter opened without an append flag replaces the whole file. A
                    // ticked profile whose manifest never loaded has a null json, throws on the
                    // check above and so returns false.
                    using (StreamWriter outputFile = new StreamWriter(profile.Path + @"\manifest.json"))
                    {
                        outputFile.Write(json);
                    }
                }
            }
            catch (Exception ex) 
            { 
                Result = false;
            }
            return Result;
        }

        private bool UpdateAlrotecManifest()
        {
            // Any failure here, such as a missing file, invalid JSON or no Profiles array, throws
            // to the caller; the method itself only ever returns true.
            string fileName = AlrotecPluginRoot + @"\manifest.json";
            string json;
            using (StreamReader sr = new StreamReader(fileName))
            {
                json = sr.ReadToEnd();
            }

            // Reset first so that flags from an earlier update don't linger for names that have
            // left the plugin's list.
            foreach (Profile profile in Profiles)
                profile.IsInManifest = false;

            JsonNode jsonNode = JsonNode.Parse(json);
            var jsonProfile = jsonNode["Profiles"] as JsonArray;
            int cnt = 0;
            foreach (var item in jsonProfile)
            {
                var js = item["Name"];
                foreach (Profile profile in Profiles)
                {
                    // The two-argument String.Compare is case-sensitive and uses the current
                    // culture. Every profile with a matching name is marked and takes that entry's
                    // DeviceType.
                    if (String.Compare(profile.Name, js.GetValue<string>()) == 0)
                    {
                        profile.IsInManifest = true;
                        profile.DeviceType = (int)item["DeviceType"];
                    }                    
                }
            }
            
            // The new array is built from Profiles alone, in their sorted order, so unticked
            // profiles and old entries that match no profile are dropped. Example: old
            // [{A,2},{Z,1}] with A and B ticked and C not gives [{A,2},{B,0}].
            JsonArray jsonArray = new JsonArray();            
            foreach (Profile profile in Profiles)
            {
                if (profile.IsLinked && profile.IsInManifest)
                {
                    JsonObject profileObject = new JsonObject()
                    {
                        ["Name"] = profile.Name,
                        ["DeviceType"] = profile.DeviceType
                    };
                    jsonArray.Add(profileObject);                    
                }
                else if (profile.IsLinked && !profile.IsInManifest)
                {
                    // cnt never changes after it is declared, so a newly listed profile gets
                    // DeviceType 0.
                    JsonObject profileObject = new JsonObject()
                    {
                        ["Name"] = profile.Name,
                        ["DeviceType"] = cnt
                    };
                    jsonArray.Add(profileObject);
                }
            }            
            // Only the Profiles value is replaced; the manifest's other properties are written
            // back as they were read.
            jsonNode["Profiles"] = jsonArray;                        

            var options = new JsonSerializerOptions() { WriteIndented = true };
            var jsonString = jsonNode.ToJsonString(options);
            using (StreamWriter outputFile = new StreamWriter(fileName))
            {
                outputFile.Write(jsonString);
            }

            return true;
        }



        private void LoadProfileManifest(Profile profile)
        {
            // Any read or parse failure is swallowed. The profile then keeps only Path and Uuid,
            // with a null Name and IsLinked false, and still shows in the list.
            try
            {
                using (StreamReader sr = new StreamReader(profile.Path + @"\manifest.json"))
                {
                    profile.Manifest = sr.ReadToEnd();
                }
                profile.json = JsonNode.Parse(profile.Manifest);
                profile.Name = (string)profile.json["Name"];
                // A marker left by an earlier update makes the profile load ticked; without one,
                // IsLinked keeps its default of false.
                if (profile.json["InstalledByPluginUUID"] != null)
                {
                    profile.IsLinked = true;
                }
            }
            catch (Exception ex) 
            { 

            }
        }

        private void FindProfiles()
        {
            // The list is cleared even when the profiles folder is missing, so a bad root leaves
            // it empty.
            Profiles.Clear();
            if (Directory.Exists(ElgatoProfilesRoot))
            {
                var dirs = System.IO.Directory.GetDirectories(ElgatoProfilesRoot);
                foreach (var item in dirs)
                {
                    string RootName = System.IO.Path.GetFileName(item);
                    // Uuid is the folder name. The profile is added before its manifest loads, so
                    // a folder whose manifest can't be read is still listed.
                    Profile profile = new Profile() { Path = item, Uuid = RootName };
                    Profiles.Add(profile);
                    LoadProfileManifest(profile);
                }
                // Sorting uses Profile.CompareTo after all manifests are loaded; profiles with a
                // null Name come first.
                Profiles.Sort();
            }
        }

        private bool UpdateRoot(string path)
        {
            SetStatus("strPathCheck");
            ElgatoRoot = path;
            // For a root of C:\X this gives C:\X\ProfilesV2, C:\X\Plugins and
            // C:\X\Plugins\com.elgato.alrotec.sdPlugin.
            ElgatoProfilesRoot = ElgatoRoot + @"\ProfilesV2";
            ElgatoPluginsRoot = ElgatoRoot + @"\Plugins";
            AlrotecPluginRoot = ElgatoPluginsRoot + @"\com.elgato.alrotec.sdPlugin";
            tbRootFolder.Text = ElgatoRoot;
            
            // Returns true whenever the root, Plugins and ProfilesV2 folders exist, even if the
            // plugin folder is missing, so the profile list can still load; that case only changes
            // the status.
            if (Directory.Exists(path) && Directory.Exists(ElgatoPluginsRoot) && Directory.Exists(ElgatoProfilesRoot))
            {
                if (Directory.Exists(AlrotecPluginRoot))
                {
                    SetStatus("strPathSuccess");                    
                }
                else
                {
                    SetStatus("strNoDriver");                    
                }
                return true;                                    
            }
            else
            {
                SetStatus("strPathFailed");                
                return false;
            }            
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {            
            using (var dialog = new FolderBrowserDialog())
            {
                // The dialog opens at the current root. Cancelling changes nothing, and a root
                // that fails the check empties the list so the old root's profiles aren't left on
                // show.
                dialog.SelectedPath = tbRootFolder.Text;
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (UpdateRoot(dialog.SelectedPath))
                    {
                        FindProfiles();
                    }
                    else
                    {
                        Profiles.Clear();
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks, so when a matching process is running, profiles load only after
            // the info window closes.
            if (StreamDeckInfo.CheckForStreamDeckApp())
            {
                StreamDeckInfo info = new StreamDeckInfo();
                info.ShowDialog();
            }
            FindProfiles();
        }

        private void btnRefreshProfiles_Click(object sender, RoutedEventArgs e)
        {
            FindProfiles();
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Ticking only changes IsLinked in memory, and the list updates through
            // PropertyChanged; nothing is written until Update is pressed.
            foreach (Profile profile in Profiles)
            {
                profile.IsLinked = true;
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            SetStatus("strUpdate");            
            try
            {                
                // Profile manifests are written before the plugin manifest and are not undone if
                // that later step throws. A profile manifest that fails is reported once the
                // plugin manifest has been written.
                bool profilesUpdated = true;
                foreach (Profile profile in Profiles)
                {
                    if (!UpdateProfileManifest(profile))
                        profilesUpdated = false;
                }
                if (UpdateAlrotecManifest() && profilesUpdated)
                {
                    SetStatus("strUpdateSuccess");
                }
                else
                {
                    SetStatus("strUpdateFailed");
                }
            }
            catch (Exception ex)
            {
                // Reached when UpdateAlrotecManifest throws, for example when the root passed
                // UpdateRoot with the no-plugin status and the plugin manifest can't be read.
                SetStatus("strUpdateFailed");
            }
        }

        private void btnClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (Profile profile in Profiles)
            {
                // Unticked profiles are left out of the plugin's list on the next update, but
                // their own manifests keep the marker, so they load ticked again after a refresh.
                profile.IsLinked = false;
            }
        }
    }
}
