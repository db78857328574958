/*
 * Paints a page layout on a WinForms panel: a header band with a wrapped title, an optional darker
 * sub-header block on the right that holds status text, a footer panel near the bottom with a
 * right-aligned custom button, and an optional animated row of loading circles. Layout sizes are
 * unscaled constants passed through TwUtil.GetDPIScaledValue. The constructor builds the fonts,
 * brush, pen, footer and button, and OnResize repositions them. OnPaint draws the header, title
 * and status before the base paint, and the loading indicator after it. A timer started by
 * ShowLoadingBar invalidates on every tick, and each paint advances LoadingBarState, so the
 * animation speed follows the repaint rate.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BelreTo.Styles;
using BelreTo.Utils;

namespace BelreTo.Controls
{
    /// <summary>
    /// ParentControlDesigner lets the Windows Forms designer drop child controls onto the page.
    /// </summary>
    [Designer(typeof(ParentControlDesigner))]
    public class TwPageView : TwPanel
    {
        #region "fields"

        /// <summary>
        /// Added to the footer panel by CreateCustomFooterButton; its clicks are relayed to
        /// OnCustomButtonClick subscribers.
        /// </summary>
        protected TwButton customFooterButton = new TwButton();

        /// <summary>
        /// Unscaled gap between the footer and the left, right and bottom edges of the page.
        /// </summary>
        protected const int FooterOffsetAll = 10;

        /// <summary>
        /// Unscaled footer height; with the offset it puts the footer top at Height - 70 at unit
        /// scaling.
        /// </summary>
        protected const int FooterHeight = 60;

        /// <summary>
        /// Unscaled header height, also used to center the status text vertically.
        /// </summary>
        protected const int HeaderHeight = 70;

        /// <summary>
        /// Unscaled width of the sub-header block at the right end of the header.
        /// </summary>
        protected const int SubHeaderWidth = 140;

        /// <summary>
        /// A Tw style
        /// </summary>
        protected ITwStyle TwStyle = new TwDefaultStyle();

        private string titleText = "";

        /// <summary>
        /// Number of circles drawn, and the bound at which LoadingBarState.position wraps back to
        /// 0.
        /// </summary>
        private const int LoadingCircleCount = 5;

        /// <summary>
        /// Horizontal step between circles is this plus LoadingCircleMin, so circles start 14 px
        /// apart.
        /// </summary>
        private const int LoadingCircleDistance = 10;

        private string loadingText = "WAITING FOR CONNECTION";

        /// <summary>
        /// Resting diameter of inactive circles, and the size at which the active circle hands off
        /// to the next one.
        /// </summary>
        private const int LoadingCircleMin = 4; 

        private string customButtonText = "";

        protected TwPanel footerPanel = new TwPanel();

        /// <summary>
        /// Drawn in the sub-header only when non-empty and SubHeaderVisible is true.
        /// </summary>
        protected string StatusText = "";

        /// <summary>
        /// Disposed and recreated by SetTwStyle when the style changes.
        /// </summary>
        private Font TitleFont;

        private Font StatusFont;

        private bool footerPanelVisible = true;

        private bool customButtonVisible = true;

        /// <summary>
        /// Always taken from a fresh TwDefaultStyle, so the circle color does not follow TwStyle.
        /// </summary>
        private Color progressColor;

        private Brush brush;

        private Pen pen;

        /// <summary>
        /// X position before the first circle, recomputed on resize as Width / 2 - 44.
        /// </summary>
        private float startPoint;

        private LoadingBarState loadingBarState;

        /// <summary>
        /// A Windows Forms timer, so its Tick handler runs on the UI thread.
        /// </summary>
        private Timer animationLoop = new Timer();

        /// <summary>
        /// Key under which custom-button handlers are stored in customClickEventDelegates.
        /// </summary>
        private static readonly object customClickEventKey = new object();

        protected EventHandlerList customClickEventDelegates = new EventHandlerList();

        private bool showLoadingBar = false;

        private bool subHeaderVisible = true;

        /// <summary>
        /// Used only while useAltBackColor is true.
        /// </summary>
        private Color altHeaderBackgroundColor;

        private bool useAltBackColor = false;

        #endregion

        #region "properties"

        /// <summary>
        /// Read once while the constructor builds the button, so an override decides the button's
        /// initial Enabled state before the derived constructor body runs.
        /// </summary>
        protected virtual bool CustomButtonDefaultEnabled
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// The setter does not invalidate, so a new title appears at the next repaint.
        /// </summary>
        [Browsable(true),
        Category("Style"),
        Description("")]
        public string TitleText
        {

            get
            {
                return titleText;
            }

            set
            {
                titleText = value;
            }
        }
         
        [Browsable(true),
        Category("Style"),
        Description("")]
        public bool CustomButtonVisible
        {

            get
            {
                return customButtonVisible;
            }
            set
            {
                customButtonVisible = value;
                // A new value is copied to the button so the property and the control stay in
                // step.
                if (customFooterButton != null)
                {
                    customFooterButton.Visible = customButtonVisible;
                }
            }
        }
      
        /// <summary>
        /// Sets the header background color.
        /// </summary>
        /// <param name="color">The color.</param>
        public void SetHeaderBackgroundColor(Color color)
        {
            // Overrides the style's highlight color until ResetHeaderBackgroundColor is called.
            useAltBackColor = true;
            altHeaderBackgroundColor = color;
            Invalidate();
        }

        /// <summary>
        /// Gets the header background color.
        /// </summary>
        /// <returns>The color</returns>
        private Color GetHeaderBackgroundColor()
        {
            // Falls back to the current style's highlight color, so a style change also changes
            // the header.
            if (useAltBackColor)
            {
                return altHeaderBackgroundColor;
            }
            return TwStyle.GetControlHighlightColor();
        }

        /// <summary>
        /// Resets the header background color to default.
        /// </summary>
        public void ResetHeaderBackgroundColor()
        {
            useAltBackColor = false;
            Invalidate();
        }
   
        [Browsable(true),
        Category("Style"),
        Description("")]
        public string CustomButtonText
        {

            get
            {
                return customButtonText;
            }

            // Also pushes the text to the button, since the button was created with the initial
            // empty text.
            set
            {
                customButtonText = value;
                if (customFooterButton != null)
                {
                    customFooterButton.Text = customButtonText;
                }

            }
        }

        [Browsable(true),
        Category("Style"),
        Description("")]
        public bool FooterVisible
        {
            get { return footerPanelVisible; }
            set
            {
                footerPanelVisible = value;
                if (footerPanel != null)
                {
                    footerPanel.Visible = footerPanelVisible;
                }
            }
        }
    
        /// <summary>
        /// Old fonts, brush and pen are disposed before being replaced to release their GDI
        /// handles. The fonts keep fixed sizes of 18 and 9 points with the new family.
        /// </summary>
        public void SetTwStyle(ITwStyle twStyle)
        {
            this.TwStyle = twStyle;
            customFooterButton.SetTwStyle(twStyle);
            TitleFont.Dispose();
            StatusFont.Dispose();
            brush.Dispose();
            pen.Dispose();
            TitleFont = new Font(TwStyle.GetFontFamily(), 18f);
            StatusFont = new Font(TwStyle.GetFontFamily(), 9f);
            // The circle color comes from the default style, not from twStyle.
            progressColor = new TwDefaultStyle().GetControlHighlightColor();
            brush = new SolidBrush(progressColor);
            pen = new Pen(progressColor);

            Invalidate();
        }


        [Browsable(true),
        Category("Style"),
        Description("")]
        public bool SubHeaderVisible
        {

            get
            {
                return subHeaderVisible ;
            }
            set
            {
                // The setter does not invalidate; the header and title pick up the change at the
                // next repaint.
                subHeaderVisible = value;
            }
        }
        [Browsable(true),
        Category("Style"),
        Description("")]
        public string LoadingText
        {

            get
            {
                return loadingText;
            }
            set
            {
                loadingText = value;
            }
        }

        [Browsable(true),
        Category("Style"),
        Description("")]
        public bool ShowLoadingBar
        {

            get
            {
                return showLoadingBar;
            }
            set
            {
                showLoadingBar = value;
                // Starting twice is harmless because StartAnimationLoop removes the Tick handler
                // before adding it.
                if (showLoadingBar)
                {
                    StartAnimationLoop();
                }
                else
                {
                    
                    // The last painted frame stays until something else repaints the control.
                    StopAnimationLoop();
                }
            }
        }

        protected int GetHeaderHeight()
        {
            return TwUtil.GetDPIScaledValue(HeaderHeight);
        }

        protected int GetSubHeaderWidth()
        {
            return TwUtil.GetDPIScaledValue(SubHeaderWidth);
        }

        /// <summary>
        /// Same effect as the FooterVisible setter, without the null check.
        /// </summary>
        public void SetFooterVisible(bool visible)
        {
            this.footerPanelVisible = visible;
            this.footerPanel.Visible = visible;
        }

        /// <summary>
        ///  delegate for button click
        /// </summary>
        public event EventHandler OnCustomButtonClick
        {
            // Handlers go into an EventHandlerList under a static key rather than a delegate
            // field.
            add
            {
                customClickEventDelegates.AddHandler(customClickEventKey, value);
            }
            remove
            {
                customClickEventDelegates.RemoveHandler(customClickEventKey, value);
            }

        }

        #endregion

        #region "constructor"

        public TwPageView() : base()
        {
            // User painting with double buffering keeps the timer-driven redraws from flickering.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;
            this.TitleText = "Title";
            
            this.Margin = new Padding(0);
            this.BackColor = Color.White;
            TitleFont = new Font(TwStyle.GetFontFamily(), 18f);
            StatusFont = new Font(TwStyle.GetFontFamily(), 9f);
            // The button is built and placed in footerPanel before the footer itself is sized and
            // added to the page.
            CreateCustomFooterButton();

            // Starts the animation with the first circle active at 7 px.
            loadingBarState = new LoadingBarState(0, 7);
            progressColor = new TwDefaultStyle().GetControlHighlightColor();
            brush = new SolidBrush(progressColor);
            pen = new Pen(progressColor);

            // Runs after the fonts and button exist; it sizes the footer from the current Width
            // and Height.
            InitializeFooterPanel();
        }

        #endregion

        #region "behavioral methods"

        private void CreateCustomFooterButton()
        {
            // 
            // btnCustom
            // 

            customFooterButton.Name = "customButton";
            customFooterButton.Size = new Size(200, 32);            
            customFooterButton.Text = CustomButtonText;
            customFooterButton.Click += AddSelectedButton_Click;
            customFooterButton.Enabled = CustomButtonDefaultEnabled;
            GetFooterPanel().Controls.Add(customFooterButton);
        }

        private void AddSelectedButton_Click(object sender, EventArgs e)
        {

            // The lookup returns null when no handler is subscribed, which is why it is checked
            // before the call.
            var customClickEventHandler = (EventHandler)customClickEventDelegates[customClickEventKey];
            if (customClickEventHandler != null)
                customClickEventHandler(this, new EventArgs());

        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();
        }

        protected Point GetFooterLocation()
        {
            int locationX = TwUtil.GetDPIScaledValue(FooterOffsetAll);
            // Example at unit scaling with Height 500: y = 500 - 10 - 60 = 430.
            int locationY = this.Height - TwUtil.GetDPIScaledValue(FooterOffsetAll) - TwUtil.GetDPIScaledValue(FooterHeight);

            return new Point(locationX, locationY);
        }

        private Size GetFooterSize()
        {
            // Leaves the offset on both sides; a page 800 wide gives a 780-wide footer.
            int width = this.Width - TwUtil.GetDPIScaledValue(FooterOffsetAll) * 2;
            int height = TwUtil.GetDPIScaledValue(FooterHeight);
            return new Size(width, height);
        }

        protected Panel GetFooterPanel()
        {
            return footerPanel;
        }

        private void InitializeFooterPanel()
        {
            footerPanel.BackColor = TwStyle.GetControlForeColor();
            footerPanel.Location = GetFooterLocation();
            footerPanel.Size = GetFooterSize();

            footerPanel.Name = "pageViewFooterPanel";
            this.Controls.Add(footerPanel);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);

            // Keeps the footer above other child controls after every layout pass.
            footerPanel.BringToFront();

        }

        protected override void OnResize(EventArgs e)
        {
            // Example: Width 400 gives startPoint 156, so circles start at 170, 184, 198, 212 and
            // 226.
            startPoint = this.Width / 2 - 44;

            footerPanel.Location = GetFooterLocation();
            footerPanel.Size = GetFooterSize();

            footerPanel.BringToFront();
            // Placed after the footer has its new size, because the button is aligned to the
            // footer's right edge.
            UpdateFooterCustomButtonSizeLoc();     
            // Forces the invalidated area to paint at once, before the base resize handling runs.
            Update();


            base.OnResize(e);
        }

        protected virtual int GetFooterMinimumVisibleWidth()
        {
            // Footers narrower than this are hidden; subclasses can change the limit.
            return 400;
        }

        private void UpdateFooterCustomButtonSizeLoc()
        {
            
            // Hide the footer if it is narrower than the minimum visible width
            if (GetFooterPanel().Width < GetFooterMinimumVisibleWidth())
            {
                // Hidden even when FooterVisible is true; it shows again once a resize makes the
                // footer wide enough.
                GetFooterPanel().Visible = false;
            }
            else if (footerPanelVisible) 
            {
                GetFooterPanel().Visible = true;
            }
            
            // Custom button location
            customFooterButton.Location = new Point(GetFooterPanel().Width - customFooterButton.Width - TwUtil.GetDPIScaledValue(20), TwUtil.GetDPIScaledValue(15));
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            // A docked-to-fill page is kept pinned at the origin if anything moves it.
            if (Dock == DockStyle.Fill)
            {
                Location = new Point(0, 0);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Header
            DrawHeader(e);

            // Title
            DrawTitle(e);

            // Status text
            DrawStatusText(e);

            // Header, title and status are painted before the base paint, and the loading
            // indicator after it.
            base.OnPaint(e);

            if (showLoadingBar)
            {
                // Loading text
                DrawLoadingText(e.Graphics);

                // Loading circles
                DrawLoading(e.Graphics);
            }
            
        }

        private void DrawStatusText(PaintEventArgs e)
        {
            // Nothing is drawn for empty status text or when the sub-header block is hidden.
            if (StatusText.Length == 0 || !subHeaderVisible)
            {
                return;
            }

            SizeF statusSize = e.Graphics.MeasureString(StatusText, StatusFont);
            // Centers the text on the sub-header's midpoint, Width - SubHeaderWidth / 2. With
            // Width 800 and text 60 wide, x = 730 - 30 = 700. The extra 10 px of width guards
            // against clipping the last glyph.
            Rectangle r = new Rectangle((this.Width - GetSubHeaderWidth() / 2) - (int)(statusSize.Width / 2), GetHeaderHeight() / 2 - (int)statusSize.Height / 2, (int)statusSize.Width + 10, (int)statusSize.Height);
            TextRenderer.DrawText(e.Graphics, StatusText, StatusFont, r, Color.White, TwStyle.GetControlHighlightDarkColor(), TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
        }

        private void DrawFooter(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            int x = TwUtil.GetDPIScaledValue(FooterOffsetAll);
            int y = this.Height - TwUtil.GetDPIScaledValue(FooterOffsetAll) - TwUtil.GetDPIScaledValue(FooterHeight);
            int width = this.Width - TwUtil.GetDPIScaledValue(FooterOffsetAll) * 2;
            // Fills the same rectangle that GetFooterLocation and GetFooterSize give to
            // footerPanel.
            int height = FooterHeight;
            
            using (Brush brush = new SolidBrush(TwStyle.GetControlForeColor()))
            {
                g.FillRectangle(brush, x, y, width, height);
            }
        }

        private void DrawTitle(PaintEventArgs e)
        {
            // Leaves 10 px on each side; the sub-header width is also removed when that block is
            // shown.
            int width = this.Width - TwUtil.GetDPIScaledValue(20);
         
            if (subHeaderVisible)
            {
                width = this.Width - GetSubHeaderWidth() - TwUtil.GetDPIScaledValue(20);
            }

            // Title text area
            Rectangle r = new Rectangle(TwUtil.GetDPIScaledValue(10), TwUtil.GetDPIScaledValue(10), width, GetHeaderHeight() - TwUtil.GetDPIScaledValue(20));
            TextFormatFlags f = TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak;
            SizeF tSize = TextRenderer.MeasureText(e.Graphics, this.TitleText, this.TitleFont, new Size(r.Width, r.Height), f);
            SizeF aSize = TextRenderer.MeasureText(e.Graphics, "A", this.TitleFont, new Size(r.Width, r.Height), f);

            
            // Estimates the line count by dividing the wrapped title height by one line's height
            // at the 18 pt title font.
            int numLines = (int)(tSize.Height / aSize.Height);

            float fontSize = TitleFont.Size;  // user set font size      
            // Example: a title that wraps to two lines at 18 pt is redrawn at 14 pt in the same
            // rectangle.
            if (numLines == 2)        // smaller title font for two lines
                fontSize = 14;
            else if (numLines == 3)   // smaller still for three lines
                fontSize = 12;
            else if (numLines > 3)    // smallest for more than three lines
                fontSize = 9;

            // Title
            using (Font scaledFont = new Font(TitleFont.FontFamily, fontSize, TitleFont.Style))
            {
                TextRenderer.DrawText(e.Graphics, this.TitleText, scaledFont, r, Color.White, f);
            }
        }

        private void DrawHeader(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            
            using (Brush brush1 = new SolidBrush(GetHeaderBackgroundColor()))
            {
                // Drawing 1 px beyond every edge avoids anti-aliased seams along the control
                // border.
                g.FillRectangle(brush1, -1, -1, this.Width + 2, GetHeaderHeight() + 2);
            }

            if (subHeaderVisible)
            {
                using (Brush brush2 = new SolidBrush(TwStyle.GetControlHighlightDarkColor()))
                {
                    // Drawn over the main header band, so the darker block covers its right end.
                    g.FillRectangle(brush2, this.Width - GetSubHeaderWidth() - 1, -1, GetSubHeaderWidth() + 2, GetHeaderHeight() + 2);
                }
            }                                              
        }


        private void DrawLoadingText(Graphics graphics)
        {
            // A starting box for MeasureText; with SingleLine the result follows the text's own
            // size.
            Size size = new Size(50, 20); // bounding box size

            // Calculate text height
            size = TextRenderer.MeasureText(graphics, this.LoadingText, this.Font, size, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);

            // Sits its height plus 10 px above the vertical center, clear of the circles drawn at
            // Height / 2.
            Rectangle stringRectangle = new Rectangle(this.Width / 2 - size.Width / 2, this.Height / 2 - size.Height - 10, size.Width, size.Height);

            TextRenderer.DrawText(graphics, this.LoadingText, this.Font, stringRectangle, SystemColors.GrayText, this.BackColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine);
        }

        private void DrawLoading(Graphics graphics)
        {
            float posX = startPoint;
            for (int i = 0; i < LoadingCircleCount; i++)
            {
                float size = LoadingCircleMin;
                // Only the active circle is larger; calling Decrease here is what advances the
                // animation on each paint.
                if (i == loadingBarState.position)
                {
                    loadingBarState.Decrease();
                    size = loadingBarState.size;
                }
                // posX moves before drawing, so the first circle sits 14 px right of startPoint.
                posX = posX + LoadingCircleDistance + LoadingCircleMin;
                // A full 0-360 pie fills the circle and the ellipse outlines it in the same color.
                graphics.FillPie(brush, posX, this.Height / 2 - size / 2, size, size, 0, 360);
                graphics.DrawEllipse(pen, posX, this.Height / 2 - size / 2, size, size);
            }
        }


        private void StartAnimationLoop()
        {
            // The 5 ms interval requests a repaint as often as the message loop allows.
            animationLoop.Interval = 5;
            // Removing the handler first ensures repeated starts do not attach it twice.
            animationLoop.Tick -= new EventHandler(AnimationLoop_Tick);
            animationLoop.Tick += new EventHandler(AnimationLoop_Tick);
            animationLoop.Start();
        }

        private void StopAnimationLoop()
        {
            animationLoop.Stop();
        }

        private void AnimationLoop_Tick(object sender, EventArgs e)
        {
            
            Invalidate();
          
        }
        #endregion

        #region "helper functions"


        /// <summary>
        /// Tracks which circle is active and its current diameter.
        /// </summary>
        private class LoadingBarState
        {
            public int position;

            public float size;

            public LoadingBarState(int position, float size)
            {
                this.position = position;
                this.size = size;
            }

            internal void Decrease()
            {
                // Shrinking 0.06 per call takes about 50 paints to go from 7 down to 4.
                size = size - 0.06f;
                // At the resting size, the next circle becomes active at 7 px.
                if (size <= LoadingCircleMin)
                {
                    position++;
                    size = 7;
                }
                // After the last circle, the animation wraps back to the first.
                if (position >= LoadingCircleCount)
                {
                    position = 0;
                    size = 7;
                }
            }
        }

        #endregion

    }
}
