/*
 * Watches a per-user registry key and passes any posted progress value on to the main form. The
 * constructor makes sure the key exists, then hooks the check handler and starts the monitor. On
 * each change the handler reads "progress", sends it prefixed with "scanningupdate", and deletes
 * it so the same value is not sent twice.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms.VisualStyles;

namespace TSscan_Client
{
    class RegMon
    {

        RegistryMonitor TwainRegistryChange = new RegistryMonitor(RegistryHive.CurrentUser, @"Software\QuaroRio\TSScan\TwainProgress");

        public RegMon()
        {
            RegistryKey progressKey = Registry.CurrentUser.OpenSubKey(@"Software\QuaroRio\TSScan\TwainProgress", true);
            // The key is created here if it is missing, so the monitor has a key to watch.
            if (progressKey == null)
                {
                    progressKey = Registry.CurrentUser.CreateSubKey(@"Software\QuaroRio\TSScan\TwainProgress");

                }
            progressKey.Close();
            TwainRegistryChange.RegChanged += new EventHandler(TwainRegistryChange_Check);
            TwainRegistryChange.Start();
        }

        void TwainRegistryChange_Check(object sender, System.EventArgs e)
        {

            RegistryKey regkey = Registry.CurrentUser.OpenSubKey("Software\\QuaroRio\\TSScan\\TwainProgress", true);
            string checkupdate;
            checkupdate = (string)regkey.GetValue("progress");
            if (checkupdate != null)
            {
                frmMain.communication("scanningupdate" + checkupdate);
                regkey.DeleteValue("progress");
            }
            regkey.Close();
        }
    }
}
