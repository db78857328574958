using System;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelreTo.Controls;
using DalbeDor;
using Ini;

namespace TSscan_Client
{
    /// <summary>
    /// The main window: it keeps the connection to the TSScan server and answers it.
    /// The server is reached over TCP, one text line a message, at the ServerHost and ServerPort of the appSettings.
    /// </summary>
    public class frmMain : Form
    {
        public static bool settopmost = false;

        // the connected server, null while there is none
        private static StreamWriter server;

        private TwPageView pageView = new TwPageView();
        private TwListBox scanEngineList = new TwListBox();
        private TwButton cancelButton = new TwButton();
        private RegMon regMon;

        public frmMain()
        {
            InitializeComponent();

            if (!Directory.Exists(Functions.profilelocation("root")))
            {
                Directory.CreateDirectory(Functions.profilelocation("root"));
            }
            regMon = new RegMon();
            LanguageManager.TranslateControls(this, RegistryLanguageProductId.TSScanClient);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.pageView.Name = "pageView";
            this.pageView.Dock = DockStyle.Fill;
            this.pageView.TitleText = "TSScan Client";
            this.pageView.SubHeaderVisible = false;
            this.pageView.FooterVisible = false;
            this.pageView.ShowLoadingBar = true;

            this.scanEngineList.Name = "scanEngineList";
            this.scanEngineList.Location = new Point(20, 90);
            this.scanEngineList.Size = new Size(180, 125);
            this.scanEngineList.HeaderVisible = true;
            this.scanEngineList.HeaderName = "Scan engine";
            this.scanEngineList.Items = new string[] { "V2.0", "V2.5", "V3.0" };
            this.scanEngineList.SelectedIndex = this.scanEngineList.ItemIndexOf(Functions.GetScanEngine());
            this.scanEngineList.SelectedIndexChanged += ScanEngineList_SelectedIndexChanged;

            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Location = new Point(20, 230);
            this.cancelButton.Size = new Size(180, 32);
            this.cancelButton.Text = "Cancel scan";
            this.cancelButton.Click += CancelButton_Click;

            this.pageView.Controls.Add(this.scanEngineList);
            this.pageView.Controls.Add(this.cancelButton);
            this.Controls.Add(this.pageView);

            this.Name = "frmMain";
            this.Text = "TSScan Client";
            this.ClientSize = new Size(560, 340);
            this.ResumeLayout(false);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            Thread connection = new Thread(Connect);
            connection.IsBackground = true;
            connection.Start();
        }

        /// <summary>
        /// Connects to the server, answers it until it goes away, and then waits for it again.
        /// </summary>
        private void Connect()
        {
            while (!IsDisposed)
            {
                StreamWriter writer = null;
                try
                {
                    using (TcpClient client = new TcpClient(ConfigurationManager.AppSettings["ServerHost"], int.Parse(ConfigurationManager.AppSettings["ServerPort"])))
                    {
                        writer = new StreamWriter(client.GetStream());
                        writer.AutoFlush = true;
                        server = writer;
                        BeginInvoke(new Action<bool>(ShowWaiting), false);

                        StreamReader reader = new StreamReader(client.GetStream());
                        string message;
                        while ((message = reader.ReadLine()) != null)
                        {
                            Receive(message);
                        }
                    }
                }
                catch (Exception)
                {
                    // no server yet, or it went away
                }
                Interlocked.CompareExchange(ref server, null, writer);
                try
                {
                    BeginInvoke(new Action<bool>(ShowWaiting), true);
                }
                catch (InvalidOperationException)
                {
                    return; // the window is gone
                }
                Thread.Sleep(1000);
            }
        }

        private void ShowWaiting(bool waiting)
        {
            if (pageView.ShowLoadingBar != waiting)
            {
                pageView.ShowLoadingBar = waiting;
                pageView.Invalidate();
            }
        }

        private void Receive(string message)
        {
            ScanOptions scanOptions = new ScanOptions();
            if (message == "scannerlist")
            {
                SendScanners("scannerlist");
            }
            else if (message.StartsWith("selectscanner"))
            {
                scanOptions.WriteSelectedScanner(message.Substring("selectscanner".Length));
                communication("resolutions" + scanOptions.ReadResolutions());
                communication("pagesizes" + scanOptions.ReadPageSize());
            }
            else if (message.StartsWith("scanoptions"))
            {
                foreach (string option in message.Substring("scanoptions".Length).Split(';'))
                {
                    string[] nameValue = option.Split(new char[] { '=' }, 2);
                    FieldInfo field = typeof(threadexchange).GetField(nameValue[0]);
                    if (field != null && nameValue.Length == 2)
                    {
                        field.SetValue(null, Convert.ChangeType(nameValue[1], field.FieldType));
                    }
                }
                scanOptions.WriteOptions();
                BeginInvoke((MethodInvoker)delegate { TopMost = settopmost; });
            }
            else if (message == "cancelscan")
            {
                Functions.CancelScanning();
            }
        }

        /// <summary>
        /// Sends one message line to the server; nothing while no server is connected.
        /// </summary>
        public static void communication(string message)
        {
            StreamWriter writer = server;
            if (writer == null)
            {
                return;
            }
            try
            {
                lock (writer)
                {
                    writer.WriteLine(message);
                }
            }
            catch (Exception)
            {
                // the server went away: the connection waits for it again
            }
        }

        /// <summary>
        /// Sends the command followed by the scanners that the scan engine lists in Scanners.ini.
        /// </summary>
        public static void SendScanners(string command)
        {
            IniFile scannerini = new IniFile(Functions.profilelocation("") + "Scanners.ini");
            communication(command + scannerini.IniReadValue("Scanners", "list"));
        }

        private void ScanEngineList_SelectedIndexChanged(object sender, TwListEventArgs e)
        {
            if (scanEngineList.SelectedIndex >= 0)
            {
                Functions.SetScanEngine(scanEngineList.Items[scanEngineList.SelectedIndex]);
            }
        }

        private void CancelButton_Click(object sender, EventArgs e)
        {
            Functions.CancelScanning();
        }
    }
}
