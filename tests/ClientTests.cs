using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using BelreTo.Controls;
using Ini;
using Microsoft.Win32;
using TSscan_Client;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program, started by its own Main on a thread of its own, connected to a TcpListener that stands for the TSScan server.
    /// </summary>
    public sealed class RunningClient : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(ConfigurationManager.AppSettings["ServerPort"]));
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        public readonly frmMain Form;

        public RunningClient()
        {
            listener.Start();
            Thread program = new Thread(() => typeof(frmMain).Assembly.EntryPoint.Invoke(null, null));
            program.SetApartmentState(ApartmentState.STA);
            program.Start();
            Assert.True(Helpers.PumpUntil(() => Application.OpenForms.OfType<frmMain>().Any()));
            Form = Application.OpenForms.OfType<frmMain>().Single();
            Accept();
        }

        /// <summary>Accepts the window's connection; it stops waiting for the server.</summary>
        public void Accept()
        {
            Assert.True(Helpers.PumpUntil(() => listener.Pending()));
            client = listener.AcceptTcpClient();
            client.ReceiveTimeout = 10000;
            reader = new StreamReader(client.GetStream());
            writer = new StreamWriter(client.GetStream());
            writer.AutoFlush = true;
            Assert.True(Helpers.PumpUntil(() => !Waiting()));
        }

        public bool Waiting()
        {
            return OnWindow(() => ((TwPageView)Helpers.Find(Form, "pageView")).ShowLoadingBar);
        }

        public void Disconnect()
        {
            client.Close();
        }

        /// <summary>Runs the function on the window's thread, as its events run.</summary>
        public T OnWindow<T>(Func<T> function)
        {
            return (T)Form.Invoke(function);
        }

        public void Send(string message)
        {
            writer.WriteLine(message);
        }

        public string Receive()
        {
            return reader.ReadLine();
        }

        public void Dispose()
        {
            Form.Invoke(new Action(Form.Close));
            client.Close();
            listener.Stop();
        }
    }

    public class ClientTests : IClassFixture<RunningClient>
    {
        const string TSScanKey = @"Software\QuaroRio\TSScan";
        static readonly string Profile = Functions.profilelocation("root");
        private readonly RunningClient session;

        public ClientTests(RunningClient session)
        {
            this.session = session;
        }

        static object Value(string subKey, string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TSScanKey + subKey))
            {
                return key == null ? null : key.GetValue(name);
            }
        }

        static void WriteScannersIni()
        {
            Directory.CreateDirectory(Profile);
            File.WriteAllText(Path.Combine(Profile, "Scanners.ini"),
                "[Scanners]\nlist=Canon LiDE|HP ScanJet\n[SelectedScanner]\nresolutions=150|300\npagesizes=A4|Letter\n");
        }

        [Fact]
        public void PickedScanEngineGoesToTheRegistryAndTheServerGetsTheScanners()
        {
            WriteScannersIni();
            session.OnWindow(() =>
            {
                TwListBox engines = (TwListBox)Helpers.Find(session.Form, "scanEngineList");
                engines.Refresh();
                int row = engines.ItemIndexOf("V3.0");
                Helpers.Raise(engines, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 35 + row * 28 + 14, 0));
                return row;
            });

            Assert.Equal("V3.0", Value("", "ScanEngine"));
            Assert.Equal("scannerlistCanon LiDE|HP ScanJet", session.Receive());
            Assert.Equal("tsscanlist", session.Receive());
        }

        [Fact]
        public void ScanEngineIsV20UnlessSetToAnotherKnownOne()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(TSScanKey))
            {
                key.DeleteValue("ScanEngine", false);
                Assert.Equal("V2.0", Functions.GetScanEngine());
                key.SetValue("ScanEngine", "V2.5");
                Assert.Equal("V2.5", Functions.GetScanEngine());
                key.SetValue("ScanEngine", "V9.9");
                Assert.Equal("V2.0", Functions.GetScanEngine());
            }
        }

        [Fact]
        public void ScanOptionsGoToScanOptionsIniAndTopMostFollows()
        {
            session.Send("scanoptionscolor=gray;resolution=300;filename=scan=1.pdf;settopmost=true");
            Assert.True(Helpers.PumpUntil(() => session.OnWindow(() => session.Form.TopMost)));

            IniFile options = new IniFile(Path.Combine(Profile, "ScanOptions.ini"));
            Assert.Equal("gray", options.IniReadValue("scanoptions", "color"));
            Assert.Equal("300", options.IniReadValue("scanoptions", "resolution"));
            Assert.Equal("scan=1.pdf", options.IniReadValue("scanoptions", "filename"));
            Assert.Equal("true", options.IniReadValue("scanoptions", "scan"));
            Assert.True(frmMain.settopmost);

            session.Send("scanoptionssettopmost=false");
            Assert.True(Helpers.PumpUntil(() => !session.OnWindow(() => session.Form.TopMost)));
        }

        [Fact]
        public void SelectedScannerGoesToScannersIniAndItsSettingsGoBack()
        {
            WriteScannersIni();
            session.Send("selectscannerHP ScanJet");
            Assert.Equal("resolutions150|300", session.Receive());
            Assert.Equal("pagesizesA4|Letter", session.Receive());
            Assert.Equal("HP ScanJet", new IniFile(Path.Combine(Profile, "Scanners.ini")).IniReadValue("SelectedScanner", "scanner"));
        }

        [Fact]
        public void ScannerListRequestIsAnswered()
        {
            WriteScannersIni();
            session.Send("scannerlist");
            Assert.Equal("scannerlistCanon LiDE|HP ScanJet", session.Receive());
        }

        [Fact]
        public void CancelFromTheButtonOrTheServerChangesTwainCancel()
        {
            object before = Value(@"\TwainCancel", "cancel");
            session.OnWindow(() => { ((Button)Helpers.Find(session.Form, "cancelButton")).PerformClick(); return 0; });
            object afterButton = Value(@"\TwainCancel", "cancel");
            Assert.NotNull(afterButton);
            Assert.NotEqual(before, afterButton);

            session.Send("cancelscan");
            Assert.True(Helpers.PumpUntil(() => !afterButton.Equals(Value(@"\TwainCancel", "cancel"))));
        }

        [Fact]
        public void ScanProgressReachesTheServerAndIsDeleted()
        {
            // the scan engine writes its progress from a process of its own (Mono's C# shell stands in for it)
            ProcessStartInfo engine = new ProcessStartInfo("csharp");
            engine.UseShellExecute = false;
            engine.RedirectStandardInput = true;
            using (Process process = Process.Start(engine))
            {
                process.StandardInput.WriteLine(@"Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@""" + TSScanKey + @"\TwainProgress"").SetValue(""progress"", ""42"");");
                process.StandardInput.Close();
                process.WaitForExit();
            }
            Assert.Equal("scanningupdate42", session.Receive());
            Assert.True(Helpers.PumpUntil(() => Value(@"\TwainProgress", "progress") == null));
        }

        [Fact]
        public void WaitsForTheServerAgainWhenItGoesAway()
        {
            session.Disconnect();
            Assert.True(Helpers.PumpUntil(() => session.Waiting()));
            frmMain.communication("nobody hears this");

            session.Accept();
            session.Send("scannerlist");
            Assert.StartsWith("scannerlist", session.Receive());
        }

        [Fact]
        public void TempFileAndInstallDirRules()
        {
            string first = Functions.tempfile("scan.pdf");
            string second = Functions.tempfile("scan.pdf");
            Assert.StartsWith(Path.GetTempPath() + @"tsscan\", first);
            Assert.EndsWith("scan.pdf", first);
            Assert.True(Directory.Exists(Path.GetDirectoryName(first)));
            Assert.NotEqual(first, second);

            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            try
            {
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", @"C:\Program Files (x86)");
                Assert.Equal(@"C:\Program Files (x86)\TerminalWorks\TSScan\engine.exe", Functions.installdir("engine.exe"));
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", null);
                Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\TerminalWorks\TSScan\engine.exe", Functions.installdir("engine.exe"));
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramFiles(x86)", programFiles);
            }
        }

        [Fact]
        public void FileIsOpenOrReadOnlyUnlessFree()
        {
            string file = Path.Combine(Helpers.TempDir(), "scan.pdf");
            File.WriteAllText(file, "%PDF");
            Assert.False(Functions.isFileOpenOrReadOnly(file));

            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                Assert.True(Functions.isFileOpenOrReadOnly(file));
            }

            File.SetAttributes(file, FileAttributes.ReadOnly);
            Assert.True(Functions.isFileOpenOrReadOnly(file));
        }

        [Fact]
        public void ProfileLocationIsTheTSScanFolderOfApplicationData()
        {
            string expected = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TSScan\";
            Assert.Equal(expected, Functions.profilelocation("root"));
            Assert.Equal(expected, Functions.profilelocation(""));
        }
    }
}
