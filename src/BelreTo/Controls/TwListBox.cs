/*
 * Owner-drawn list box that keeps its items as strings in a list and their check states in a
 * dictionary keyed by item index, and repaints the visible slice of the list on every paint. The
 * vertical scrollbar's Value is the index of the first painted item, and the horizontal
 * scrollbar's Value counts steps of HSCROLL_STEP pixels. DrawItems rebuilds the item hit
 * rectangles on each paint, and OnMouseClick tests against them, so clicks resolve against the
 * layout of the last paint. Each Invalidate also re-lays out both scrollbars through the
 * NotifyInvalidate override. Optional menu buttons are PictureBox children in a bottom strip, and
 * clicking one raises OnMenuButtonClick with its key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using BelreTo.Properties;
using BelreTo.Styles;
using BelreTo.Utils;


namespace BelreTo.Controls
{
	/// <summary>
	/// An implementation of .NET's ListBox control
	/// </summary>
	/// <remarks>
	/// Use this instead of the .NET ListBox for the ultimate in customizability. Note that performance may not be as snappy
	/// as with .NET's implementation since you're rendering the entire list with each Paint event. Certainly there are ways to
	/// optimize this control so that only what's visible is rendered.
	/// </remarks>
	/// <example>
	/// <code>this.twListBox.AddItem( myPurchaseOrder.ToString() );</code>
	/// </example>
	public class TwListBox : UserControl
	{
		  #region Delegates and Events

		// add the event as a private instance of the delegate
		private static readonly object selectedIndexEventKey = new object();
		/// <summary>
		/// Static keys under which each event's handlers are stored in its own EventHandlerList.
		/// </summary>
		private static readonly object buttonClickEventKey = new object();


		/// <summary>Gets raised when the current selection is changed</summary>
		public event EventHandler<TwListEventArgs> SelectedIndexChanged
		{
			// Handlers are stored under selectedIndexEventKey, and RaiseSelectedIndexChanged reads
			// them back with the same key.
			add { selectedIndexChangedEventDelegates.AddHandler(selectedIndexEventKey, value); }
			remove { selectedIndexChangedEventDelegates.RemoveHandler(selectedIndexEventKey, value); }
		}


		/// <summary>Gets raised when a menu button is clicked</summary>
		public event EventHandler<TwListEventArgs> OnMenuButtonClick
		{
			add
			{
				buttonClickEventDelegates.AddHandler(buttonClickEventKey, value);
			}
			remove
			{
				buttonClickEventDelegates.RemoveHandler(buttonClickEventKey, value);
			}
		}

		#endregion



		#region Other Declarations and Object Creations
		/// <summary>
		/// Height of the footer strip that is reserved whenever at least one menu button exists; it
		/// is DPI-scaled, whereas ITEM_HEIGHT is not.
		/// </summary>
		private readonly int BOTTOM_MENU_OFFSET = TwUtil.GetDPIScaledValue(30);
		/// <summary>
		/// Pixels moved per unit of horizontal scrollbar Value.
		/// </summary>
		private const int HSCROLL_STEP = 20;
		private const int ITEM_HEIGHT = 28;

		private Dictionary<string, Bitmap> menuButtons = new Dictionary<string, Bitmap>();
		/// <summary>
		/// Maps item index to its full-width hit rectangle; it is cleared and refilled by
		/// DrawItems, so it only holds items painted last time.
		/// </summary>
		private Dictionary<int, Rectangle> itemRectangles = new Dictionary<int, Rectangle>();
		private VScrollBar vScroll = new VScrollBar();
		private HScrollBar hScroll = new HScrollBar();
		private List<string> itemList = new List<string>();
		/// <summary>
		/// A missing key means unchecked; keys are shifted down by RemoveCheckedItem when an item
		/// is removed.
		/// </summary>
		private Dictionary<int, bool> itemCheckDict = new Dictionary<int, bool>();

		private ITwStyle style = new TwDefaultStyle();
		private Pen foreColorPen;
		private Font HeaderFont; 
		private Font ItemFont;
		private SolidBrush itemSelectBrush;
		private Brush controlBrush;

		private bool checkboxEnabled;
		private bool headerVisible;
		private string headerName = "";
		private Bitmap defaultItemIcon = null;
		private Rectangle headerRectangle;
		/// <summary>
		/// -1 means no selection.
		/// </summary>
		private int _selectedIndex = -1;
		protected EventHandlerList selectedIndexChangedEventDelegates = new EventHandlerList();
		protected EventHandlerList buttonClickEventDelegates = new EventHandlerList();

		#endregion


		#region  Properties

		/// <summary>
		/// Setting this does not raise SelectedIndexChanged; an off-screen index scrolls so that
		/// the item becomes the top row, clamped to Maximum, e.g. 50 items with 10 visible gives
		/// Maximum 40, so index 45 sets Value to 40.
		/// </summary>
		public int SelectedIndex
		{
			set
			{
				_selectedIndex = value;

				if (!IsItemVisible(_selectedIndex) && _selectedIndex > -1)
				{
					vScroll.Value = Math.Min(_selectedIndex, vScroll.Maximum);
				}
				Invalidate();
			}
			get { return _selectedIndex; }
		}

		/// <summary>
		/// The header occupies a band 35 pixels high starting at x 30, and items are drawn below
		/// its height; OnResize rebuilds the same rectangle with the new width.
		/// </summary>
		public bool HeaderVisible
		{
			get
			{
				return headerVisible;
			}
			set
			{
				headerVisible = value;
				if (headerVisible)
				{
					headerRectangle = new Rectangle(30, 0, Width, 35);
				}
				else
				{
					headerRectangle = new Rectangle(30, 0, Width, 0);
				}
			}
		}

		public bool CheckboxEnabled
		{
			get
			{
				return checkboxEnabled;
			}
			set { checkboxEnabled = value; }
		}

		public string HeaderName
		{
			get { return headerName; }
			set { headerName = value; }
		}

		public Bitmap DefaultItemIcon
		{
			get { return defaultItemIcon; }
			set { defaultItemIcon = value; }
		}

		/// <summary>
		/// The getter returns a new array copy on every access; the setter clears check states
		/// because they are keyed by position and would no longer match.
		/// </summary>
		public String[] Items
		{
			get
			{
				return itemList.ToArray();
			}
			set
			{
				itemCheckDict.Clear();
				itemList = new List<string>(value);
				UpdateScrollBar();
			}
		}
		#endregion




		
		public TwListBox()
		{
			itemSelectBrush = new SolidBrush(style.GetListItemSelectionColor());
			controlBrush = new SolidBrush(style.GetControlForeColor());
            foreColorPen = new Pen(style.GetControlForeColor(), 1);
			HeaderFont = new Font(style.GetFontFamily(), 9f, FontStyle.Bold);
			ItemFont = new Font(style.GetFontFamily(), 9f, FontStyle.Regular);
			ResizeRedraw = true;
			// UserMouse lets the control handle mouse input itself; double buffering avoids
			// flicker, since the whole list is redrawn per paint.
			SetStyle(ControlStyles.UserMouse | ControlStyles.DoubleBuffer, true);
			vScroll.Visible = false;
			vScroll.Scroll += VScroll_Scroll;
			hScroll.Visible = true;
			hScroll.Scroll += HScroll_Scroll;
			// Scrollbars are child controls laid out manually by UpdateVerticalScrollBar and
			// UpdateHorizontalScrollBar.
			Controls.Add(vScroll);
			Controls.Add(hScroll);

			DoubleBuffered = true;
			UpdateStyles();
		}

		/// <summary>
		/// Releases the brushes, pen and fonts created in the constructor.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				itemSelectBrush.Dispose();
				controlBrush.Dispose();
				foreColorPen.Dispose();
				HeaderFont.Dispose();
				ItemFont.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Public methods
		/// <summary>
		/// Sets or adds the state for each given index; indexes are not checked against the item
		/// count, and a repeated index is simply set again.
		/// </summary>
		public void SetItemsChecked(int[] items, bool itemChecked)
		{
			foreach (int index in items)
			{
				if (itemCheckDict.ContainsKey(index))
				{
					itemCheckDict[index] = itemChecked;
				}
				else
				{
					itemCheckDict.Add(index, itemChecked);
				}
			}
			Invalidate();
		}

		/// <summary>
		/// An item is visible when it falls in the window [Value, Value + visible count), e.g.
		/// Value 5 with 8 visible rows covers indexes 5 to 12.
		/// </summary>
		private bool IsItemVisible(int index)
		{
			int visibleItemCount = GetVisibleItemCount();
			if (index >= vScroll.Value && index < (vScroll.Value + visibleItemCount))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Resets the check states and both scroll positions along with the items, since all of
		/// them are keyed by index.
		/// </summary>
		public void ClearAll()
		{
			itemList.Clear();
			itemCheckDict.Clear();
			_selectedIndex = -1;
			vScroll.Value = 0;
			hScroll.Value = 0;
			Invalidate();
		}

		/// <summary>
		/// Gets all checked items or the collection of checked items visible interface
		/// </summary>
		public IEnumerable<string> CheckedItems()
		{
			// Walks every index and keeps those whose dictionary entry is true; the result is an
			// array in list order.
			var checkedItemList = new List<string>();
			for (int i = 0; i < Items.Length; i++)
			{
				if (itemCheckDict.ContainsKey(i) && itemCheckDict[i])
				{
					checkedItemList.Add(Items[i]);
				}
			}
			return checkedItemList.ToArray();
		}

		/// <summary>
		/// Uses string equality, which is case-sensitive and ordinal.
		/// </summary>
		public bool ContainsItem(string findString)
		{
			foreach (var item in Items)
			{
				if (item.Equals(findString))
				{
					return true;
				}
			}
			return false;                
		}

		/// <summary>
		/// Indeterminate is stored as unchecked; no Invalidate is issued, so the change appears on
		/// the next paint.
		/// </summary>
		public void SetItemCheckState(int itemIndex, CheckState checkedValue)
		{
			if (checkedValue == CheckState.Checked)
			{
				itemCheckDict[itemIndex] = true;
			}
			else
			{
				itemCheckDict[itemIndex] = false;
			}
		}

		/// <summary>
		/// Returns the first matching index, or -1 when no item is equal.
		/// </summary>
		public int ItemIndexOf(string findString)
		{
			for (int i = 0; i < Items.Length; i++)
			{
				if (Items[i].Equals(findString))
				{
					return i;
				}
			}
			return -1;                
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// DrawItems reads the scroll Value directly, so a repaint is all that scrolling needs.
		/// </summary>
		private void VScroll_Scroll(object sender, ScrollEventArgs e)
		{
			Invalidate();
		}

		private void HScroll_Scroll(object sender, ScrollEventArgs e)
		{
			Invalidate();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			// Scrollbars are laid out once the window handle exists and the control has its real
			// size.
			UpdateScrollBar();
		}
		#endregion

		#region UI Drawing Helpers
		/// <summary>
		/// Returns a new StringFormat on each call; callers dispose it with using.
		/// </summary>
		private StringFormat GetStringFormat()
		{
			return new StringFormat
			{
				FormatFlags = StringFormatFlags.NoWrap,
				Trimming = StringTrimming.None,
				Alignment = StringAlignment.Near,
				LineAlignment = StringAlignment.Center
			};
		}
		#endregion

		#region Menu Button
		/// <summary>
		/// Dictionary.Add throws on a duplicate name; every button is repositioned afterwards
		/// because positions depend on enumeration order.
		/// </summary>
		public void AddMenuButton(string name, Bitmap icon)
		{

			menuButtons.Add(name, icon);
			CreateButtons();
		}

		private void CreateButtons()
		{
			// The index is the button's position in key enumeration order and sets its horizontal
			// slot.
			int index = 0;
			foreach (string buttonKey in menuButtons.Keys)
			{
				CreateButton(buttonKey, menuButtons[buttonKey], index);
				index++;
			}
		}

		/// <summary>
		/// Reusing an existing child with the same name keeps CreateButtons from attaching handlers
		/// a second time.
		/// </summary>
		private PictureBox GetMenuButton(string controlKey)
		{
			if (Controls.ContainsKey(controlKey))
				return (PictureBox)Controls[controlKey];
			PictureBox pb = new PictureBox();

			pb.MouseEnter += Button_MouseEnter;
			pb.MouseLeave += Button_MouseLeave;
			pb.MouseClick += Button_MouseClick;
			return pb;
		}

		private void CreateButton(string key, Image image, int index)
		{
			// The prefix separates button names from other children; Button_MouseClick strips it
			// to recover the key.
			string controlKey = "menuButton_" + key;
			PictureBox button = GetMenuButton(controlKey);
			// Buttons are spaced 35 pixels apart after a scaled 15-pixel margin, e.g. index 2 sits
			// at the scaled 15 plus 70.
			int leftPosition = TwUtil.GetDPIScaledValue(15) + 35 * index;
			int topPosition = Height - TwUtil.GetDPIScaledValue(21);
			button.Name = controlKey;
			button.Size = new Size(TwUtil.GetDPIScaledValue(16), 16);
			button.Location = new Point(leftPosition, topPosition);
			button.BackgroundImage = image;
			button.BackgroundImageLayout = ImageLayout.Center;
			button.BackColor = Color.Transparent;
			button.Text = key;
			if (!Controls.Contains(button))
			{
				Controls.Add(button);
			}
		}
		#endregion

		#region AddItem
		public void AddItem(string itemText)
		{
			// Adding clears the selection; the repaint is only requested when the new last item
			// falls inside the visible window.
			itemList.Add(itemText);
			_selectedIndex = -1;
			UpdateScrollBar();
			if (IsItemVisible(itemList.Count - 1))
			{
				Invalidate();
			}
		}
		#endregion

		#region RemoveItem

		public void RemoveItem(int selectedIndex)
		{
			// Negative indexes are ignored, and an index above the item count never matches, so
			// nothing changes.
			if (selectedIndex < 0) return;
			for (int index = itemList.Count; index >= 0; index--)
			{
				if (index == selectedIndex)
				{
					itemList.RemoveAt(index);
					// Check states are shifted after the list removal, because RemoveCheckedItem
					// bounds its loop by the new item count.
					RemoveCheckedItem(index);
					_selectedIndex = -1;
					UpdateScrollBar();
					Invalidate();
					return;
				}
			}
		}

		#endregion

		#region Event Handlers
		private void Button_MouseClick(object sender, MouseEventArgs e)
		{
			EventHandler<TwListEventArgs> handler = (EventHandler<TwListEventArgs>)buttonClickEventDelegates[buttonClickEventKey];
			if (handler != null)
			{
				// The event argument carries the button key, i.e. the control name without its
				// prefix.
				string name = ((Control)sender).Name.Replace("menuButton_", "");
				handler(this, new TwListEventArgs(name));
			}
		}

		private void Button_MouseEnter(object sender, EventArgs e)
		{
			((PictureBox)sender).BackColor = style.GetControlBorderColor();
		}

		private void Button_MouseLeave(object sender, EventArgs e)
		{
			((PictureBox)sender).BackColor = style.GetControlForeColor();
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			// Clicking an item both selects it and toggles its check state, then raises
			// SelectedIndexChanged; clicking empty space clears the selection without raising the
			// event.
			base.OnMouseClick(e);
			if (e.Button == MouseButtons.Left)
			{
				foreach (var item in itemRectangles.Keys)
				{
					if (itemRectangles[item].Contains(e.Location))
					{
						_selectedIndex = item;
						UpdateSelectionDict(_selectedIndex);
						RaiseSelectedIndexChanged();
						Invalidate();
						return;
					}
				}
				_selectedIndex = -1;
				Invalidate();
			}
		}

		private void RaiseSelectedIndexChanged()
		{
			EventHandler<TwListEventArgs> handler = (EventHandler<TwListEventArgs>)selectedIndexChangedEventDelegates[selectedIndexEventKey];
			// Raise the event by calling the delegate’s Invoke method
			if (handler != null) 
				handler(this, new TwListEventArgs(""));
		}

		/// <summary>
		/// Toggles an existing state; an index with no entry becomes checked.
		/// </summary>
		private void UpdateSelectionDict(int selectedIndex)
		{
			if (itemCheckDict.ContainsKey(selectedIndex))
			{
				itemCheckDict[selectedIndex] = !itemCheckDict[selectedIndex];
			}
			else
			{
				itemCheckDict.Add(selectedIndex, true);
			}
		}

		/// <summary>
		/// Removing index 2 when 3 and 5 hold entries drops 2's entry and moves 3 to 2 and 5 to 4;
		/// the loop runs to the new count, which equals the old last index.
		/// </summary>
		private void RemoveCheckedItem(int index) 
		{
			if (itemCheckDict.ContainsKey(index))
			{
				itemCheckDict.Remove(index);
			}
			for (int i = index + 1; i <= itemList.Count; i++)
			{
				if (itemCheckDict.ContainsKey(i))
				{
					itemCheckDict[i - 1] = itemCheckDict[i];
					itemCheckDict.Remove(i);
				}
			}
		}

		/// <summary>
		/// One item per wheel notch (delta of 120); the bounds checks keep Value within Minimum and
		/// Maximum.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (!vScroll.Enabled) return;
			if (e.Delta <= -120 && vScroll.Value + 1 <= vScroll.Maximum)
			{
				vScroll.Value += 1;
			}
			else if (e.Delta >= 120 && vScroll.Value - 1 >= vScroll.Minimum)
			{
				vScroll.Value -= 1;
			}
			Invalidate();
		}
		#endregion

		#region Scrollbar Layout
		private void UpdateScrollBar()
		{
			// The vertical bar is laid out first; both methods read each other's visibility tests
			// to shrink their length when the other bar is shown.
			UpdateVerticalScrollBar();
			UpdateHorizontalScrollBar();
		}

		/// <summary>
		/// Returns the widest overflow in pixels divided by HSCROLL_STEP, rounded up, e.g. 45
		/// pixels gives 3 steps, and with LargeChange 1 Value can reach 3, shifting text 60 pixels.
		/// </summary>
		private int CalculateHorizontalMax()
		{
			int maxLength = 0;
			int maxwidth;
			foreach (var item in Items)
			{
				maxwidth = TextTooLong(item, Width - GetLeftOffset());
				if (maxwidth > maxLength)
				{
					maxLength = maxwidth;
				}
			}
		
			return (int)Math.Ceiling(maxLength / (double)HSCROLL_STEP);
		}

		private bool ShowHorizontalScrollbar()
		{

			foreach (var item in Items)
			{
				// Any single item wider than the text area is enough to show the bar.
				if (TextTooLong(item, Width - GetLeftOffset()) > 0)
				{
					return true;
				}
			}
			return false;
		}


		private bool ShowVerticalScrollbar()
		{
			if (itemList.Count > GetVisibleItemCount())
			{
				return true;
			}
			return false;
		}


		/// <summary>
		/// The bar is shortened by the vertical bar's width when that is shown, and lifted above
		/// the footer strip when menu buttons exist.
		/// </summary>
		private void UpdateHorizontalScrollBar()
		{
			hScroll.Height = 17;
			hScroll.Width = Width;

			if (ShowHorizontalScrollbar())
			{
				hScroll.Width = Width;
				if (ShowVerticalScrollbar())
				{
					hScroll.Width -= vScroll.Width;
				}
				hScroll.Location = new Point(0, Height - hScroll.Height);
				if (menuButtons.Count > 0)
				{
					hScroll.Location = new Point(0, Height - hScroll.Height - BOTTOM_MENU_OFFSET);
				}
				hScroll.Maximum = CalculateHorizontalMax();
				hScroll.Minimum = 0;
				hScroll.LargeChange = 1;
				hScroll.Visible = true;
				hScroll.Enabled = true;
			}
			else
			{
				hScroll.Visible = false;
				hScroll.Enabled = false;
			}
		}

		private void UpdateVerticalScrollBar()
		{
			int top = 0;
			if (headerVisible)
			{
				// Top offset used when the header is shown.
				top = 25;
			}
			if (ShowVerticalScrollbar())
			{
				vScroll.Width = 17;
				vScroll.Height = Height - top;
				if (menuButtons.Count > 0)
				{
					vScroll.Height = Height - top - BOTTOM_MENU_OFFSET;
				}
				if (ShowHorizontalScrollbar())
				{
					vScroll.Height -= hScroll.Height;
				}
				vScroll.Location = new Point(Width - vScroll.Width, top);
				// Maximum is the item count minus the visible rows, so the last item ends at the
				// bottom; with LargeChange 1, Value can reach Maximum, e.g. 30 items with 10 rows
				// gives 20.
				vScroll.Maximum = itemList.Count - GetVisibleItemCount();
				vScroll.Minimum = 0;
				vScroll.LargeChange = 1;
				vScroll.Visible = true;
				vScroll.Enabled = true;
			}
			else
			{
				vScroll.Visible = false;
				vScroll.Enabled = false;
				// Resetting Value when hidden makes drawing start from item 0 again.
				vScroll.Value = 0;
			}
		}

		/// <summary>
		/// Subtracts the border pixel, header, footer and horizontal bar from the height, then
		/// divides by ITEM_HEIGHT, e.g. Height 300 with none of them gives 299 / 28 = 10 rows.
		/// </summary>
		private int GetVisibleItemCount()
		{
			int itemHeight = ITEM_HEIGHT;
			int itemAreaHeight = Height;

			itemAreaHeight = itemAreaHeight - 1;
			if (headerVisible)
			{
				itemAreaHeight = itemAreaHeight - headerRectangle.Height;
			}
			if (menuButtons.Count > 0)
			{
				itemAreaHeight = itemAreaHeight - BOTTOM_MENU_OFFSET;
			}
			if (ShowHorizontalScrollbar())
			{
				itemAreaHeight = itemAreaHeight - hScroll.Height;
			}
			return itemAreaHeight / itemHeight;
		}


		#endregion

		#region Overload Events
		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
			if (headerVisible)
			{
				headerRectangle = new Rectangle(30, 0, Width, 35);
			}
			else
			{
				headerRectangle = new Rectangle(30, 0, Width, 0);
			}
		}

		/// <summary>
		/// Every invalidation re-lays out the scrollbars, so item changes followed by Invalidate
		/// keep them current.
		/// </summary>
		protected override void NotifyInvalidate(Rectangle invalidatedArea)
		{
			base.NotifyInvalidate(invalidatedArea);
			UpdateScrollBar();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

			// Items are drawn last so that selection fills and text sit above the border, header
			// and footer.
			DrawBorder(e.Graphics);
			DrawHeader(e.Graphics);
			DrawFooter(e.Graphics);
			DrawItems(e.Graphics);
			base.OnPaint(e);
		}
		#endregion

		#region Drawing Members
		/// <summary>
		/// Text starts 18 pixels in, or 38 when a checkbox or icon occupies the left margin.
		/// </summary>
		private int GetLeftOffset()
		{
			int leftOffset = 15;
			if (CheckboxEnabled || DefaultItemIcon!= null) // has icon / checkbox
			{
				leftOffset = 35;
			}

			return leftOffset + 3;
		}

		private void DrawItems(Graphics g)
		{
			Rectangle itemRect = headerRectangle;
			// Rows start directly below the header, whose height is 0 when it is hidden.
			itemRect.Y += itemRect.Height;
			int visibleItemCount = GetVisibleItemCount();
			int itemCount = 0;
			itemRectangles.Clear();
			for (int i = vScroll.Value; i < itemList.Count; i++)
			{
				if (itemCount >= visibleItemCount)
				{
					break;
				}
				itemRect.Height = ITEM_HEIGHT;
				// Row content shifts left by the horizontal scroll, while the hit rectangle below
				// always spans the full width from x 0.
				itemRect.X = -(hScroll.Value*HSCROLL_STEP);
				var itemHitRect = new Rectangle(0, itemRect.Y, Width, ITEM_HEIGHT);
				itemRectangles.Add(i, itemHitRect);
				if (i == _selectedIndex)
				{
					g.FillRectangle(itemSelectBrush, itemHitRect);
				}

				Rectangle textRect = itemRect;
				textRect.X += GetLeftOffset();
				textRect.Width -= GetLeftOffset();

				textRect.Width += 1024; // jsut add additional big length to fit hscoll bar changing easily

				textRect.Y = textRect.Y + 1;
				using (StringFormat format = GetStringFormat())
				{
					g.DrawString(itemList[i], ItemFont, Brushes.Black, textRect, format);
				}
				// An icon takes the place of the checkbox, so checkboxes are only painted when no
				// default icon is set.
				if (DefaultItemIcon != null)
				{
					DrawItemIcon(g, itemRect);
				}
				else
				{
					PaintCheckbox(g, i, itemRect);
				}
				itemRect.Y = itemRect.Y + ITEM_HEIGHT;
				itemCount++;
			}            
		}

		/// <param name="width">Text rectange without icon / checkbox's width</param>
		private int TextTooLong(string text, int width)
		{
			// Returns how many pixels the text exceeds the given width, or 0 when it fits;
			// prefixes are measured from longest down, so the first measurement is the whole text.
			int p = 0;
			if (text == null || text.Length <= 0)
			{
				return p;
			}
			if (Width <= 0 || Height <= 0)
			{
				return p;
			}
		
			// A temporary bitmap the size of the control supplies a Graphics for measuring, which
			// is why a zero-sized control returns 0.
			Image bitmap = new Bitmap(Width, Height);
			Graphics g = Graphics.FromImage(bitmap);
			for (var i = text.Length; i > 0; i--)
			{
				var str = text.Substring(0, i);
				SizeF strSize = g.MeasureString(str, ItemFont);
				if (strSize.Width >= width)
				{
					p = (int)(strSize.Width - width);
					break;
				}
			}
			g.Dispose();
			bitmap.Dispose();
			return p;
		}

		private string TruncateText(Graphics graphics, string text, Rectangle textRectangle)
		{
			// Returns the shortest prefix plus ellipsis whose measured width reaches the rectangle
			// width minus its X, or the whole text when none does.
			if (text == null || text.Length <= 0)
			{
				return text;
			}
			for (int i = 0; i < text.Length; i++)
			{
				var s = text.Substring(0, i) + "...";
				if (graphics.MeasureString(s, ItemFont).Width >= textRectangle.Width - textRectangle.X)
				{
					return s;
				}
			}
			return text;      
		}

		private void DrawItemIcon(Graphics graphics, Rectangle itemRect)
		{
			// The icon is drawn at its own size, 10 pixels in and 3 down from the row's top-left
			// corner.
			graphics.DrawImage(DefaultItemIcon, itemRect.X + 10, itemRect.Y + 3);
		}

		private void DrawBorder(Graphics graphics)
		{
			graphics.DrawRectangle(foreColorPen, 0, 0,
			Width - 1, Height - 1);
		}

		private void DrawFooter(Graphics graphics)
		{
			// The footer strip is only filled when menu buttons exist, inside the 1-pixel border.
			if (menuButtons.Count <= 0) return;
			graphics.FillRectangle(controlBrush, 1,
			Height - BOTTOM_MENU_OFFSET - 1, Width - 2,
			BOTTOM_MENU_OFFSET);
		}

		private void DrawHeader(Graphics graphics)
		{
			if (headerVisible)
			{
				using (StringFormat format = GetStringFormat())
				{
					graphics.DrawString(headerName, HeaderFont, Brushes.Black, headerRectangle, format);
				}
			}
		}

		private void PaintCheckbox(Graphics g, int index, Rectangle itemRect)
		{
			// With checkboxes disabled nothing is drawn, even though check states can still be
			// changed by clicks.
			if (!CheckboxEnabled)
			{
				return;
			}
			if (IsItemChecked(index))
			{
				PaintCheckboxChecked(g, itemRect);
			}
			else
			{
				PaintCheckboxUnChecked(g, itemRect);
			}
		}

		private bool IsItemChecked(int index)
		{
			return itemCheckDict.ContainsKey(index) && itemCheckDict[index];
		}

		private void PaintCheckboxUnChecked(Graphics g, Rectangle itemRect)
		{
			Brush brush = new SolidBrush(GetCheckBoxColor());
			using (var p = new Pen(brush, 2))
			{
				// Draws a square 18 pixels on each side (row height 28 minus 10), 8 pixels in and
				// 5 down from the row's top-left corner.
				g.DrawRectangle(p, itemRect.X + 8, 5 + itemRect.Y,
					itemRect.Height - 10, itemRect.Height - 10);
			}
			brush.Dispose();
		}

		private void PaintCheckboxChecked(Graphics g, Rectangle itemRect)
		{
			// The checked image is scaled into the same square as the unchecked outline.
			g.DrawImage(GetCheckedImage(), itemRect.X + 8, 5 + itemRect.Y,
				itemRect.Height - 10, itemRect.Height - 10);
		}

		private Color GetCheckBoxColor()
		{
			// Black at alpha 204, so the outline is slightly translucent.
			return Color.FromArgb(204, 0, 0, 0);
		}

		private Image GetCheckedImage()
		{
			return TWUIResources.CheckBoxChecked;
		}
		#endregion
	}
}
