namespace TSscan_Client
{
    using Microsoft.Win32;
    using System;
    using System.IO;

    internal class Functions
    {
        public static string tempfile(string file)
        {
            string randomName = Path.GetRandomFileName();
            string folderName = randomName.Remove(8, randomName.Length - 8);
            string tempFile = Path.Combine(Path.GetTempPath() + @"tsscan\" + folderName, file);
            try
            {
                if (!Directory.Exists(Path.GetTempPath() + @"tsscan\" + folderName))
                {
                    Directory.CreateDirectory(Path.GetTempPath() + @"tsscan\" + folderName);
                }
            }
            catch (Exception)
            {
            }
            return tempFile;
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
            string scanEngine = (string) key.GetValue("ScanEngine");
            if (scanEngine == "V2.5")
            {
                return "V2.5";
            }
            if (scanEngine == "V3.0")
            {
                return "V3.0";
            }
            return "V2.0";
        }

        public static string installdir(string file)
        {
            string programFilesX86 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            if (programFilesX86 == null)
            {
                return (Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\TerminalWorks\TSScan\" + file);
            }
            return (programFilesX86 + @"\TerminalWorks\TSScan\" + file);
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
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string path = appData + @"\TSScan\";
            if (foldertype == "root")
            {
                path = appData + @"\TSScan\";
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
            key.SetValue("cancel", new Random().Next(1515, 1119191).ToString());
            key.Close();
        }
    }
}
