using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Tests
{
    static class Helpers
    {
        /// <summary>Pumps the window messages until the condition holds (or 10 seconds pass).</summary>
        public static bool PumpUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000)
                {
                    return false;
                }
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>Shows the control in a form of its own and lets it paint.</summary>
        public static Form Show(Control control, int width, int height)
        {
            Form form = new Form();
            form.ClientSize = new Size(width, height);
            form.Controls.Add(control);
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>Raises a protected On... method of a control, as a user's action does.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        public static Control Find(Control parent, string name)
        {
            return parent.Controls.Find(name, true).FirstOrDefault();
        }

        /// <summary>A TIFF of two pages: 30x20 red, 40x60 blue.</summary>
        public static readonly string Tiff = Path.Combine(Path.GetDirectoryName(typeof(Helpers).Assembly.Location), "data", "pages.tif");

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "tsscan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static Bitmap Filled(int width, int height, Color color)
        {
            Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            bitmap.SetResolution(96, 96);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }
    }
}
