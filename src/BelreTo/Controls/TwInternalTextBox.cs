/*
 * A TextBox that turns on fixed-height, fixed-width and optimized double-buffered painting when it
 * is created.
 */
using System.Windows.Forms;

namespace BelreTo.Controls
{
    class TwInternalTextBox : TextBox
    {
        public TwInternalTextBox()
        {
            this.SetStyle(ControlStyles.FixedHeight
                | ControlStyles.FixedWidth
                | ControlStyles.OptimizedDoubleBuffer, true);
        }
    }
}
