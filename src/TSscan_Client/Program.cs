using System;
using System.Windows.Forms;

namespace TSscan_Client
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
