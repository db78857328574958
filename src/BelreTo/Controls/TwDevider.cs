using System.Windows.Forms;

namespace BelreTo.Controls
{
    public enum TWUIOrientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// Thin line that divides controls, drawn in its back color
    /// </summary>
    public class TwDevider : Control
    {
        private TWUIOrientation orientation = TWUIOrientation.Horizontal;
        private int thickness = 1;
        private int length = 100;

        public TWUIOrientation Orientation
        {
            get { return orientation; }
            set { orientation = value; UpdateSize(); }
        }

        public int Thickness
        {
            get { return thickness; }
            set { thickness = value; UpdateSize(); }
        }

        public int Length
        {
            get { return length; }
            set { length = value; UpdateSize(); }
        }

        public TwDevider()
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            if (orientation == TWUIOrientation.Vertical)
            {
                this.Size = new System.Drawing.Size(thickness, length);
            }
            else
            {
                this.Size = new System.Drawing.Size(length, thickness);
            }
        }
    }
}
