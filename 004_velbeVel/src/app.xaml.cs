using System;
using System.Windows;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text;
using System.IO;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace velbeVel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {

        UdpClient UdpSocket;
        int UDP_RX_PORT;
        int UDP_TX_PORT;

        Window requestWindow;

        //  When the GUI window is opened, create a UDP socket with the given port, and set the handling function 
        //  for incoming messages.  After that is done, create the form and show it
        private void Application_Startup(object sender, StartupEventArgs startupArgs)
        {

            //construct error log
            List<string> errors = new List<string>();
            try
            {
                // Args are: [0] layout file, [1] receive port, [2] send port, and an optional [3]
                // trace log path. A missing [3] just means no trace file.
                StreamWriter traceWriter = new StreamWriter(startupArgs.Args[3]);
                traceWriter.AutoFlush = true;
                Trace.Listeners.Add(new TextWriterTraceListener(traceWriter));
            }
            catch (System.IndexOutOfRangeException) { } //if there's no path given for the trace log just skip this step
            catch (UnauthorizedAccessException e) { errors.Add("Error creating log file: " + e.Message); }
            catch (IOException e) { errors.Add("Error creating log file: " + e.Message); }
            catch (System.Security.SecurityException e) { errors.Add("Error creating log file: " + e.Message); }

            //load the XAML and configure the connection
            object GUILayout = null;
            try
            {
                // Both ports are bound to loopback only: receive on UDP_RX_PORT, send to
                // UDP_TX_PORT.
                UDP_RX_PORT = Int32.Parse(startupArgs.Args[1]);
                UDP_TX_PORT = Int32.Parse(startupArgs.Args[2]);

                //load GUI or die
                using (FileStream fs = System.IO.File.Open(startupArgs.Args[0], System.IO.FileMode.Open))
                {
                    GUILayout = System.Windows.Markup.XamlReader.Load(fs);
                }
            }
            catch (System.ArgumentNullException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (System.IndexOutOfRangeException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (System.FormatException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (System.IO.FileNotFoundException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (System.UnauthorizedAccessException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (System.IO.PathTooLongException e) { errors.Add("Error starting GUI: " + e.Message); }
            catch (Exception) { ;}  //any other XAML loading exceptions (Xaml, NullReference, OutOfMemory)
                                    //should be handled by the loader/stylesheets 
            try
            {
                UdpSocket = new UdpClient(new IPEndPoint(IPAddress.Loopback, UDP_RX_PORT));
                // These three values build the Winsock SIO_UDP_CONNRESET control code, 0x80000000
                // | 0x18000000 | 12 = 0x9800000C.
                uint IOC_IN = 0x80000000; //from winsock.h
                uint IOC_VENDOR = 0x18000000; //from winsock.h
                uint SIO_UDP_CONNRESET = IOC_IN | IOC_VENDOR | 12; //from winsock.h
                // Passing a single zero byte turns connection-reset reporting off. Without it, an
                // ICMP "port unreachable" caused by an earlier send to a closed TX port makes the
                // next receive on this socket fail with a SocketException.
                UdpSocket.Client.IOControl((int)SIO_UDP_CONNRESET, new byte[] { System.Convert.ToByte(false) }, null);
            }
            catch (SocketException e)
            {
                errors.Add("Network Error: " + e.Message);
            }


            //display errors or close if they occurred
            if (errors.Count > 0)
            {
                // Errors are sent to the controller first and then shown locally. Sending may fail
                // if the socket or send port was never set up, which is why it is wrapped.
                try
                {
                    foreach (string e in errors)
                    {
                        FireMessage("", "Event", "Error", e);
                    }
                }
                catch (Exception) { ;}

                foreach (string e in errors)
                {
                    MessageBox.Show(e);
                }
                // Any startup error ends the process with exit code 1 before the window is shown.
                Environment.Exit(1);
            }

            //if no errors - show the GUI and start receiving
            requestWindow = (Window)GUILayout;
            // The window receives this application's resource dictionary, whose styles attach the
            // handlers below to its Buttons, TextBoxes, lists, PasswordBoxes and CheckBoxes.
            requestWindow.Resources = this.Resources;
            requestWindow.Show();
            // Receiving starts only once the window exists, because handlers look controls up on
            // requestWindow.
            UdpSocket.BeginReceive(UdpDataHandler, UdpSocket);
        }

        //  This is the callback from the UDP socket thread.  After receiving a message, it starts
        //  receiving again and passes the message on to ParseJSONMessage
        private void UdpDataHandler(IAsyncResult data)
        {
            UdpClient socket = data.AsyncState as UdpClient;
            IPEndPoint ipEndPoint = new IPEndPoint(0, 0);
            byte[] receivedBytes = new byte[0];

            try
            {
                receivedBytes = socket.EndReceive(data, ref ipEndPoint);
            }
            catch (SocketException)
            {
                //This can happen when the opposite socket is closed prior to this end.
                //It's safe to skip this because often it's just telling us we're shutting down.
            }

            // The receive is re-armed before the message is handled, so a slow handler or a modal
            // dialog does not stop datagrams arriving. Handling can therefore run on more than one
            // thread-pool thread at once.
            UdpSocket.BeginReceive(UdpDataHandler, UdpSocket);

            if (receivedBytes != null)
            {
                string recdata = Encoding.UTF8.GetString(receivedBytes);
                ParseJSONMessage(recdata);
            }
        }

        //  This method turns an incoming JSON string into a new GUIMessage class.  
        //  It then calls MessageDispatcher to handle the parsed message
        //  this method is seperate from MessageDispatch becuase Batch messages contain multipe 
        //  JSON strings - Batch messages are parsed individually, and their contained messages
        //  are passed to Message Dispatch, which then checks the type (possibly again containing
        //  a Batch)
        private void ParseJSONMessage(string JSON)
        {
            GUIMessage message = null;
            try
            {
                // Missing "type" or "key" makes this throw JsonSerializationException, which is
                // reported back as an Error event.
                message = JsonConvert.DeserializeObject<GUIMessage>(JSON);
            }
            catch (JsonSerializationException e)
            {
                FireMessage("", "Event", "Error", "JSON deserialization error: " + e.Message);
                return;
            }
            MessageDispatch(message);
        }

        //  This method checks the message type and dispatches the message to be 
        //  further handled accordingly
        private void MessageDispatch(GUIMessage message, bool silent = false)
        {
            switch (message.type)
            {
                case "ParameterUpdate":
                    {
                        ProcessIncomingUpdate(message, silent);
                        break;
                    }
                case "Event":
                    {
                        ProcessIncomingEvent(message, silent);
                        break;
                    }
                case "Batch":
                    {
                        // A Batch value must be a JSON array of complete messages. Members may
                        // themselves be Batches and are dispatched recursively.
                        JArray batch = message.value as JArray;
                        if (batch == null)
                        {
                            FireMessage("", "Event", "Error", "Invalid value type for Batch operation");
                            break;
                        }
                        for (int i = 0; i < batch.Count; i++)
                        {
                            try
                            {
                                // Every member except the last is dispatched silently, so list
                                // edits in a batch send their list state and selection once, after
                                // the final member.
                                GUIMessage temp = batch[i].ToObject<GUIMessage>();
                                if (i == batch.Count - 1) //last message of batch
                                {
                                    MessageDispatch(temp, silent: false);
                                }
                                else
                                {
                                    MessageDispatch(temp, silent: true);
                                }
                            }
                            catch (JsonSerializationException jse)
                            {
                                // A bad member is reported and skipped, and the remaining members
                                // are still dispatched.
                                String error = "Error reading Batch array member " + batch[i].ToString() + ": "
                                    + jse.Message;
                                FireMessage("", "Event", "Error", error);
                            }
                        }
                        break;
                    }
            }
        }

        //  This method dispatches the UI thread of the GUI to update the controll specified in the message and set
        //  the key (property) of the control to value.  The method is used by several different sender methods/event 
        //  handlers to synchronize the GUI state with the controller state.
        private void ProcessIncomingUpdate(GUIMessage incomingUpdate, bool silent = false)
        {
            // This runs on the socket callback thread. WPF controls may only be touched on the UI
            // thread, and Invoke blocks this thread until the update has been applied.
            this.Dispatcher.Invoke((Action)(() =>
                {
                    //find the control for the update
                    UIElement control = (UIElement)requestWindow.FindName(incomingUpdate.control);
                    if (control == null)
                    {
                        FireMessage(incomingUpdate.control, "Event", "Error", "Control not found");
                        return;
                    }

                    Type controlType = control.GetType();

                    //find the URL
                    PropertyInfo subProperty = controlType.GetProperty(incomingUpdate.key);
                    if (subProperty == null) //if the key wasn't found, return with a message
                    {
                        FireMessage(incomingUpdate.control, "Event", "Error", "Parameter " + incomingUpdate.key + " not found");
                        return;
                    }

                    //set the value
                    //with input so generic we need to take difference types and cast them correctly
                    //There should be a better way to do this, but I don't know how
                    switch (subProperty.PropertyType.ToString())
                    {
                        case "System.Windows.Visibility":
                            {
                                subProperty.SetValue(control, ConvertToVisibility(incomingUpdate.value), null);
                                break;
                            }
                        case "System.Int32":
                            {
                                // Newtonsoft deserializes JSON integers into an object field as
                                // Int64, so the value is narrowed here. A value outside the Int32
                                // range throws OverflowException.
                                subProperty.SetValue(control, Convert.ToInt32(incomingUpdate.value), null);
                                break;
                            }
                        case "System.Windows.Media.ImageSource":
                            {
                                // A plain string is taken as a relative or absolute path and
                                // wrapped in a BitmapImage. Any other value must already be an
                                // ImageSource.
                                if(incomingUpdate.value.GetType() == typeof(string)) //path does not include scheme
                                {
                                    BitmapImage bitmap = new BitmapImage();
                                    bitmap.BeginInit();
                                    bitmap.UriSource = new Uri(incomingUpdate.value.ToString(), UriKind.RelativeOrAbsolute);
                                    bitmap.EndInit();

                                    subProperty.SetValue(control, bitmap, null);
                                }
                                else //any other value is set as it is
                                { 
                                    subProperty.SetValue(control, incomingUpdate.value, null);
                                }
                                break;
                            }
                        default:
                            {
                                // The JSON value goes in unconverted, so it must already match the
                                // property type. For example, a JSON number arrives as Int64 or
                                // Double and cannot set a Double-only or String property of
                                // another type.
                                subProperty.SetValue(control, incomingUpdate.value, null);
                                break;
                            }
                    }
                }));
        }

        //  This method handles an event received from the API, as specified by the event in the GUIMessage.  This list 
        //  of events must be synchronized with the definitions in the XAML for the GUI - otherwise the GUI breaks.
        private void ProcessIncomingEvent(GUIMessage incomingEvent, bool silent = false)
        {
            switch (incomingEvent.key)
            {
                case "OpenFileDialog":
                    {
                        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                        dialog.Multiselect = true;
                        bool? result = dialog.ShowDialog();
                        if (result == true)
                        {
                            // Cancelling still answers, with an empty array, so the controller
                            // always receives a Files reply.
                            FireMessage("OpenFileDialog", "Event", "Files", dialog.FileNames);
                        }
                        else { FireMessage("OpenFileDialog", "Event", "Files", new string[0]); }
                        break;
                    }
                case "SaveFileDialog":
                    {
                        Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();
                        bool? result = dialog.ShowDialog();
                        if (result == true)
                        {
                            FireMessage("SaveFileDialog", "Event", "File", dialog.FileName);
                        }
                        else { FireMessage("SaveFileDialog", "Event", "File", dialog.FileName); }
                        break;
                    }
                case "OpenDirectoryDialog":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();
                                dialog.ShowDialog();
                                // SelectedPath is sent whatever the dialog result was.
                                FireMessage("OpenDirectoryDialog", "Event", "Directory", dialog.SelectedPath);
                            });
                        break;
                    }
                case "MessageBox":
                    {
                        // The value must be a JSON string. The call blocks the receiving thread
                        // until the box is dismissed.
                        MessageBox.Show((string)incomingEvent.value);
                        break;
                    }
                case "ApplicationExit":
                    {
                        Environment.Exit(0);
                        break;
                    }
                case "Heartbeat":
                    {
                        // Heartbeats are answered with key HeartbeatEcho and an empty JSON object
                        // as the value.
                        FireMessage("", "Event", "HeartbeatEcho");
                        break;
                    }
                case "AddEntry":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                // Entries are added as ListBoxItem because UpdateItemsControlState
                                // casts every item to ListBoxItem when it reports the list.
                                ListBoxItem item = new ListBoxItem { Content = incomingEvent.value.ToString() };
                                ItemsControl control = (ItemsControl)requestWindow.FindName(incomingEvent.control);
                                if (control == null)
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Control not found");
                                    return;
                                }
                                control.Items.Add(item);

                                // Suppressed for batch members other than the last, so the
                                // controller gets a single state report per batch.
                                if (!silent)
                                {
                                    UpdateItemsControlState(control, null);
                                    SelectorSelectionChange(control, null);
                                }
                            });
                        break;
                    }
                case "RemoveEntry":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                ListBoxItem item = new ListBoxItem();
                                item.Content = incomingEvent.value.ToString();

                                ItemsControl control = (ItemsControl)requestWindow.FindName(incomingEvent.control);
                                if (control == null)
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Control not found");
                                    return;
                                }
                                // For RemoveEntry the value is the zero-based index, not the entry
                                // text. An index outside the list throws
                                // ArgumentOutOfRangeException.
                                control.Items.RemoveAt(Convert.ToInt32(incomingEvent.value));

                                if (!silent)
                                {
                                    UpdateItemsControlState(control, null);
                                    SelectorSelectionChange(control, null);
                                }
                            });
                        break;
                    }
                case "ClearEntries":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                ItemsControl control = (ItemsControl)requestWindow.FindName(incomingEvent.control);
                                if (control == null)
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Control not found");
                                    return;
                                }
                                control.Items.Clear();

                                if (!silent)
                                {
                                    UpdateItemsControlState(control, null);
                                    SelectorSelectionChange(control, null);
                                }
                            });
                        break;
                    }
                case "ListEntries":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                ItemsControl control = (ItemsControl)requestWindow.FindName(incomingEvent.control);
                                if (control == null)
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Control not found");
                                    return;
                                }
                                UpdateItemsControlState(control, null);
                            });
                        break;
                    }
                case "GetType":
                    {
                        this.Dispatcher.Invoke((Action)delegate()
                            {
                                UIElement control = (UIElement)requestWindow.FindName(incomingEvent.control);
                                if (control == null)
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Control not found");
                                    return;
                                }

                                Type controlType = control.GetType();

                                string property = incomingEvent.value.ToString();

                                //find the URL
                                PropertyInfo subProperty = controlType.GetProperty(property);
                                if (subProperty == null) //if the key wasn't found, return with a message
                                {
                                    FireMessage(incomingEvent.control, "Event", "Error", "Parameter " + property + " not found");
                                    return;
                                }

                                // The reply reads "<property>: <full type name>", for example
                                // "Width: System.Double".
                                FireMessage(incomingEvent.control, "Event", "ParameterType", property + ": " + subProperty.PropertyType.ToString());
                            });
                        break;
                    }

            }
        }






        // ======================================================================= //
        // ============Event Handlers and Outgoing message Marshalers============== //
        // ======================================================================= //
        // Event handlers synchronize the state of the GUIRunner with the GUI state.
        // Every event specified in the XMLLayouts spec should have an event handler  
        // here, and every event handler in XAML should be specified in the XMLLayouts spec
        // ======================================================================= //


        private void SendEvent(object sender, RoutedEventArgs e)
        {
            Type senderType = sender.GetType();
            PropertyInfo name = senderType.GetProperty("Name");
            // The name is read by reflection so that any element type carrying a Name property can
            // use this handler.
            string senderName = (string)(name.GetValue(sender, null));

            // The key is the routed event name, for example "Click" or "GotFocus".
            FireMessage(senderName, "Event", e.RoutedEvent.Name);
        }
        private void SelectorSelectionChange(object sender, RoutedEventArgs e)
        {
            Selector source = (Selector)sender;
            // Only the sender is used, so callers may pass null args. SelectedIndex is -1 when
            // nothing is selected.
            FireMessage(source.Name, "ParameterUpdate", "SelectedIndex", source.SelectedIndex);
        }

        private void TextBoxChange(object sender, RoutedEventArgs e)
        {
            TextBox source = (TextBox)sender;
            FireMessage(source.Name, "ParameterUpdate", "Text", source.Text);
        }

        private void PasswordBoxChange(object sender, RoutedEventArgs e)
        {
            PasswordBox source = (PasswordBox)sender;
            FireMessage(source.Name, "ParameterUpdate", "Password", source.Password);
        }

        private void CheckBoxChecked(object sender, RoutedEventArgs e)
        {
            CheckBox source = (CheckBox)sender;
            FireMessage(source.Name, "ParameterUpdate", "IsChecked", true);
        }

        private void CheckBoxUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox source = (CheckBox)sender;
            FireMessage(source.Name, "ParameterUpdate", "IsChecked", false);
        }

        private void FireMessage(string source, string type, string key, object value)
        {
            GUIMessage message = new GUIMessage() { type = type, key = key, control = source, value = value };

            // Fields serialize in declaration order, for example
            // {"control":"okButton","type":"Event","key":"Click","value":{}}.
            string json = JsonConvert.SerializeObject(message);
            byte[] encodedData = Encoding.UTF8.GetBytes(json);
            IPEndPoint sendEP = new IPEndPoint(IPAddress.Loopback, UDP_TX_PORT);
            // Every send failure is swallowed, so reporting never interrupts UI or startup
            // handling.
            try
            {
                UdpSocket.Send(encodedData, encodedData.Length, sendEP);
            }
            catch (ArgumentNullException) { ; }
            catch (InvalidOperationException) { ; }
            catch (SocketException) { ; }
            catch (System.Exception) { ; }
        }


        //a secondary FireMessage
        private void FireMessage(string source, string type, string key)
        {
            // The value is an empty object, serialized as {}.
            FireMessage(source, type, key, new object());
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // This tells the controller the GUI is closing.
            FireMessage("", "Event", "ApplicationExit");
        }

        //needed because the enum Visibility won't name properly when the property type is converted to a string
        //instead, we need to use another parameter (bool) and convert it to the right kind of enum
        private Visibility ConvertToVisibility(object value)
        {
            // Matching is done on the lowercased ToString, so a JSON bool true ("True") matches
            // "true". "0", "false" and "hidden" give Hidden, "collapsed" gives Collapsed, and "1",
            // "true" and anything unmatched give Visible.
            Dictionary<string, int> visibilityMap = new Dictionary<string, int>
            {
                {"0", 0},
                {"false", 1},
                {"hidden", 2},
                {"collapsed", 3},
                {"1", 4},
                {"true", 5},
            };

            if (visibilityMap.ContainsKey(value.ToString().ToLower()))
            {
                switch (visibilityMap[value.ToString().ToLower()])
                {
                    case 0:
                    case 1:
                    case 2:
                        {
                            return Visibility.Hidden;
                        }
                    case 3:
                        {
                            return Visibility.Collapsed;
                        }
                    case 4:
                    case 5:
                        {
                            return Visibility.Visible;
                        }
                }
            }
            return Visibility.Visible;
        }

        //This is the loaded event handler for items controls. 
        //This updates the state of the control, sending a Loaded event with a list of items out 
        //to the API.
        private void UpdateItemsControlState(object sender, EventArgs e)
        {
            List<string> itemList = new List<string>();
            // Every item must be a ListBoxItem, or the foreach cast throws. The list is sent as a
            // JSON array of the item texts, under the key "Loaded", even when this is called after
            // an edit rather than on load.
            foreach (ListBoxItem item in (sender as ItemsControl).Items)
            {
                itemList.Add(item.Content.ToString());
            }

            FireMessage((sender as ItemsControl).Name, "Event", "Loaded", itemList);
        }
    }
}
