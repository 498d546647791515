/*
 * Modal window shown while a matching process is running; Retry closes it only once no such
 * process is found, and Close closes it regardless.
 */
using System;
using System.Windows;

namespace SDProfileManager
{
    public partial class StreamDeckInfo : Window
    {
        public StreamDeckInfo()
        {
            InitializeComponent();            
        }

        internal static bool CheckForStreamDeckApp()
        {
            foreach (var process in System.Diagnostics.Process.GetProcesses())
            {
                using (process)
                {
                    // The name is lower-cased, so the match ignores case, and the two parts may
                    // appear anywhere in the name and in either order.
                    if (process.ProcessName.ToLower().Contains("stream") && process.ProcessName.ToLower().Contains("deck")) return true;
                }
            }
            return false;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnRetry_Click(object sender, RoutedEventArgs e)
        {
            if (!CheckForStreamDeckApp()) this.Close();
        }
    }
}
