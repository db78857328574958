/*
 * Draws the list view's detail rows itself: each row is rendered into an offscreen bitmap, row
 * height is forced through a thin image list, and the column header is pushed out of view. When
 * the handle is created, the native header window is wrapped in ColumnHeaderControl, which records
 * the header's height and rewrites each HDM_LAYOUT request it receives. The View setter switches
 * owner drawing on or off, and the font family comes from the style object.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using BelreTo.Utils;
using System.ComponentModel;
using BelreTo.Styles;

namespace BelreTo.Controls
{
    /// <summary>
    /// TwListView do not show empty text.\n 
    /// Can consume too much memory because his items do not have their own Image.
    /// Use this with caution!
    /// </summary>
    class TwListView : ListView
    {
        private const int ITEM_PADDING = 10;

        /// <summary>
        /// Each call builds a new format for single-line text trimmed with an ellipsis, left
        /// aligned and vertically centred. The caller disposes it, as OnDrawItem does with a using
        /// block.
        /// </summary>
        private StringFormat GetStringFormat()
        {
            var stringFormat = new StringFormat()
            {
                FormatFlags = StringFormatFlags.NoWrap,
                Trimming = StringTrimming.EllipsisCharacter,
                Alignment = StringAlignment.Near,
                LineAlignment = StringAlignment.Center
            };

            return stringFormat;
        }

        /// <summary>
        /// Choosing Details turns on OwnerDraw, so rows go through OnDrawItem below; any other view
        /// turns it off and native drawing returns.
        /// </summary>
        [DefaultValue(View.Details)]
        [Description("ListViewViewDescr")]
        public new View View
        {
            get { return base.View; }
            set 
            { 
                base.View = value;
                if (value == View.Details)
                {
                    // must have this. it works!
                    OwnerDraw = true; 
                }
                else
                    OwnerDraw = false;
               
            }
        }

        /// <summary>
        /// The brush and pen are created from the style in the constructor and released in Dispose.
        /// </summary>
        private Brush foreColorBrush;
        private Pen foreColorPen;
        /// <summary>
        /// Set in OnHandleCreated only when the native list view reports a header window; otherwise
        /// it stays null.
        /// </summary>
        private ColumnHeaderControl headerControl;
        private TextFormatFlags textFormatFlags = TextFormatFlags.EndEllipsis | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
        private ITwStyle style = new TwDefaultStyle();
        
        /// <summary>
        /// Keeps the inherited font size and style but swaps in the style's font family, drops the
        /// border, and repaints the whole control on every resize.
        /// </summary>
        public TwListView()
        {

            foreColorBrush = new SolidBrush(style.GetControlForeColor());
            foreColorPen = new Pen(style.GetControlBorderColor(), 1);

            this.Font = new Font(style.GetFontFamily(), this.Font.Size, this.Font.Style);
            this.ResizeRedraw = true;
            this.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.SetStyle(ControlStyles.DoubleBuffer
                            | ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreColorBrush.Dispose();
                foreColorPen.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses the same row-height trick as SetRowHeight, but always replaces SmallImageList.
        /// </summary>
        private void SetHeight(ListView listView, int height)
        {
            ImageList imgList = new ImageList();
            imgList.ImageSize = new Size(1, height);
            this.SmallImageList = imgList;
        }

        /// <summary>
        /// The base handles the message first. A column-width query for column 0 is then re-sent to
        /// the parent with the same arguments. The parent's return value is discarded, so m.Result
        /// still holds the list view's own answer.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            const int LVM_GETCOLUMNWIDTH = 0x101D;
            if (m.Msg == LVM_GETCOLUMNWIDTH && (int)m.WParam == 0)
                NativeAPI.SendMessage(this.Parent.Handle, m.Msg, (int)m.WParam, m.LParam);
        }

        /// <summary>
        /// This runs before base.OnHandleCreated, so the header is wrapped and the row height is
        /// fixed before HandleCreated handlers run.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            const int HDM_SETIMAGELIST = 0x1208;
            NativeAPI.RECT r;
            r = new NativeAPI.RECT();
            IntPtr hwnd = NativeAPI.SendMessage(this.Handle, NativeAPI.LVM_GETHEADER, 0, IntPtr.Zero);
            if (hwnd != IntPtr.Zero)
            {
                //.."Creates and attaches a HWND object to this NativeWindow instance."
                this.headerControl = new ColumnHeaderControl(hwnd, this);
                // GetWindowRect returns screen coordinates, so Bottom - Top is the header's height
                // in pixels; if the call fails, OriginalHeight stays 0.
                if (NativeAPI.GetWindowRect(new System.Runtime.InteropServices.HandleRef(null, hwnd), out r))
                {
                    this.headerControl.OriginalHeight = r.Bottom - r.Top;
                }
            }
            if (this.headerControl != null && this.headerControl.Handle != IntPtr.Zero)
            {
                // HDM_SETIMAGELIST with a zero lParam detaches any image list from the header.
                NativeAPI.SendMessage(headerControl.Handle, HDM_SETIMAGELIST, 0, IntPtr.Zero);
            }
            this.SetRowHeight(24);
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// In details view the row height follows the height of the small images, so a 1 x 24 image
        /// list gives 24-pixel rows. An image list that is already assigned is kept and sets the
        /// height instead.
        /// </summary>
        private void SetRowHeight(int height)
        {
            if (this.SmallImageList == null)
            {
                ImageList imgList = new ImageList();
                imgList.ImageSize = new Size(1, height);
                this.SmallImageList = imgList;
            }
        }

        protected override void OnDrawItem(DrawListViewItemEventArgs e)
        {
            int picWidth = 0;
            int padding = 2;
            // The buffer's y starts at the row top while x keeps control coordinates, because the
            // buffer is copied at x 0.
            Bitmap buffer = new Bitmap(e.Item.Bounds.Width, e.Item.Bounds.Height);
            Graphics g2 = Graphics.FromImage(buffer);
            g2.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            using (Brush backBrush = new SolidBrush(this.BackColor))
            {
                g2.FillRectangle(backBrush, new Rectangle(new Point(e.Bounds.X, 0), e.Bounds.Size));
            }

            // The highlight covers the whole row and is painted before the image and text so that
            // both stay visible on top of it.
            if (e.Item.Selected)
            {
                var rect = new Rectangle(new Point(0, 0), buffer.Size);
                using (Brush selectionBrush = new SolidBrush(style.GetListItemSelectionColor()))
                {
                    g2.FillRectangle(selectionBrush, rect);
                }
            }

            if (e.Item.ImageList != null && e.Item.ImageIndex > -1)
            {
                int imgHeight = e.Bounds.Height;

                // The image is drawn as wide as the row is high, clamped to the first column; for
                // example, a 24-pixel row in a 16-pixel column draws 16 pixels wide.
                if (Columns[0].Width < imgHeight)
                    imgHeight = Columns[0].Width;

                using (Image itemImage = e.Item.ImageList.Images[e.Item.ImageIndex])
                {
                    // The target is inset 2 pixels and is 2 pixels shorter than the row. The
                    // source is the top-left imgHeight x row-height area of the image.
                    g2.DrawImage(itemImage,
                        new Rectangle(e.Bounds.X + padding, 2, imgHeight, e.Bounds.Height - 2),
                        new Rectangle(0, 0, imgHeight, e.Bounds.Height),
                        GraphicsUnit.Pixel);

                    // The image's own width plus padding sets the text offset; a 16-pixel image
                    // gives 18.
                    picWidth = itemImage.Width + padding;
                }
            }

            int c = 0;
            foreach (ListViewItem.ListViewSubItem s in e.Item.SubItems)
            {
                // c pairs each subitem with its column, subitem 0 being the item text. Each text
                // cell is inset 2 pixels on each side, starts 3 pixels down and is 4 pixels
                // shorter than the row.
                Rectangle rect = new Rectangle(s.Bounds.X+2, 3, Columns[c].Width-4, e.Bounds.Height-4);
                
                // Only the first column shares its space with the image, so its text moves right
                // and narrows by picWidth.
                if (c == 0)
                {
                    rect.X += picWidth;
                    rect.Width -= picWidth;
                }

                var size = new Size(rect.Width, rect.Height);
                size = TextRenderer.MeasureText(g2, s.Text, this.Font, size, this.textFormatFlags);
                using (StringFormat format = GetStringFormat())
                {
                    g2.DrawString(s.Text, this.Font, Brushes.Black, rect, format);
                }

                c++;
            }

            // The finished buffer is copied once at the row's y, so the screen receives one
            // complete row.
            e.Graphics.DrawImage(buffer, new Point(0, e.Item.Bounds.Location.Y));

            g2.Dispose();
            buffer.Dispose();
        }

 
    }

    /// <summary>
    /// Subclasses the native header window so that its HDM_LAYOUT messages can be rewritten before
    /// the header's own procedure handles them.
    /// </summary>
    class ColumnHeaderControl : NativeWindow
    {
        IntPtr hwnd;

        public ColumnHeaderControl(IntPtr hwnd, TwListView twListView)
        {
            this.hwnd = hwnd;
            this.AssignHandle(hwnd);
            this.ListView = twListView;
        }

        public ListView ListView { get; private set; }
        public int OriginalHeight { get; internal set; }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == NativeAPI.HDM_LAYOUT && this.ListView != null)
            {
                // lParam points to an HDLAYOUT whose prc and pwpos fields point to the bounding
                // RECT and the WINDOWPOS. Both are copied out, edited here and written back.
                var header = (NativeAPI.HDLAYOUT)m.GetLParam(typeof(NativeAPI.HDLAYOUT));
                var rc = (NativeAPI.RECT)Marshal.PtrToStructure(header.prc, typeof(NativeAPI.RECT));
                var wp = (NativeAPI.WINDOWPOS)Marshal.PtrToStructure(header.pwpos, typeof(NativeAPI.WINDOWPOS));

                using (Graphics g = this.ListView.CreateGraphics())
                {
                    int height = 0;
                    wp.hwnd = this.Handle;
                    wp.hwndInsertAfter = IntPtr.Zero;
                    wp.flags = 0x20;
                    wp.x = rc.Left;
                    wp.y = rc.Top;
                    wp.cx = rc.Right - rc.Left;
                    // The requested position is full width and zero height, at the top-left of the
                    // bounding rectangle.
                    wp.cy = height;

                    // base.WndProc then lets the native header lay out from this raised top. For
                    // example, a 24-pixel header gets a top of -24, so it is placed above the
                    // visible area.
                    rc.Top = -this.OriginalHeight;

                    Marshal.StructureToPtr(rc, header.prc, false);
                    Marshal.StructureToPtr(wp, header.pwpos, false);
                }
                // The repaint is posted to the UI queue so that it runs after the layout message
                // has finished.
                this.ListView.BeginInvoke(new MethodInvoker(() => this.ListView.Invalidate()));
            }
            base.WndProc(ref m);
        }
    }

    /// <summary>
    /// Event data that carries only a button name.
    /// </summary>
    public class TwListEventArgs : EventArgs
    {
        public TwListEventArgs(string buttonName)
        {
            ButtonName = buttonName;
        }

        public string ButtonName { get; private set; }
    }
}
