/*
 * A flat WinForms button whose colours come from a style object and a confirm/normal flag, and
 * which draws a 2-pixel border while the pointer is over it. Setting ConfirmButtonStyle recomputes
 * text, background and flat-border colours in UpdateButtonColors and rebuilds the border brush.
 * Setting Enabled recomputes only the colours. Mouse movement sets the hover flag that OnPaint
 * reads, and mouse leave clears it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BelreTo.Styles;

namespace BelreTo.Controls
{
    public class TwButton : Button {

        #region Fields

        /// <summary>
        /// Set on every mouse move and cleared on mouse leave. OnPaint draws the border only while
        /// it is true.
        /// </summary>
        private bool isMouseOver;
        /// <summary>
        /// Confirm selects white text on the style's highlight colour with a dark slate blue
        /// border. Normal selects the style's normal text colour on silver with the style's dark
        /// border colour.
        /// </summary>
        private bool confirmButtonStyle;
        /// <summary>
        /// Owned by this control: it is replaced in InitializeBorderBrush and released in Dispose.
        /// </summary>
        private SolidBrush borderBrush;

        #endregion

        #region Properties

        [Obsolete("This property has been deprecated and should no longer be used.",false)]
        [System.ComponentModel.Browsable(false)]
        public new FlatStyle FlatStyle {
            get {
                return base.FlatStyle;
            }
            set {
                base.FlatStyle = value;
            }
        }

        [System.ComponentModel.Category("Style")]
        [System.ComponentModel.Description("Button style settings")]
        public bool ConfirmButtonStyle {
            get {
                return confirmButtonStyle;
            }
            set {
                // The field is assigned first because UpdateButtonColors and InitializeBorderBrush
                // both read it.
                confirmButtonStyle = value;
                UpdateButtonColors();
                InitializeBorderBrush();
                this.Invalidate();
            }
        }

        public new bool Enabled {
            get {
                return base.Enabled;
            }
            set {
                // base.Enabled must change first, since UpdateButtonColors reads Enabled to choose
                // Gainsboro for a disabled button.
                base.Enabled = value;
                this.UpdateButtonColors();
                this.Invalidate();
            }
        }

        /// <summary>
        /// The field initializer runs before the constructor body, so the font and colour calls
        /// there use the default style.
        /// </summary>
        protected ITwStyle TwStyle = new TwDefaultStyle();

        #endregion

        #region Constructor

        public TwButton() {

            this.SetStyle(ControlStyles.ResizeRedraw | 
                                               ControlStyles.Selectable | 
                                               ControlStyles.SupportsTransparentBackColor | 
                                               ControlStyles.AllPaintingInWmPaint | 
                                               ControlStyles.OptimizedDoubleBuffer, true);

            this.FlatAppearance.BorderSize = 0;
            base.FlatStyle = FlatStyle.Flat;
            this.Font = new Font(this.TwStyle.GetFontFamily(), 9);
            this.Width = 100;
            this.Height = 32;
            this.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.BackColor = this.TwStyle.GetControlHighlightColor();
            this.ConfirmButtonStyle = true;
            // This runs after the ConfirmButtonStyle setter, so the starting text colour is the
            // style's highlight text colour rather than white.
            this.ForeColor = this.TwStyle.GetButtonTextHighlightlColor();
            // Hover keeps the normal background, so hovering shows only through the painted
            // border. The handler on the next line keeps the two in step whenever
            // UpdateButtonColors changes BackColor.
            this.FlatAppearance.MouseOverBackColor = this.BackColor;
            this.BackColorChanged += (s,e) => this.FlatAppearance.MouseOverBackColor = this.BackColor ;
            InitializeBorderBrush();
        }

        #endregion

        #region Private methods

        private void InitializeBorderBrush() {
            // Releases the previous GDI brush before it is replaced on a style change.
            if (borderBrush != null) {
                borderBrush.Dispose();
            }
            if (confirmButtonStyle) {
                borderBrush = new SolidBrush(Color.DarkSlateBlue);
            }
            else {
                borderBrush = new SolidBrush(TwStyle.GetControlBorderDarkColor());
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Only the colours are recomputed. The border brush takes the style's dark colour only
        /// when ConfirmButtonStyle is set again.
        /// </summary>
        internal void SetTwStyle(ITwStyle twStyle) {
            this.TwStyle = twStyle;
            this.UpdateButtonColors();
        }

        #endregion

        #region Private methods

        private void UpdateButtonColors() {
            if (confirmButtonStyle) {
                this.ForeColor = Color.White;
                if (this.Enabled) {
                    this.BackColor = this.TwStyle.GetControlHighlightColor();
                }
                else {
                    this.BackColor = Color.Gainsboro;
                }
            }
            else {
                this.ForeColor = this.TwStyle.GetButtonTextNormalColor();
                if (this.Enabled) {
                    this.BackColor = Color.Silver;
                }
                else {
                    this.BackColor = Color.Gainsboro;
                }
            }
            // The flat border matches the background, so it does not show as a separate edge.
            this.FlatAppearance.BorderColor = this.BackColor;
        }

        private void PaintBorder(PaintEventArgs e) {

            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            using (Pen pen = new Pen(borderBrush, 2)) {
                // A 2-pixel pen straddles its path. For a 100x32 button the path spans 1 to 98.5,
                // and the stroke covers 0 to 99.5, which keeps it inside the client area.
                g.DrawRectangle(pen, 1, 1, (this.Width - 2.5f), (this.Height - 2.5f));
            }
        }

        #endregion

        #region Protected methods

        protected override void OnPaint(PaintEventArgs e) {

            // The base control paints the background and text first, so the border is drawn on
            // top.
            base.OnPaint(e);

            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

            if (isMouseOver == true) {
                this.PaintBorder(e);
            }
        }

        protected override void Dispose(bool disposing) {

            if (disposing && borderBrush != null) {
                borderBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnMouseLeave(EventArgs e) {

            base.OnMouseLeave(e);

            this.FlatAppearance.BorderSize = 0;
            isMouseOver = false;
        }

        protected override void OnMouseMove(MouseEventArgs mevent) {

            base.OnMouseMove(mevent);
            isMouseOver = true;
        }

        #endregion

    }
}
