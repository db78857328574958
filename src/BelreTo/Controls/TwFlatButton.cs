namespace BelreTo.Controls
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using BelreTo.Styles;
    using BelreTo.Utils;

    /// <summary>
    /// Type TwFlatButton, Used for custom buttons
    /// </summary>
    public class TwFlatButton : Button
    {
        /// <summary>
        /// Text is kept in this field instead of the base Button text. It starts empty, so OnPaint
        /// draws no caption until Text is set.
        /// </summary>
        private string buttonText = string.Empty;
        private Image buttonImage;
        private ITwStyle style = new TwDefaultStyle();
        private bool mouseOver;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="TwFlatButton"/> class.
        /// </summary>
        public TwFlatButton()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the text associated with this control.
        /// </summary>
        /// <returns>
        /// The text associated with this control.
        /// </returns>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [Bindable(true)]
        public override string Text
        {
            get
            {
                return this.buttonText;
            }

            set
            {
                // The base setter is never called, so TextChanged has to be raised here.
                // Invalidate repaints the caption because OnPaint draws from this field.
                this.buttonText = value;
                this.OnTextChanged(EventArgs.Empty);
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the image.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        [Category("Style"),
        Description("Button style settings")]
        public Image ButtonImage
        {
            get
            {
                return this.buttonImage;
            }

            set
            {
                this.buttonImage = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Hidden from the designer, and stored only in this auto-property, so the base control
        /// never receives it. OnPaint clears the background anyway.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [Bindable(false)]
        public override Image BackgroundImage { get; set; }

        /// <summary>
        /// Raises the <see cref="E:HandleCreated"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Replaces the font family with the style's family and keeps the size and style. This
            // runs again whenever the handle is recreated.
            this.Font = new Font(this.style.GetFontFamily(), this.Font.Size, this.Font.Style);
        }

        /// <summary>
        /// Raises the <see cref="E:Paint"/> event.
        /// </summary>
        /// <param name="e">The <see cref="PaintEventArgs"/> instance containing the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Graphics g = e.Graphics;
            // Paints over everything base.OnPaint drew, so only the image, caption and border
            // below are visible.
            g.Clear(this.BackColor);

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.CompositingQuality = CompositingQuality.HighQuality;

            if (this.buttonImage != null)
            {
                var imageDpiWidth = TwUtil.GetDPIScaledValue(this.buttonImage.Size.Width);
                var imageDpiHeight = TwUtil.GetDPIScaledValue(this.buttonImage.Size.Height);
                // Centres the scaled image horizontally. For example, a 76-wide button with a
                // 32-pixel scaled image gives 38 - 16 = 22.
                var widthPosition = (int)((this.Width / 2f) - (imageDpiWidth / 2));
                var heightPosition = TwUtil.GetDPIScaledValue(5);
                if (this.Enabled)
                {
                    g.DrawImage(this.buttonImage, widthPosition, heightPosition, imageDpiWidth, imageDpiHeight);
                }
                else
                {
                    ControlPaint.DrawImageDisabled(e.Graphics, this.buttonImage, widthPosition, heightPosition, this.BackColor);
                }
            }

            if (this.Text != string.Empty)
            {
                TextFormatFlags centerFormat = TextFormatFlags.EndEllipsis | TextFormatFlags.HorizontalCenter;
                Size textSize = new Size(200, 50);
                // Measurement is bounded by a proposed 200 x 50 size. The ellipsis and centring
                // flags are used again for drawing.
                textSize = TextRenderer.MeasureText(g, this.Text, this.Font, textSize, centerFormat);

                // The caption's bottom edge sits one scaled pixel above the control's bottom. For
                // example, with height 65, text height 15 and scale 1, the top is 49.
                var textHeightPosition = this.Height - textSize.Height - TwUtil.GetDPIScaledValue(1);
                Rectangle textPosition = new Rectangle(0, textHeightPosition, this.Width, textSize.Height);
                Color colorTextNormal = this.style.GetButtonTextNormalColor();

                if (this.Enabled == false)
                {
                    colorTextNormal = Color.Gray;
                }

                TextRenderer.DrawText(g, this.Text, this.Font, textPosition, colorTextNormal, this.BackColor, centerFormat);
            }

            // The border is drawn last so it lies over the image and caption. It appears only
            // while the pointer is over the button.
            if (this.mouseOver)
            {
                this.PaintBorder(g);
            }
        }

        private void PaintBorder(Graphics g)
        {
            Brush borderBrush = new SolidBrush(this.style.GetControlBorderColor());

            using (Pen p = new Pen(borderBrush, 2))
            {
                // A 2-pixel pen straddles the path. The 1-pixel inset and the 2.5 reduction keep
                // the stroke inside the client area.
                g.DrawRectangle(p, 1f, 1f, this.Width - 2.5f, this.Height - 2.5f);
            }

            borderBrush.Dispose();
        }

        /// <summary>
        /// Raises the <see cref="E:MouseEnter"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            // Invalidate is needed for the border to appear now and not on the next unrelated
            // repaint.
            this.mouseOver = true;
            this.Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="E:MouseLeave"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.mouseOver = false;
            this.Invalidate();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // TWUIButton
            // 
            this.Name = "TWUIButton";
            this.Size = new System.Drawing.Size(76, 65);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
