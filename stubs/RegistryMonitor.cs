// Stand-in for the RegistryMonitor class that the client was built with: that one waits on advapi32's
// RegNotifyChangeKeyValue, which does not exist under Mono. This one polls the key on a background thread
// and raises RegChanged, on that thread, when the key's values change.
using System;
using System.Text;
using System.Threading;
using Microsoft.Win32;

namespace TSscan_Client
{
    public class RegistryMonitor
    {
        private const int PollInterval = 100;
        private readonly RegistryHive registryHive;
        private readonly string subKey;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive registryHive, string subKey)
        {
            this.registryHive = registryHive;
            this.subKey = subKey;
        }

        public void Start()
        {
            Thread thread = new Thread(Monitor);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Monitor()
        {
            string values = ReadValues();
            while (true)
            {
                Thread.Sleep(PollInterval);
                string current = ReadValues();
                if (current != values)
                {
                    values = current;
                    EventHandler handler = RegChanged;
                    if (handler != null)
                    {
                        handler(this, EventArgs.Empty);
                    }
                }
            }
        }

        private string ReadValues()
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(registryHive, RegistryView.Default))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return null;
                }
                StringBuilder values = new StringBuilder();
                foreach (string name in key.GetValueNames())
                {
                    values.Append(name).Append('=').Append(key.GetValue(name)).Append('\n');
                }
                return values.ToString();
            }
        }
    }
}
