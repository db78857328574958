using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BelreTo.Controls;
using Xunit;

namespace Tests
{
    public class ControlTests
    {
        [Fact]
        public void ButtonColoursFollowStyleAndEnabled()
        {
            TwButton button = new TwButton();
            Assert.Equal(ColorTranslator.FromHtml("#0078D7"), button.BackColor);
            Assert.Equal(Color.White, button.ForeColor);

            button.Enabled = false;
            Assert.Equal(Color.Gainsboro, button.BackColor);

            button.Enabled = true;
            button.ConfirmButtonStyle = false;
            Assert.Equal(Color.Silver, button.BackColor);
            Assert.Equal(Color.Black, button.ForeColor);
        }

        [Fact]
        public void FlatButtonDrawsItsImageAndText()
        {
            TwFlatButton button = new TwFlatButton();
            button.Text = "Scan";
            button.ButtonImage = Helpers.Filled(16, 16, Color.Red);
            Form form = Helpers.Show(button, 200, 200);

            Bitmap drawn = new Bitmap(button.Width, button.Height);
            button.DrawToBitmap(drawn, new Rectangle(Point.Empty, button.Size));
            Assert.Equal("Scan", button.Text);
            Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(button.Width / 2, 10).ToArgb());

            // a disabled button draws its image grey
            button.Enabled = false;
            button.DrawToBitmap(drawn, new Rectangle(Point.Empty, button.Size));
            Assert.NotEqual(Color.Red.ToArgb(), drawn.GetPixel(button.Width / 2, 10).ToArgb());

            // a new text is told to those who listen, a binding among them
            List<string> texts = new List<string>();
            button.TextChanged += (s, e) => texts.Add(button.Text);
            button.Text = "Stop";
            Assert.Equal(new List<string> { "Stop" }, texts);
            form.Dispose();
        }

