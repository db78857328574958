/*
 * Turns a Windows Forms tab control into a page area beside a custom-drawn sidebar. When the
 * handle is created, a Panel is docked to fill the parent and given a title, a subtitle, a menu
 * button, one button per tab page present at that time and one bottom button per keyed image. The
 * tab control itself is kept sized and placed to the right of that sidebar. Resizes, moves and
 * paints of either control run UpdateLocAndSize, which recomputes the tab bounds from the panel,
 * recuts the panel's clip region and restacks the bottom buttons. Sidebar buttons are plain
 * Controls identified by a name prefix plus a tab name or image key, so the click, paint and
 * layout code all decode that name.
 */
namespace BelreTo.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;
    using BelreTo.Properties;
    using Styles;
    using System.Drawing.Text;
    using System.Runtime.InteropServices;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    public class TwTabControl : TabControl
    {
        /// <summary>
        /// Size of icons
        /// </summary>
        protected readonly Size IconSize = new Size(46, 40);

        private const int FormCaptionHeight = 0;

        /// <summary>
        /// Distance from the panel bottom to the lowest bottom-button label; the buttons themselves
        /// sit a further 12 px higher than their drawn labels.
        /// </summary>
        private const int BottomButtonOffset = 32;

        /// <summary>
        /// Sidebar width while collapsed, and so the tab control's left edge in that state.
        /// </summary>
        internal const int CollapsedSideBarWidth = 48;

        /// <summary>
        /// Sidebar width while expanded; every sidebar button is also given this width regardless
        /// of the collapse state.
        /// </summary>
        internal const int UnCollapsedSideBarWidth = 260;

        private const int SideBarOffset = 150;

        /// <summary>
        /// Win32 tab control message about the display rectangle, intercepted in WndProc.
        /// </summary>
        private const int TCM_ADJUSTRECT = 0x1328;

        /// <summary>
        /// Menu button
        /// </summary>
        private Control menuButton = new Control();

        /// <summary>
        /// MainPanel of control
        /// </summary>
        private Panel mainPanel = new Panel();

        /// <summary>
        /// Field initialisers run before the constructor body, so this style is ready when the
        /// fonts are built there; it supplies every colour used in painting.
        /// </summary>
        private ITwStyle style = new TwDefaultStyle();

        private Font sideBarFont;

        private Font titleFont;

        /// <summary>
        /// Chooses between the 48 px and 260 px sidebar widths in layout and region code and hides
        /// the subtitle; flipped by the menu button.
        /// </summary>
        internal bool SideBarCollapsed;

        /// <summary>
        /// Static key for OnItemClick handlers, but each control has its own
        /// itemClickEventDelegates list, so handlers never cross instances.
        /// </summary>
        private static readonly object itemClickEventKey = new object();

        private ImageList buttonImageList;

        /// <summary>
        /// Title text
        /// </summary>
        private string title;

        /// <summary>
        /// Subtitle text
        /// </summary>
        private string subTitle;

        /// <summary>
        /// Pixels reserved below the tab control; subtracted from the panel height in
        /// GetTabControlRectangle.
        /// </summary>
        private int bottomOffset;

        /// <summary>
        /// Set after the first CreateHandle so a recreated handle does not add the menu, side and
        /// bottom buttons again.
        /// </summary>
        private bool ButtonsCreated = false;

        private ImageList sideBottomButtons;

        /// <summary>
        /// Holds the OnItemClick handlers under itemClickEventKey.
        /// </summary>
        protected EventHandlerList itemClickEventDelegates = new EventHandlerList();

        /// <summary>
        /// Image N is drawn on the side button of tab page N, matched by index rather than key;
        /// tabs beyond the image count get no icon.
        /// </summary>
        [Category("Style")]
        [Description("Style settings")]
        public ImageList SideButtonImageList
        {
            get { return this.buttonImageList; }

            set { this.buttonImageList = value; }
        }

        /// <summary>
        /// Each keyed image becomes one bottom button labelled with its key; Images.Keys drives
        /// both creation and drawing.
        /// </summary>
        [Category("Style")]
        [Description("Style settings")]

        public ImageList SideBottomButtons
        {
            get { return this.sideBottomButtons; }

            set { this.sideBottomButtons = value; }
        }

        /// <summary>
        /// Drawn at (56, 64) by DrawTitle; a null value is replaced by "Title" on first read and
        /// stored.
        /// </summary>
        [Category("Style")]
        [Description("Style settings")]
        public string Title
        {
            get
            {
                if (this.title == null)
                {
                    this.title = "Title";
                }
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Also defaults to "Title" when null; drawn at (10, 110) only while the sidebar is
        /// expanded.
        /// </summary>
        [Category("Style")]
        [Description("Style settings")]
        public string SubTitle
        {
            get
            {
                if (this.subTitle == null)
                {
                    this.subTitle = "Title";
                }
                return this.subTitle;
            }

            set
            {
                this.subTitle = value;
            }
        }

        /// <summary>
        /// Setting it relays out at once: with a 700 px panel and 30 here, the tab control becomes
        /// 670 px tall and the panel region leaves out the 30 px strip beneath it.
        /// </summary>
        [Category("Style")]
        [Description("Style settings")]
        [Browsable(false)]
        internal int BottomOffset
        {
            get { return this.bottomOffset; }

            set
            {
                this.bottomOffset = value;
                this.UpdateLocAndSize();
            }
        }
        
        /// <summary>
        /// Matches the Win32 RECT field order so the TCM_ADJUSTRECT lParam can be read and written
        /// back as this struct.
        /// </summary>
        private struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// DesignMode can read false in constructors or nested designer hosting; checking
        /// LicenseManager.UsageMode covers design time there too.
        /// </summary>
        private bool IsDesignMode()
        {
            if (this.DesignMode || LicenseManager.UsageMode == LicenseUsageMode.Designtime)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handlers receive the clicked tab name or image key as sender, not the button control.
        /// </summary>
        public event EventHandler OnItemClick
        {
            add { this.itemClickEventDelegates.AddHandler(itemClickEventKey, value); }
            remove { this.itemClickEventDelegates.RemoveHandler(itemClickEventKey, value); }
        }

        public TwTabControl()
        {
            // Double buffering and redraw on resize cut flicker from the frequent relayouts below.
            this.SetStyle(ControlStyles.ResizeRedraw
                | ControlStyles.SupportsTransparentBackColor
                | ControlStyles.OptimizedDoubleBuffer, true);

            this.Margin = new Padding(0);
            this.Padding = new Point(0, 0);

            // Both fonts use the style's family at 9 pt; the bold titleFont serves title and
            // subtitle, sideBarFont every button label.
            this.titleFont = new Font(style.GetFontFamily(), 9, FontStyle.Bold);
            this.sideBarFont = new Font(style.GetFontFamily(), 9, FontStyle.Regular);

            if (!this.DesignMode)
            {
                this.Multiline = true;
            }
        }

        /// <summary>
        /// The panel lives in the parent rather than in this control, so it is detached here; a
        /// later CreateHandle adds it back.
        /// </summary>
        protected override void DestroyHandle()
        {
            base.DestroyHandle();

            if (this.Parent != null)
            {
                this.Parent.Controls.Remove(this.mainPanel);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
        }

        /// <summary>
        /// Runs again whenever the handle is recreated, so each panel handler is removed before
        /// being added, keeping exactly one subscription.
        /// </summary>
        protected override void CreateHandle()
        {
            base.CreateHandle();
            this.mainPanel.Paint -= new PaintEventHandler(this.MainPanel_Paint);
            this.mainPanel.Paint += new PaintEventHandler(this.MainPanel_Paint);
            this.mainPanel.Resize -= new EventHandler(this.MainPanel_Resize);
            this.mainPanel.Resize += new EventHandler(this.MainPanel_Resize);
            this.mainPanel.LocationChanged -= new EventHandler(this.MainPanel_LocationChanged);
            this.mainPanel.LocationChanged += new EventHandler(this.MainPanel_LocationChanged);
            this.mainPanel.BackColor = style.GetControlForeColor();
            // The panel joins the parent only if a parent exists at this point.
            if (this.Parent != null)
            {
                this.Parent.Controls.Add(this.mainPanel);
                this.mainPanel.Dock = DockStyle.Fill;
            }

            // Only tab pages and keyed images present now get buttons; UpdateBottomButtonsLocation
            // later restacks the bottom ones from the panel height.
            if (!this.ButtonsCreated)
            {
                this.CreateMenuButton();
                this.CreateSideButtons();
                this.CreateSideBottomButtons();
                this.ButtonsCreated = true;
            }
        }
        
        /// <summary>
        /// Traces an L-shaped outline: the full panel width down to the tab control's height, plus
        /// the sidebar column down to the panel bottom, leaving out the bottomOffset strip right of
        /// the sidebar. Example: panel 1000x700, expanded, tab control 670 tall gives corners
        /// (0,0), (1000,0), (1000,670), (260,670), (260,700), (0,700). The caller disposes the
        /// path.
        /// </summary>
        private GraphicsPath GetMainPanelRegion()
        {
            int sideBarWidth = UnCollapsedSideBarWidth;
            if (this.SideBarCollapsed)
            {
                sideBarWidth = CollapsedSideBarWidth;
            }

            GraphicsPath p = new GraphicsPath();
            p.StartFigure();
            p.AddLine(0, 0, this.mainPanel.Width, 0);
            p.AddLine(this.mainPanel.Width, 0, this.mainPanel.Width, this.Height);
            p.AddLine(this.mainPanel.Width, this.Height, sideBarWidth, this.Height);
            p.AddLine(sideBarWidth, this.Height, sideBarWidth, this.mainPanel.Height);
            p.AddLine(sideBarWidth, this.mainPanel.Height, 0, this.mainPanel.Height);
            p.AddLine(0, this.mainPanel.Height, 0, 0);
            p.CloseFigure();

            return p;
        }

        /// <summary>
        /// Index follows TabPages order and fixes each button's row.
        /// </summary>
        private void CreateSideButtons()
        {
            int index = 0;
            foreach (TabPage tabPage in this.TabPages)
            {
                this.CreateSideButton(index, tabPage);
                index++;
            }
        }

        /// <summary>
        /// Rows start 138 px down and step by icon height: index 0 at y 138, index 2 at 138 + 80 =
        /// 218. The prefix plus the tab Name is the only link back to the page, decoded by the
        /// click and paint handlers.
        /// </summary>
        private void CreateSideButton(int index, TabPage tabPage)
        {
            string buttonKey = "sideButton" + tabPage.Name;
            Control button = this.GetSideBarButton(buttonKey);
            int locX = 1;
            int locY = 138 + (this.IconSize.Height * index);

            button.Name = buttonKey;
            button.Size = new Size(UnCollapsedSideBarWidth, this.IconSize.Height);
            button.BackgroundImageLayout = ImageLayout.None;
            button.Location = new Point(locX, locY);
            button.Click += new EventHandler(this.Button_Click);
            button.Paint += new PaintEventHandler(this.Button_Paint);
            button.MouseMove += new MouseEventHandler(this.Button_MouseMove);
            button.MouseLeave += new EventHandler(this.Button_MouseLeave);
            button.Text = tabPage.Name;
            this.mainPanel.Controls.Add(button);
        }

        /// <summary>
        /// Does nothing without an ImageList; otherwise each keyed image gets a button, stacked
        /// upward from the bottom in key order.
        /// </summary>
        private void CreateSideBottomButtons()
        {
            if (this.SideBottomButtons == null)
                return;

            int index = 0;
            
            foreach (string key in this.SideBottomButtons.Images.Keys)
            {
                this.CreateSideBottomButton(index, key,this.SideBottomButtons.Images[key]);
                index++;
            }

            this.mainPanel.Invalidate();
        }

        private void CreateSideBottomButton(int index, string key, System.Drawing.Image image)
        {
            string buttonKey = "sideBottomButton" + key;
            Control button = this.GetSideBarButton(buttonKey);
            int locX = 1;
            // Index 0 sits 44 px above the panel bottom and each later one 40 px higher: with a
            // 600 px panel, y is 556, 516, 476.
            int locY = this.mainPanel.Height - BottomButtonOffset - 12 - (this.IconSize.Height * index);

            button.Name = buttonKey;
            button.Size = new Size(UnCollapsedSideBarWidth, this.IconSize.Height);
            button.BackgroundImageLayout = ImageLayout.None;
            button.Location = new Point(locX, locY);
            button.Click += new EventHandler(this.Button_Click);
            button.Paint += new PaintEventHandler(this.Button_Paint);
            button.MouseMove += new MouseEventHandler(this.Button_MouseMove);
            button.MouseLeave += new EventHandler(this.Button_MouseLeave);
            button.Text = key;
            this.mainPanel.Controls.Add(button);
        }

        /// <summary>
        /// Repaints only the tab buttons so the selection bar moves to the newly chosen tab;
        /// bottom-button names do not contain this prefix.
        /// </summary>
        private void InvalidateSideButtons()
        {
            foreach (Control ctrl in this.mainPanel.Controls)
            {
                if(ctrl.Name.Contains("sideButton"))
                {
                    ctrl.Invalidate();
                }
            }
        }

        /// <summary>
        /// Restacks the bottom buttons with the creation formula, counting them in panel Controls
        /// order, and assigns a location only when it differs.
        /// </summary>
        private void UpdateBottomButtonsLocation()
        {
            int index = 0;
            foreach (Control ctrl in this.mainPanel.Controls)
            {
                if (ctrl.Name.Contains("sideBottomButton"))
                {
                    int locX = 1;
                    int locY = this.mainPanel.Height - BottomButtonOffset - 12 - (this.IconSize.Height * index);
                    index++;
                    Point p = new Point(locX, locY);
                    if(ctrl.Location != p)
                    {
                        ctrl.Location = p;
                    }
                }
            }
        }

        private void Button_MouseLeave(object sender, EventArgs e)
        {
            ((Control)sender).BackColor = style.GetControlForeColor();
        }

        /// <summary>
        /// Setting BackColor repaints the button, so Button_Paint clears it with the hover colour;
        /// MouseLeave restores the panel colour.
        /// </summary>
        private void Button_MouseMove(object sender, MouseEventArgs e)
        {
            ((Control)sender).BackColor = style.GetSideBarMouseOver();
        }

        /// <summary>
        /// Redraws the whole button: background, then the label at x 51, then the icon at the
        /// top-left, then a 3 px highlight bar for the selected tab. The label is centred
        /// vertically: a 14 px string in a 40 px button starts at y 20 - 7 = 13.
        /// </summary>
        private void Button_Paint(object sender, PaintEventArgs e)
        {
            Control btn = ((Control)sender);
            SizeF textSize = e.Graphics.MeasureString(btn.Text, this.sideBarFont);
            int strLocX = this.IconSize.Width + 5;
            int strLocY = (btn.Height / 2) - (int)(textSize.Height / 2);

            e.Graphics.Clear(btn.BackColor);
            TextRenderer.DrawText(e.Graphics, btn.Text, this.sideBarFont, new Point(strLocX, strLocY), style.GetButtonTextNormalColor(), btn.BackColor);


            if (btn.Name.Contains("sideBottomButton"))
            {
                // Stripping the prefix gives back the image key used at creation.
                string key = btn.Name.Replace("sideBottomButton", "");
                Image image = SideBottomButtons.Images[key];
                e.Graphics.DrawImage(image, 0, 0);
            }
            if (btn.Name.Contains("sideButton"))
            {
                string key = btn.Name.Replace("sideButton", "");
                // The name lookup yields the page's index, which selects the icon from
                // SideButtonImageList.
                int tabIndex = this.TabPages.IndexOf(this.TabPages[key]);
                // With 3 images, tab index 3 fails 2 >= 3 and is drawn without an icon.
                if (this.buttonImageList != null && this.buttonImageList.Images.Count - 1 >= tabIndex)
                {
                    Image image = this.buttonImageList.Images[tabIndex];
                    e.Graphics.DrawImage(image, 0, 0);
                }

                // Only the selected page's button gets the highlight bar.
                TabPage tab = this.TabPages[this.SelectedIndex];
                if(("sideButton" + tab.Name).Equals(btn.Name))
                {
                    using(Brush b = new SolidBrush(style.GetControlHighlightColor()))
                    {
                        e.Graphics.FillRectangle(b, new Rectangle(0, 0, 3, btn.Height));
                    }
                }
            }
        }

        /// <summary>
        /// Looks up by name so a repeat call for the same key returns the existing control; a new
        /// Control returned otherwise is not yet in the panel, and the caller adds it.
        /// </summary>
        private Control GetSideBarButton(string controlKey)
        {
            if (this.mainPanel.Controls.ContainsKey(controlKey))
            {
                return this.mainPanel.Controls[controlKey];
            }

            return new Control();
        }
        
        /// <summary>
        /// Tab buttons switch pages by name and repaint so the highlight follows; both kinds raise
        /// OnItemClick with the decoded name.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            if (((Control)sender).Name.Contains("sideButton"))
            {
                string tab = ((Control)sender).Name.Replace("sideButton", "");
                this.SelectTab(tab);
                this.InvalidateSideButtons();
                this.RaiseItemClickEvent(tab, e);
            }
            else if (((Control)sender).Name.Contains("sideBottomButton"))
            {
                string tab = ((Control)sender).Name.Replace("sideBottomButton", "");
              
                this.RaiseItemClickEvent(tab, e);
            }
        }

        /// <summary>
        /// Fetches the combined delegate for the key; with no subscribers it is null and nothing is
        /// raised.
        /// </summary>
        private void RaiseItemClickEvent(string tabName, EventArgs e)
        {
            EventHandler handler = (EventHandler)this.itemClickEventDelegates[itemClickEventKey];
            if (handler != null)
                handler(tabName, e);
        }

        /// <summary>
        /// Placed at (0, 50) and sized to its resource image so the whole bitmap is clickable.
        /// </summary>
        private void CreateMenuButton()
        {
            int locx = 0;
            int locy = 50;
            this.menuButton.Size = TWUIResources.FormButtonMenu.Size;
            this.menuButton.BackgroundImage = TWUIResources.FormButtonMenu;
            this.menuButton.BackgroundImageLayout = ImageLayout.None;
            this.menuButton.Location = new Point(locx, locy);
            this.menuButton.Click += new EventHandler(this.MenuButton_Click);
            this.menuButton.MouseLeave += new EventHandler(this.MenuButton_MouseLeave);
            this.menuButton.MouseMove += new MouseEventHandler(this.MenuButton_MouseMove);
            this.mainPanel.Controls.Add(this.menuButton);
        }

        /// <summary>
        /// Toggling relays out the tab control to the other sidebar width and repaints the panel,
        /// which shows or hides the subtitle.
        /// </summary>
        private void MenuButton_Click(object sender, EventArgs e)
        {
            this.SideBarCollapsed = !this.SideBarCollapsed;
            this.UpdateLocAndSize();
            this.mainPanel.Invalidate();
        }

        private void MenuButton_MouseMove(object sender, MouseEventArgs e)
        {
            this.menuButton.BackColor = style.GetSideBarMouseOver();
        }

        private void MenuButton_MouseLeave(object sender, EventArgs e)
        {
            this.menuButton.BackColor = style.GetControlForeColor();
        }

        /// <summary>
        /// Any change to this control's size or location is pulled back to the computed bounds.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.UpdateLocAndSize();
        }

        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            this.UpdateLocAndSize();
        }

        private void MainPanel_LocationChanged(object sender, EventArgs e)
        {
            this.UpdateLocAndSize();
        }

        /// <summary>
        /// Resizing the docked panel with its parent re-derives the tab bounds from the new panel
        /// size.
        /// </summary>
        private void MainPanel_Resize(object sender, EventArgs e)
        {
            this.UpdateLocAndSize();
        }

        /// <summary>
        /// Assigning Size or Location raises OnResize or OnLocationChanged, which call back here;
        /// the inequality checks let that nested call find nothing to change and return instead of
        /// recursing. The new region is assigned before the old one is disposed, so the panel never
        /// holds a disposed region.
        /// </summary>
        private void UpdateLocAndSize()
        {
            Rectangle ctrlRec = this.GetTabControlRectangle();
            Size size = ctrlRec.Size;
            Point loc = ctrlRec.Location;

            if(size != this.Size)
                this.Size = size;
            if (loc != this.Location)
                this.Location = loc;

            Region oldRegion = this.mainPanel.Region;
            using (GraphicsPath mainPanelPath = this.GetMainPanelRegion())
            {
                this.mainPanel.Region = new Region(mainPanelPath);
            }
            if (oldRegion != null)
            {
                oldRegion.Dispose();
            }
            this.UpdateBottomButtonsLocation();
        }

        /// <summary>
        /// Places the tab control flush right of the sidebar at the panel top, spanning the
        /// remaining width and the panel height minus bottomOffset. Example: panel 1000x700,
        /// collapsed, bottomOffset 0 gives (48, 0) sized 952x700.
        /// </summary>
        private Rectangle GetTabControlRectangle()
        {
            int offset = 0;
            if (DesignMode)
            {
                offset = 0;
            }
            offset += this.bottomOffset;
            int sideBarWidth = UnCollapsedSideBarWidth;
            if (this.SideBarCollapsed)
                sideBarWidth = CollapsedSideBarWidth;

            return new Rectangle(new Point(sideBarWidth, 0),
                                 new Size(this.mainPanel.Width - sideBarWidth,this.mainPanel.Height - offset));
        }

        /// <summary>
        /// Every paint also re-syncs bounds and region.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            this.UpdateLocAndSize();
        }

        /// <summary>
        /// Paint order is background, title, subtitle, then labels for tab pages and bottom images;
        /// the button controls occupy the same rows and paint their own labels.
        /// </summary>
        private void MainPanel_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(style.GetControlForeColor());

            this.DrawTitle(e, this.Title);
            this.DrawSubTitle(e, this.SubTitle);

            this.DrawSideBarButtons(e);
        }

        protected override void OnSelected(TabControlEventArgs e)
        {
            base.OnSelected(e);
        }
        
        private void DrawTitle(PaintEventArgs e, string text)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            int locX = this.IconSize.Width + 10;
            int locY = 64;

            TextRenderer.DrawText(e.Graphics, text, this.titleFont, new Point(locX, locY), style.GetButtonTextNormalColor(), style.GetControlForeColor());
        }

        private void DrawSubTitle(PaintEventArgs e, string text)
        {
            // Skipped entirely while collapsed.
            if (this.SideBarCollapsed)
                return;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            int locX = 10;
            int locY = 110;

            TextRenderer.DrawText(e.Graphics, text, this.titleFont, new Point(locX, locY), style.GetButtonTextNormalColor(), style.GetControlForeColor());
        }

        private void DrawSideBarButtons(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            e.Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;

            int index = 0;
            foreach(TabPage tp in this.TabPages)
            {
                this.DrawSideBarButton(e, index, tp.Text);
                index++;
            }

            if (this.SideBottomButtons != null)
            {
                index = 0;
                foreach (string key in this.SideBottomButtons.Images.Keys)
                {
                    this.DrawSideBarBottomButton(e, index, key);
                    index++;
                }
            }
        }

        private void DrawSideBarBottomButton(PaintEventArgs e, int index, string text)
        {
            int locX = this.IconSize.Width + 5;
            // Drawn 12 px lower than the matching button: index 0 at panel height - 32.
            int locY = this.mainPanel.Height - BottomButtonOffset - (this.IconSize.Height * index);

            TextRenderer.DrawText(e.Graphics, text, this.sideBarFont, new Point(locX, locY), style.GetButtonTextNormalColor(),style.GetControlForeColor());
        }

        private void DrawSideBarButton(PaintEventArgs e, int index,string text)
        {
            SizeF tabNameSize = e.Graphics.MeasureString(text, this.sideBarFont);

            int strLocX = this.IconSize.Width + 5;
            // Row index 0 with a 14 px string: 122 + 7 + 20 = 149, inside the matching button's
            // 138 to 178 band; each later row adds 40.
            int strLocY = 122 + (int)(tabNameSize.Height / 2) +
                            (this.IconSize.Height /2) + (this.IconSize.Height * index);
            TextRenderer.DrawText(e.Graphics, text, this.sideBarFont, new Point(strLocX, strLocY), style.GetButtonTextNormalColor(), style.GetControlForeColor());
        }

        /// <summary>
        /// Outside design time, the RECT in lParam is edited before the native handler sees it:
        /// Left moves 7 px left and Top 8 px up, then Right and Bottom are set from the control's
        /// size. Example with Left 4, Top 4 on a 500x400 control: Left -3, Right 511, Top -4,
        /// Bottom 412.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == TCM_ADJUSTRECT)
            {
                if (!this.IsDesignMode())
                {
                    RECT rc = (RECT)m.GetLParam(typeof(RECT));

                    rc.Left -= 7;
                    rc.Right = this.Width + rc.Left + 14;
                    rc.Top -= 8;
                    rc.Bottom = this.Height + rc.Top + 16;

                    System.Runtime.InteropServices.Marshal.StructureToPtr(rc, m.LParam, true);
                }
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// An opaque style colour with no background image is painted directly and base painting
        /// skipped; translucent colours or an image fall back to base so transparency support
        /// applies.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            Color bgColor = style.GetControlForeColor();
            if (bgColor.A == 255 && this.BackgroundImage == null)
            {
                pevent.Graphics.Clear(bgColor);
                return;
            }


            base.OnPaintBackground(pevent);
        }

        /// <summary>
        /// Outside design time, flat buttons with a fixed 0x1 item size shrink the tab headers to
        /// almost nothing, leaving page switching to the sidebar buttons; in the designer normal
        /// headers remain.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            if (!IsDesignMode())
            {
                this.Appearance = TabAppearance.FlatButtons;
                ItemSize = new Size(0, 1);
                SizeMode = TabSizeMode.Fixed;
            }
        }
    }
}
