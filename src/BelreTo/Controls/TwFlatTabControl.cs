namespace BelreTo.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using BelreTo.Styles;

    /// <summary>
    /// Flat tab control; its filter passes it the clicks and mouse moves of the application
    /// </summary>
    public class TwFlatTabControl : TabControl
    {
        private ITwStyle style = new TwDefaultStyle();
        private TwFlatTabControlFilter filter;
        private int mouseOverIndex = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwFlatTabControl"/> class.
        /// </summary>
        public TwFlatTabControl()
        {
            this.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.Font = new Font(this.style.GetFontFamily(), 9);
            this.filter = new TwFlatTabControlFilter(this);
        }

        /// <summary>
        /// Selects the tab whose header holds the location.
        /// </summary>
        /// <param name="location">The location in client coordinates.</param>
        public void MouseClicked(Point location)
        {
            int index = this.GetHeaderIndex(location);
            if (index >= 0)
            {
                this.SelectedIndex = index;
            }
        }

        /// <summary>
        /// Marks the header under the mouse for painting.
        /// </summary>
        /// <param name="location">The location in client coordinates.</param>
        public void OnHeaderMouseMove(Point location)
        {
            int index = this.GetHeaderIndex(location);
            if (index != this.mouseOverIndex)
            {
                this.mouseOverIndex = index;
                this.Invalidate();
            }
        }

        private int GetHeaderIndex(Point location)
        {
            for (int i = 0; i < this.TabCount; i++)
            {
                if (this.GetTabRect(i).Contains(location))
                {
                    return i;
                }
            }
            return -1;
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Application.AddMessageFilter(this.filter);
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            Application.RemoveMessageFilter(this.filter);
            base.OnHandleDestroyed(e);
        }

        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            e.Control.BackColor = this.style.GetFlatTabPageColor();
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            Color backColor = this.style.GetControlForeColor();
            if (e.Index == this.SelectedIndex)
            {
                backColor = this.style.GetFlatTabPageColor();
            }
            else if (e.Index == this.mouseOverIndex)
            {
                backColor = this.style.GetSideBarMouseOver();
            }

            using (Brush brush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            TextRenderer.DrawText(e.Graphics, this.TabPages[e.Index].Text, this.Font, e.Bounds, this.style.GetButtonTextNormalColor(), TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