        [Fact]
        public void ListBoxItemsChecksSelectionAndRemoval()
        {
            TwListBox list = new TwListBox();
            list.Size = new Size(200, 150);
            list.Items = new string[] { "a", "b", "c" };
            List<int> selections = new List<int>();
            list.SelectedIndexChanged += (s, e) => selections.Add(list.SelectedIndex);
            Form form = Helpers.Show(list, 300, 300);

            Assert.Equal(2, list.ItemIndexOf("c"));
            Assert.Equal(-1, list.ItemIndexOf("d"));
            Assert.True(list.ContainsItem("b"));

            list.SetItemsChecked(new int[] { 0, 2 }, true);
            Assert.Equal(new string[] { "a", "c" }, list.CheckedItems());
            list.SetItemCheckState(0, CheckState.Unchecked);
            Assert.Equal(new string[] { "c" }, list.CheckedItems());

            // a click on the second row selects it (and toggles its check)
            list.Refresh();
            Helpers.Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 28 + 14, 0));
            Assert.Equal(new List<int> { 1 }, selections);
            Assert.Equal(new string[] { "b", "c" }, list.CheckedItems());

            list.RemoveItem(2);
            Assert.Equal(new string[] { "a", "b" }, list.Items);
            Assert.Equal(new string[] { "b" }, list.CheckedItems());
            Assert.Equal(-1, list.SelectedIndex);

            // the checks of the items after a removed one move with their items
            list.RemoveItem(0);
            Assert.Equal(new string[] { "b" }, list.CheckedItems());

            // items added past the visible rows get a scroll bar, and selecting the last scrolls no further than it goes
            VScrollBar scrollBar = list.Controls.OfType<VScrollBar>().Single();
            Assert.False(scrollBar.Visible);
            for (int i = 0; i < 7; i++)
            {
                list.AddItem("item" + i);
            }
            Assert.True(scrollBar.Visible);
            list.SelectedIndex = 7;
            Assert.Equal(scrollBar.Maximum, scrollBar.Value);

            // replaced by items that all fit, the list shows them from the first again
            list.Items = new string[] { "x", "y" };
            list.Refresh();
            Helpers.Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 50, 14, 0));
            Assert.Equal(0, list.SelectedIndex);
            form.Dispose();
        }

        class DrawnListView : TwListView
        {
            public void Draw(Graphics g, ListViewItem item)
            {
                OnDrawItem(new DrawListViewItemEventArgs(g, item, item.Bounds, item.Index, ListViewItemStates.Selected));
            }
        }

        [Fact]
        public void ListViewDrawsTheIconOfASelectedItem()
        {
            DrawnListView view = new DrawnListView();
            view.View = View.Details;
            view.SmallImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            view.SmallImageList.Images.Add(Helpers.Filled(16, 16, Color.Red));
            view.Columns.Add("Scanner", 150);
            ListViewItem item = view.Items.Add("Canon", 0);
            item.Selected = true;
            Form form = Helpers.Show(view, 300, 200);

            Bitmap drawn = new Bitmap(view.Width, view.Height);
            using (Graphics g = Graphics.FromImage(drawn))
            {
                view.Draw(g, item);
            }
            Assert.Equal(Color.Red.ToArgb(), drawn.GetPixel(8, item.Bounds.Y + 8).ToArgb());
            form.Dispose();
        }

        class EnabledPageView : TwPageView
        {
            protected override bool CustomButtonDefaultEnabled
            {
                get { return true; }
            }
        }

        [Fact]
        public void PageViewCustomButtonAndFooter()
        {
            EnabledPageView page = new EnabledPageView();
            page.Dock = DockStyle.Fill;
            page.CustomButtonText = "Go";
            int clicks = 0;
            page.OnCustomButtonClick += (s, e) => clicks++;
            Form form = Helpers.Show(page, 600, 400);

            Control footer = Helpers.Find(page, "pageViewFooterPanel");
            ((Button)Helpers.Find(footer, "customButton")).PerformClick();
            Assert.Equal(1, clicks);
            Assert.True(footer.Visible);

            page.FooterVisible = false;
            Assert.False(footer.Visible);
            page.FooterVisible = true;

            // the loading text stands on one line above the loading circles, below the header
            page.LoadingText = "WAITING FOR CONNECTION";
            page.ShowLoadingBar = true;
            Bitmap drawn = new Bitmap(page.Width, page.Height);
            page.DrawToBitmap(drawn, new Rectangle(Point.Empty, page.Size));
            int textRows = Enumerable.Range(page.Height / 4, page.Height / 4 - 10)
                .Count(y => Enumerable.Range(0, page.Width).Any(x => drawn.GetPixel(x, y).ToArgb() != page.BackColor.ToArgb()));
            Assert.InRange(textRows, 1, page.Font.Height);
            page.ShowLoadingBar = false;

            // narrower than its minimum width the footer hides itself
            form.ClientSize = new Size(300, 400);
            Application.DoEvents();
            Assert.False(footer.Visible);
            form.Dispose();
        }

        class DraggablePictureBox : TwSelectablePictureBox
        {
            public void Drag(Point from, params Point[] path)
            {
                OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, from.X, from.Y, 0));
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                foreach (Point to in path)
                {
                    OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
                }
                Point end = path[path.Length - 1];
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, end.X, end.Y, 0));
            }
        }

        [Fact]
        public void SelectionOnZoomedBoxComesBackInImageCoordinates()
        {
            DraggablePictureBox box = new DraggablePictureBox();
            box.BackgroundImage = Helpers.Filled(400, 200, Color.White);
            box.Size = new Size(200, 100);

            box.Drag(new Point(10, 10), new Point(60, 30));
            Assert.Equal(new RectangleF(20, 20, 100, 40), box.GetSelectionRectangleF());

            // a drag that starts inside the selection moves it
            box.Drag(new Point(30, 20), new Point(40, 25));
            Assert.Equal(new RectangleF(40, 30, 100, 40), box.GetSelectionRectangleF());

            // a new selection shrinks when the pointer goes back toward its start
            box.Drag(new Point(100, 60), new Point(150, 90), new Point(120, 80));
            Assert.Equal(new RectangleF(200, 120, 40, 40), box.GetSelectionRectangleF());
        }

        [Fact]
        public void TabControlSideButtonSelectsItsTab()
        {
            TwTabControl tabs = new TwTabControl();
            tabs.TabPages.Add("first", "First");
            tabs.TabPages.Add("second", "Second");
            List<object> clicked = new List<object>();
            tabs.OnItemClick += (s, e) => clicked.Add(s);
            Form form = Helpers.Show(tabs, 600, 400);

            Helpers.Raise(Helpers.Find(form, "sideButtonsecond"), "OnClick", EventArgs.Empty);
            Assert.Equal(1, tabs.SelectedIndex);
            Assert.Equal(new List<object> { "second" }, clicked);
            form.Dispose();
        }

        [Fact]
        public void FlatTabControlClickOnHeaderSelectsThatTab()
        {
            TwFlatTabControl tabs = new TwFlatTabControl();
            tabs.Size = new Size(300, 200);
            tabs.TabPages.Add("first", "First");
            tabs.TabPages.Add("second", "Second");
            Form form = Helpers.Show(tabs, 400, 300);

            // the mouse button goes up over the second header: the filter hands the click to the control
            Rectangle header = tabs.GetTabRect(1);
            Cursor.Position = tabs.PointToScreen(new Point(header.X + header.Width / 2, header.Y + header.Height / 2));
            Message buttonUp = Message.Create(tabs.Handle, 514, IntPtr.Zero, IntPtr.Zero);
            Assert.False(new TwFlatTabControlFilter(tabs).PreFilterMessage(ref buttonUp));
            Assert.Equal(1, tabs.SelectedIndex);
            form.Dispose();
        }
    }
}
