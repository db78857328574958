/*
 * Asks the Desktop Window Manager to draw a shadow around a WinForms window. DropShadowToWindow
 * forwards to DropShadow, which sets window attribute 2 and then extends the frame with zero
 * margins. Any nonzero result or exception counts as failure.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace BelreTo.Forms
{
    public static class DwmDropShadow
    {
        [DllImport("dwmapi.dll")]
        private static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref Margins pMarInset);

        public static void DropShadowToWindow(Form window)
        {
            DropShadow(window);
        }

        private static void window_SourceInitialized(object sender, EventArgs e)
        {
            DropShadow((Form)sender);
        }

        /// <summary>
        /// Reading window.Handle creates the native handle if it does not exist yet. The frame call
        /// runs only when the attribute call returns 0, and an exception, such as dwmapi.dll being
        /// absent, yields false.
        /// </summary>
        private static bool DropShadow(Form window)
        {
            try
            {
                int val = 2;
                if (DwmSetWindowAttribute(window.Handle, 2, ref val, 4) == 0)
                {
                    var m = new Margins
                    {
                        Bottom = 0,
                        Left = 0,
                        Right = 0,
                        Top = 0
                    };

                    return (DwmExtendFrameIntoClientArea(window.Handle, ref m) == 0);
                }
                else return false;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

}
