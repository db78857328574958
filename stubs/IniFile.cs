// Stand-in for the IniFile helper (namespace Ini) that the client was built with: that helper wraps
// kernel32's GetPrivateProfileString and WritePrivateProfileString, which Mono lacks. This one hands the
// work on to the ini-parser package (IniParser), in the system's code page as those calls, and keeps the two
// members that ScanOptions and frmMain call.
using System.IO;
using System.Text;
using IniParser;
using IniParser.Model;

namespace Ini
{
    public class IniFile
    {
        private readonly string path;
        private readonly FileIniDataParser parser = new FileIniDataParser();

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// Writes the value of the key in the section, creating the file, the section and the key when missing.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            IniData data = File.Exists(path) ? parser.ReadFile(path, Encoding.Default) : new IniData();
            data[Section][Key] = Value;
            parser.WriteFile(path, data, Encoding.Default);
        }

        /// <summary>
        /// Reads the value of the key in the section: an empty string when the file, the section or the key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path))
            {
                return "";
            }
            return parser.ReadFile(path, Encoding.Default)[Section][Key] ?? "";
        }
    }
}
