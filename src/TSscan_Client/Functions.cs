namespace TSscan_Client
{
    using Microsoft.Win32;
    using System;
    using System.IO;

    internal class Functions
    {
        public static string tempfile(string file)
        {
            string path = Path.GetRandomFileName();
            string str2 = path.Remove(8, path.Length - 8);
            string str3 = Path.Combine(Path.GetTempPath() + @"tsscan\" + str2, file);
            try
            {
                if (!Directory.Exists(Path.GetTempPath() + @"tsscan\" + str2))
                {
                    Directory.CreateDirectory(Path.GetTempPath() + @"tsscan\" + str2);
                }
            }
            catch (Exception)
            {
            }
            return str3;
        }

        public static string GetScanEngine()
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\QuaroRio\TSScan", true);
            if (key == null)
            {
                return "V2.0";
            }
            if ((string) key.GetValue("ScanEngine") == null)
            {
                return "V2.0";
            }
            string str = (string) key.GetValue("ScanEngine");
            if (str == "V2.5")
            {
                return "V2.5";
            }
            if (str == "V3.0")
            {
                return "V3.0";
            }
            return "V2.0";
        }

        public static string installdir(string file)
        {
            string environmentVariable = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (environmentVariable == null)
            {
                return (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).ToString() + @"\TerminalWorks\TSScan\" + file);
            }
            return (environmentVariable + @"\TerminalWorks\TSScan\" + file);
        }

        public static bool isFileOpenOrReadOnly(string file)
        {
            try
            {
                if ((File.GetAttributes(file) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
                {
                    using (FileStream stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Read, FileShare.None))
                    {
                        try
                        {
                            stream.ReadByte();
                            return false;
                        }
                        catch (IOException)
                        {
                            return true;
                        }
                        finally
                        {
                            stream.Close();
                            stream.Dispose();
                        }
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return true;
            }
        }

        public static string profilelocation(string foldertype)
        {
            string str = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData).ToString();
            string path = str + @"\TSScan\";
            if (foldertype == "root")
            {
                path = str + @"\TSScan\";
            }
            return path;
        }

        public static void SetScanEngine(string scanengine)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\QuaroRio\TSScan", true);
                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(@"Software\QuaroRio\TSScan");
                }
                key.SetValue("ScanEngine", scanengine);
            }
            catch (Exception)
            {
            }
            frmMain.SendScanners("scannerlist");
            frmMain.communication("tsscanlist");
        }

        public static void CancelScanning() {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\QuaroRio\TSScan\TwainCancel", true);
            if (key == null)
            {
                key = Registry.CurrentUser.CreateSubKey(@"Software\QuaroRio\TSScan\TwainCancel");
            }
            int num = new Random().Next(0x5eb, 0x1113d7);
            key.SetValue("cancel", num.ToString());
            key.Close();
        }
    }
}
