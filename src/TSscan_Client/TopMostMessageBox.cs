using System.Windows.Forms;
using System.Drawing;

namespace TSscan_Client
{
    /// <summary>
    /// Shows a MessageBox owned by a hidden TopMost form so the box appears above other windows.
    /// </summary>
    public class TopMostMessageBox
    {
        public static DialogResult Show(string message)
        {
            // Defaults to an empty title, an OK button and the Stop icon.
            return Show(message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        public static DialogResult Show(string message, string title)
        {
            return Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        public static DialogResult Show(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icons)
        {
            /// Create a host form that is a TopMost window which will be the 
            /// parent of the MessageBox.
            Form topmostForm = new Form();

            topmostForm.ShowIcon = false;
            /// We do not want anyone to see our host form so we will set it 
            /// to a size of 1x1 and locate it beyond the edge of the virtual screen
            topmostForm.Size = new Size(1, 1);
            // Manual is needed, or Location is ignored and the form is placed by Windows.
            topmostForm.StartPosition = FormStartPosition.Manual;
            Rectangle rect = SystemInformation.VirtualScreen;
            topmostForm.Location = new Point(rect.Bottom + 10, rect.Right + 10);
            // The form has to be shown before it can act as the MessageBox owner.
            topmostForm.Show();
            /// Make sure the dialog stays in front
            topmostForm.Focus();
            topmostForm.BringToFront();
            topmostForm.TopMost = true;

            /// Show the MessageBox and store the result.
            DialogResult result = MessageBox.Show(topmostForm, message, title, buttons, icons);

            /// Even though the form is invisible we still need to close it.
            topmostForm.Dispose();

            /// Return the MessageBox result.
            return result;
        }
    }
}
