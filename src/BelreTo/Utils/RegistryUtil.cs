using Microsoft.Win32;

namespace BelreTo.Utils
{
    public static class RegistryUtil
    {
        /// <summary>
        /// Reads a string value under HKEY_LOCAL_MACHINE in the 32-bit view of the registry.
        /// </summary>
        /// <returns>The value, or null when the key or the value is missing</returns>
        public static string ReadLocalMachine32(string subKey, string valueName)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey key = baseKey.OpenSubKey(subKey))
            {
                if (key == null)
                {
                    return null;
                }
                return key.GetValue(valueName) as string;
            }
        }
    }
}
