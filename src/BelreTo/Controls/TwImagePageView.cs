/*
 * Shows image thumbnails in a scrolling grid, loads them from plain image, TIFF and PDF files, and
 * lets the user select, rotate, mirror and delete them or pass them on. AddFiles sorts file names
 * by extension. Each page or image first gets a placeholder PictureBox named "imageID_<n>", and
 * itemImage maps that control name to a storage key. The real thumbnail is filled in later: on the
 * calling thread for TIFF pages, on worker threads for PDF pages and plain images. The full image
 * bytes go into DocumentManager under the same storage key. Selection is held as control names in
 * selectedViews, UpdateImageOrder lays out the grid, and OnAddSelected and OnImageCountChanged
 * report to listeners. itemImage is locked wherever the worker threads touch it.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using BelreTo.Data;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using BelreTo.Forms;
using BelreTo.Interface;
using BelreTo.Properties;
using BelreTo.Utils;
	
namespace BelreTo.Controls
{
	[Designer(typeof(ParentControlDesigner))]
	public class TwImagePageView : TwPageView
	{
		/// <summary>
		/// Placeholder thumbnail, built once and shared by every tile still waiting for content.
		/// ControlHasImage compares against this exact instance by reference.
		/// </summary>
		private readonly Image MissingImage;
		public IDocumentManager DocumentManager;

		private Font AddButtonFont;
		/// <summary>
		/// Tile that opens the file dialog and sits in the grid cell after the last thumbnail. It
		/// becomes null once hidden, so every use checks for null first.
		/// </summary>
		private PictureBox addImageButton = null;
		/// <summary>
		/// Numeric suffix for the next tile name; OrderKeys parses it back so selection order
		/// follows creation order. It resets to 0 only when every item has been deleted.
		/// </summary>
		private long imageOrderId = 0;
		/// <summary>
		/// AddPDFImage reads this before each page, and CancelLoad is the only code here that
		/// changes it.
		/// </summary>
		private bool CancelLoadThread = false;
		/// <summary>
		/// Must be set before the handle is created, because InitializeImageTransformMenu runs from
		/// OnHandleCreated and each tile takes the menu when it is made.
		/// </summary>
		public bool EnableImageTransformMenu = false;
		protected ContextMenu TransformImageContextMenu;

        /// <summary>
        /// Passed to DocumentManager.ExtractPage and copied into every PdfImageInfo. The
        /// constructor sets it to 72.
        /// </summary>
        public int PDFResolution{ get;set;}

		private readonly Point ButtonOffset = new Point(TwUtil.GetDPIScaledValue(12), TwUtil.GetDPIScaledValue(12));
		/// <summary>
		/// Unlike the other sizes here it is not passed through GetDPIScaledValue;
		/// UpdateFooterButtonsSizeLoc spaces the footer buttons by their width.
		/// </summary>
		private readonly Size BottomButtonSize = new Size(160, 32);
		/// <summary>
		/// Size of every tile and the target size of every thumbnail. GetImagePerRow and the grid
		/// formulas build on it.
		/// </summary>
		readonly Size ButtonSize = new Size(TwUtil.GetDPIScaledValue(150), TwUtil.GetDPIScaledValue(120));
		private readonly int TopMargin = TwUtil.GetDPIScaledValue(10);
		private string AddButtonText = "Load image files";
		/// <summary>
		/// Three dialog entries: all supported files, PDF only, and images only. AddFiles routes
		/// the chosen files by extension whichever entry was used.
		/// </summary>
		private readonly string OpenFileFilter = "All supported files | *.bmp; *.gif; *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.tiff; *.pdf; *.tif|Document files (*.pdf) | *.pdf|Image files (*.bmp, *.gif, *.jpg, *.jpeg, *.jpe, *.jfif, *.png, *.tiff, *.tif) | *.bmp; *.gif; *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.tiff; *.tif";
		TwButton selectAllButton = new TwButton();
		TwButton deselectAllButton = new TwButton();
		TwButton deleteSelectedButton = new TwButton();
		TwButton deleteAllButton = new TwButton();
		TwDevider deviderFirst = new TwDevider();
		TwDevider deviderSecond = new TwDevider();
		/// <summary>
		/// Index order matters: UpdateFooterButtonsSizeLoc treats indexes 2 and 3 specially to
		/// place the two dividers.
		/// </summary>
		List<TwButton> menuButtons = new List<TwButton>();
		
		/// <summary>
		/// Holds the add button and all tiles. The order of its Controls collection is both the
		/// layout order and the order a shift-click range walks.
		/// </summary>
		TwPanel imagesPanel = new TwPanel();
		
		/// <summary>
		/// The add button draws its own text from Control.Text in AddButtonBox_Paint, so setting
		/// this also updates a button that already exists.
		/// </summary>
		public string AddDocumentButtonText
		{
			get
			{
				return AddButtonText;
			}

			set
			{
				AddButtonText = value;
				if (addImageButton != null)
				{
					addImageButton.Text = AddButtonText;
				}
			}
		}

		private bool imageButtonVisible = true;

				
		/// <summary>
		/// Raised with a null sender and an ImagesEventArgs holding one IImageInfo per selected
		/// tile, in creation order.
		/// </summary>
		public event EventHandler<ImagesEventArgs> OnAddSelected
	    {
	        add { this.addSelectedDelegates.AddHandler(addSelectedKey, value); }
	        remove { this.addSelectedDelegates.RemoveHandler(addSelectedKey, value); }
	    }
		/// <summary>
		/// Raised with the current itemImage count whenever tiles are added or removed.
		/// </summary>
		public event EventHandler<ImageCountEventArgs> OnImageCountChanged
	    {
	        add { this.imageCountDelegates.AddHandler(imageCountKey, value); }
	        remove { this.imageCountDelegates.RemoveHandler(imageCountKey, value); }
	    }

		/// <summary>
		/// The button is disposed, not hidden. CreateAddImageButton runs only from OnHandleCreated,
		/// so setting ImageButtonVisible back to true does not bring it back.
		/// </summary>
		public void HideAddImageButton()
		{
			if(addImageButton != null)
			{
				addImageButton.Dispose();
				addImageButton = null;
			}
		}

		[Category("Style")]
        [Browsable(true)]
        [Description("")]
        public bool ImageButtonVisible
        {
            get { return imageButtonVisible; }
            set { imageButtonVisible = value;                        
					if(!imageButtonVisible)
					{
						HideAddImageButton();
					}
				} 
        }

		/// <summary>
		/// Control names of the selected tiles. It drives the border drawn in ImageBox_Paint, the
		/// status text, and whether the custom footer button is enabled.
		/// </summary>
		List<string> selectedViews = new List<string>();
		
		//Stores the the key to infor to associate with a particular image displayed.
		protected Dictionary<string, string> itemImage = new Dictionary<string, string>();

		/// <summary>
		/// Makes the read-and-increment of a PDF page counter one step. Being static, the lock is
		/// shared by every instance of this view.
		/// </summary>
		private static object counterLock = new object();
		/// <summary>
		/// Maps the Guid of each running PDF load to the next page number to extract. The worker
		/// removes its entry when it runs out of pages. DeleteAll clears the table, which ends
		/// running loops at their next check.
		/// </summary>
		private Hashtable pdfExtractorCounterSync = Hashtable.Synchronized(new Hashtable());
		
		/// <summary>
		/// Counts placeholder tiles too, not just tiles whose image has finished loading.
		/// </summary>
		public int ImageCount 
		{
			get { return itemImage.Count; }
		}

		protected override void OnLocationChanged(EventArgs e)
		{
			base.OnLocationChanged(e);
			// When filling its parent, the control is pinned to the origin even if something moves
			// it.
			if (this.Dock == DockStyle.Fill)
			{
				this.Location = new Point(0, 0);
			}
		}

		protected override void OnDockChanged(EventArgs e)
		{
			base.OnDockChanged(e);
			if (this.Dock == DockStyle.Fill)
			{
				this.Location = new Point(0, 0);
			}
		}

		protected override bool CustomButtonDefaultEnabled
		{
			// Keeps the "Add selected" button disabled until EnableDisableCustomButton sees a
			// selection.
			get { return false; }
		}

		/// <summary>
		/// Prefix of the status line, giving for example "Selected 2/5" with 2 of 5 items selected.
		/// </summary>
		public string SelectedTextKeyword = "Selected";
		/// <summary>
		/// Anchor of a shift-click range, set by a plain click or a Ctrl-click. shiftSelectedSecond
		/// is the other end.
		/// </summary>
		private string shiftSelectedFirst = "";
		private string shiftSelectedSecond = "";

		private static readonly object addSelectedKey = new object();
		/// <summary>
		/// Handlers are kept in an EventHandlerList under a static key object instead of a plain
		/// delegate field.
		/// </summary>
		protected EventHandlerList addSelectedDelegates = new EventHandlerList();

		private static readonly object imageCountKey = new object();
		protected EventHandlerList imageCountDelegates = new EventHandlerList();

		public TwImagePageView()
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.DoubleBuffered = true;
			
			// Scaled once to ButtonSize with a 32 bpp format, so every placeholder shares this one
			// bitmap.
			MissingImage = TwUtil.ResizeBitmap(TWUIResources.NoImage, ButtonSize.Width, ButtonSize.Height ,true, PixelFormat.Format32bppArgb);
			AddButtonFont = new Font(TwStyle.GetFontFamily(), 7.0f);
            PDFResolution = 72;

			CreateImagesPanel();
			CreateFooterButtons();
		}

		/// <summary>
		/// The null check builds the menu only once, even if the handle is created again. All tiles
		/// share this one menu instance.
		/// </summary>
		protected virtual void InitializeImageTransformMenu()
		{
			if(EnableImageTransformMenu && TransformImageContextMenu == null)
			{
				TransformImageContextMenu = new ContextMenu();
				MenuItem rotateLeftItem = TransformImageContextMenu.MenuItems.Add("Rotate Left");
				MenuItem rotateRightItem = TransformImageContextMenu.MenuItems.Add("Rotate Right");
                MenuItem mirrorHorizontalItem = TransformImageContextMenu.MenuItems.Add("Mirror Horizontal");
                MenuItem mirrorVerticalItem = TransformImageContextMenu.MenuItems.Add("Mirror Vertical");
				MenuItem deleteItem = TransformImageContextMenu.MenuItems.Add("Delete");
				rotateLeftItem.Click += RotateLeftItem_Click;
				rotateRightItem.Click += RotateRightItem_Click;
                mirrorHorizontalItem.Click += MirrorHorizontalItem_Click;
                mirrorVerticalItem.Click += MirrorVerticalItem_Click;
				deleteItem.Click += DeleteItem_Click;
			}
		}

		/// <summary>
		/// Removes the right-clicked tile and its itemImage entry. Unlike DeleteSelected, it leaves
		/// the stored image in DocumentManager and does not reset imageOrderId.
		/// </summary>
		private void DeleteItem_Click(object sender, EventArgs e)
		{
			PictureBox itemToDelete = ((MenuItem)sender).GetContextMenu().SourceControl as PictureBox;
			int originalCount = imagesPanel.Controls.Count;
			// Walks backwards so that RemoveAt does not shift the indexes still to be visited.
			for (int n = imagesPanel.Controls.Count - 1; n >= 0; n--)
			{
				if (imagesPanel.Controls[n].Name.Equals(itemToDelete.Name))
				{
					lock (itemImage)
					{
						if (itemImage.ContainsKey(imagesPanel.Controls[n].Name))
						{
							itemImage.Remove(imagesPanel.Controls[n].Name);
						}
					}
					if(selectedViews.Contains(imagesPanel.Controls[n].Name))
					{
						selectedViews.Remove(imagesPanel.Controls[n].Name);
					}
					imagesPanel.Controls.RemoveAt(n);
				}
			}
			UpdateImageOrder();
			SetSelectedStatusText();
			MarkSelectedImages();
			this.Invalidate(false);
			
			// Raises the count event only when a tile was actually removed.
			if (originalCount != imagesPanel.Controls.Count)
			{
				RaiseItemCountChanged();
			}
		}

        /// <summary>
        /// Loads the full image from DocumentManager, flips it, stores it back under the same key,
        /// and rebuilds the tile thumbnail from it. Rotate180FlipX has the same effect as
        /// RotateNoneFlipY, a top-to-bottom mirror.
        /// </summary>
        void MirrorImage(PictureBox sourceControl, RotateFlipType rotateFlipType)
		{
			//rotate existing control background image
			string imageID = itemImage[sourceControl.Name];
			Bitmap image = (Bitmap)Image.FromStream(new MemoryStream(DocumentManager.GetObject(imageID)));
            image.RotateFlip(rotateFlipType);
			
			//rotate image stored in stream
			DocumentManager.DeleteObject(imageID);
			// The key stays the same, so the itemImage mapping from the tile to the stored image
			// still holds.
			DocumentManager.SetObject(imageID, TwUtil.ImageToByte(image));
			
			//rotate the thumbnail (32 bpp: libgdiplus, under Mono, cannot draw on 16 bpp bitmaps)
			Image resizedThumbnail = TwUtil.ResizeImageWithAspect(image, ButtonSize.Width, ButtonSize.Height, PixelFormat.Format32bppArgb);
			// This thumbnail is set directly, without the gray frame that UpdateControlImage adds
			// through DrawBorder.
			sourceControl.BackgroundImage = resizedThumbnail;
			// The full bitmap is no longer needed once its bytes and the thumbnail have been made.
			image.Dispose();
		}
		
		/// <summary>
		/// Same flow as MirrorImage; the click handlers pass 90 for right and -90 for left. The
		/// bitmap passed to TwUtil.RotateBitmap is the one that is stored and thumbnailed
		/// afterwards.
		/// </summary>
		void RotateImage(PictureBox sourceControl, int angle)
		{
			//rotate existing control background image
			string imageID = itemImage[sourceControl.Name];
			Bitmap image = (Bitmap)Image.FromStream(new MemoryStream(DocumentManager.GetObject(imageID)));
			TwUtil.RotateBitmap(image, angle);
			
			//rotate image stored in stream
			DocumentManager.DeleteObject(imageID);
			DocumentManager.SetObject(imageID, TwUtil.ImageToByte(image));
			
			//rotate the thumbnail (32 bpp: libgdiplus, under Mono, cannot draw on 16 bpp bitmaps)
			Image resizedThumbnail = TwUtil.ResizeImageWithAspect(image, ButtonSize.Width, ButtonSize.Height, PixelFormat.Format32bppArgb);
			sourceControl.BackgroundImage = resizedThumbnail;
			image.Dispose();
		}

        void MirrorVerticalItem_Click(object sender, EventArgs e)
        {
            // SourceControl is the tile that was right-clicked, since every tile shares the same
            // context menu.
            PictureBox itemToRotate = ((MenuItem)sender).GetContextMenu().SourceControl as PictureBox;
            MirrorImage(itemToRotate, RotateFlipType.Rotate180FlipX);
        }

        void MirrorHorizontalItem_Click(object sender, EventArgs e)
        {
            PictureBox itemToRotate = ((MenuItem)sender).GetContextMenu().SourceControl as PictureBox;
            MirrorImage(itemToRotate, RotateFlipType.RotateNoneFlipX);
        }
		
		void RotateRightItem_Click(object sender, EventArgs e)
		{
			PictureBox itemToRotate = ((MenuItem)sender).GetContextMenu().SourceControl as PictureBox;
			RotateImage(itemToRotate, 90);
		}

		void RotateLeftItem_Click(object sender, EventArgs e)
		{
			PictureBox itemToRotate = ((MenuItem)sender).GetContextMenu().SourceControl as PictureBox;
			RotateImage(itemToRotate, -90);
		}
		
		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			
			// Both steps read settings made before the handle existed: imageButtonVisible and
			// EnableImageTransformMenu.
			CreateAddImageButton();
			InitializeImageTransformMenu();
			
		}

		/// <summary>
		/// Yields one StorageItem per itemImage entry, in dictionary order rather than OrderKeys
		/// order, and includes placeholders whose bytes are not stored yet.
		/// </summary>
		public List<StorageItem> GetAllImages()
		{
			List<StorageItem> itemList = new List<StorageItem>();
			foreach (String key in itemImage.Keys)
			{
				itemList.Add(new StorageItem(DocumentManager, itemImage[key], null));
			}
			return itemList;
		}
		
		/// <summary>
		/// Button positions are not set here; OnResize sets them through
		/// UpdateFooterButtonsSizeLoc.
		/// </summary>
		private void CreateFooterButtons()
		{
			// custom footer button
			customFooterButton.Text = "Add selected";
			customFooterButton.Click += AddSelectedButton_Click;

            // select all button
            selectAllButton.Name = "selectAllButton";
            selectAllButton.Size = BottomButtonSize;
			selectAllButton.Text = "Select all";
			selectAllButton.ConfirmButtonStyle = false;
			selectAllButton.Click += SelectAllButton_Click;
			
			// deselect all button
			deselectAllButton.Name = "deselectAllButton";
			deselectAllButton.Size = BottomButtonSize;
			deselectAllButton.Text = "Deselect all";
			deselectAllButton.ConfirmButtonStyle = false;
			deselectAllButton.Click += DeselectAllButton_Click;
			
			// first divider
			deviderFirst.Orientation = TWUIOrientation.Vertical;
			deviderFirst.BackColor = Color.Silver;
			deviderFirst.Thickness = 1;
			deviderFirst.Length = 32;
			
			// delete selected button
			deleteSelectedButton.Name = "deleteSelectedButton";
			deleteSelectedButton.Size = BottomButtonSize;
			deleteSelectedButton.Text = "Delete selected";
			deleteSelectedButton.TextAlign = ContentAlignment.MiddleCenter;
			deleteSelectedButton.ConfirmButtonStyle = false;
			deleteSelectedButton.Click += DeleteSelectedButton_Click;
			
			// delete all button
			deleteAllButton.Name = "deleteAllButton";
			deleteAllButton.Size = BottomButtonSize;
			deleteAllButton.Text = "Delete all";
			deleteAllButton.ConfirmButtonStyle = false;
			deleteAllButton.Click += DeleteAllButton_Click;
			
			// second divider
			deviderSecond.Orientation = TWUIOrientation.Vertical;
			deviderSecond.BackColor = Color.Silver;
			deviderSecond.Thickness = 1;
			deviderSecond.Length = 32;
			
			// add buttons to footer
			GetFooterPanel().Controls.Add(selectAllButton);
			GetFooterPanel().Controls.Add(deselectAllButton);
			GetFooterPanel().Controls.Add(deleteSelectedButton);
			GetFooterPanel().Controls.Add(deleteAllButton);
			GetFooterPanel().Controls.Add(deviderFirst);
			GetFooterPanel().Controls.Add(deviderSecond);
			
			// add button instances to a list
			menuButtons.Add(selectAllButton);
			menuButtons.Add(deselectAllButton);
			menuButtons.Add(deleteSelectedButton);
			menuButtons.Add(deleteAllButton);
		}

		/// <summary>
		/// Keys are sorted numerically so the listener gets the selected items in the order their
		/// tiles were created.
		/// </summary>
		private void AddSelectedItem()
		{
			List<IImageInfo> list = new List<IImageInfo>();
			List<string> orderedKeys = OrderKeys(new List<string>(itemImage.Keys));
			foreach (string imageControlId in orderedKeys)
			{
				if (selectedViews.Contains(imageControlId))
				{
					AddSelectedImageToList(list, itemImage[imageControlId], imageControlId);
				}
			}
			RaiseAddSelectedEvent(list);
		}

		/// <summary>
		/// Sorts the list in place by the number after "imageID_" and returns the same list. For
		/// example, "imageID_10" and "imageID_2" compare as 10 and 2, so imageID_2 comes first,
		/// where a string sort would put it second. A key that is not "imageID_" plus digits makes
		/// long.Parse throw.
		/// </summary>
		private List<string> OrderKeys(List<string> keyList)
		{
			keyList.Sort(delegate(String key1, String key2)
				{
					key1 = key1.Replace("imageID_", "");
					long order1 = long.Parse(key1);
					
					key2 = key2.Replace("imageID_", "");
					long order2 = long.Parse(key2);
					
					if(order1 > order2)
					{
						return 1;
					}
					else if(order1 < order2)
					{
						return -1;
					}
					
					return 0;
				}
			);
			return keyList;
		}
		
		private void AddSelectedButton_Click(object sender, EventArgs e)
		{
			AddSelectedItem();
		}
		
		private void RaiseAddSelectedEvent(List<IImageInfo> list)
		{
			ImagesEventArgs args = new ImagesEventArgs(list);
			var handler = addSelectedDelegates[addSelectedKey] as EventHandler<ImagesEventArgs>;
			if (handler != null)
			{
				// Listeners receive a null sender.
				handler(null, args);
			} 
		}
		
		private void DeleteAllButton_Click(object sender, EventArgs e)
		{
			DeleteAll();
		}
		
		private void DeleteSelectedButton_Click(object sender, EventArgs e)
		{
			DeleteSelected();
		}
		
		private void DeselectAllButton_Click(object sender, EventArgs e)
		{
			DeselectAll();
		}
		
		private void SelectAllButton_Click(object sender, EventArgs e)
		{
			SelectAll();
		}

		protected override void OnResize(EventArgs e)
		{
			// Footer and panel are sized before the base handler, and the tiles are laid out after
			// it against the new Width.
			UpdateFooterButtonsSizeLoc();
			UpdateImagePanelSizeLoc();
			base.OnResize(e);
			UpdateImageOrder();
		}

		/// <summary>
		/// Only tiles named "imageID_" are touched, so the add button is never removed. Unlike the
		/// context-menu delete, this also removes the stored bytes from DocumentManager.
		/// </summary>
		private void DeleteSelected()
		{
			int originalCount = imagesPanel.Controls.Count;
			for (int n = imagesPanel.Controls.Count - 1; n >= 0; n--)
			{
				if (imagesPanel.Controls[n].Name.StartsWith("imageID_") && selectedViews.Contains(imagesPanel.Controls[n].Name))
				{
					// The storage key is read before the tile and its mapping are removed, so it
					// can still be passed to DeleteObject afterwards.
					string imageId = itemImage[imagesPanel.Controls[n].Name];
					lock (itemImage)
					{
						if (itemImage.ContainsKey(imagesPanel.Controls[n].Name))
						{
							itemImage.Remove(imagesPanel.Controls[n].Name);
						}
					}
					selectedViews.Remove(imagesPanel.Controls[n].Name);
					imagesPanel.Controls.RemoveAt(n);
					DocumentManager.DeleteObject(imageId);
				}
			}
			UpdateImageOrder();
			SetSelectedStatusText();
			MarkSelectedImages();
			this.Invalidate(false);
			
			if (itemImage.Count == 0)
			{
				// With nothing left, tile numbering restarts at imageID_0.
				imageOrderId = 0;
			}
			
			if (originalCount != imagesPanel.Controls.Count)
			{
				RaiseItemCountChanged();
			}
		}
		
		/// <summary>
		/// Removes every tile and its stored bytes, then clears the mappings. Clearing
		/// pdfExtractorCounterSync makes each running PDF worker leave its loop at the next
		/// ContainsKey check.
		/// </summary>
		public void DeleteAll()
		{
			bool deleted = false;
			for (int n = imagesPanel.Controls.Count - 1; n >= 0; n--)
			{
				if (imagesPanel.Controls[n].Name.StartsWith("imageID_"))
				{
					string imageId = itemImage[imagesPanel.Controls[n].Name];
					DocumentManager.DeleteObject(imageId);
					imagesPanel.Controls.RemoveAt(n);
					deleted = true;
				}
			}
			lock (itemImage)
			{
				itemImage.Clear();
			}
			pdfExtractorCounterSync.Clear();
			imageOrderId = 0;
			MarkSelectedImages();
			DeselectAll();
			UpdateImageOrder();
			
			// The count event fires only if at least one tile was removed.
			if (deleted)
			{
				RaiseItemCountChanged();
			}
		}
		
		private void DeselectAll()
		{
			selectedViews.Clear();
			MarkSelectedImages();
			SetSelectedStatusText();
			this.Invalidate(false);
		}
		
		/// <summary>
		/// Rebuilds the selection from the panel, so it follows panel order and skips the add
		/// button.
		/// </summary>
		private void SelectAll()
		{
			selectedViews.Clear();
			foreach (Control childControl in imagesPanel.Controls)
			{
				if (childControl.Name.StartsWith("imageID_"))
				{
					selectedViews.Add(childControl.Name);
				}
			}
			MarkSelectedImages();
			SetSelectedStatusText();
			this.Invalidate(false);
		}

		protected override int GetFooterMinimumVisibleWidth()
		{
			// Fixed minimum width the base class uses for the footer.
			return 750;
		}
		
		/// <summary>
		/// Positions the four footer buttons with growing gaps and places a divider in the wider
		/// gap and after the last button. x = width * n + offsetX. With a scale that leaves values
		/// unchanged and 160-wide buttons, the buttons sit at 10, 180, 360 and 530, and the
		/// dividers at 350 and 700.
		/// </summary>
		private void UpdateFooterButtonsSizeLoc()
		{
			int offsetX = 0;
			for (int n = 0; n < menuButtons.Count; n++)
			{
				if (n == 2)
				{
					offsetX += TwUtil.GetDPIScaledValue(20);
					menuButtons[n].Location = new Point((menuButtons[n].Width * n) + offsetX, TwUtil.GetDPIScaledValue(15));
					deviderFirst.Location = new Point(menuButtons[n - 1].Location.X + menuButtons[n-1].Width + TwUtil.GetDPIScaledValue(10), TwUtil.GetDPIScaledValue(15));
				}
				else if (n == 3)
				{
					offsetX += TwUtil.GetDPIScaledValue(10);
					menuButtons[n].Location = new Point((menuButtons[n].Width * n) + offsetX, TwUtil.GetDPIScaledValue(15));
					deviderSecond.Location = new Point(menuButtons[n].Location.X + menuButtons[n].Width + TwUtil.GetDPIScaledValue(10), TwUtil.GetDPIScaledValue(15));
				}
				else
				{
					offsetX += TwUtil.GetDPIScaledValue(10);
					menuButtons[n].Location = new Point((menuButtons[n].Width * n) + offsetX, TwUtil.GetDPIScaledValue(15));
				}
			}
		}

		/// <summary>
		/// The panel fills the space under the header. When the footer is visible, a band of scaled
		/// 70 plus TopMargin is kept free at the bottom.
		/// </summary>
		private void UpdateImagePanelSizeLoc()
		{
			int offset = 0;
			if(GetFooterPanel().Visible)
			{
				offset = TwUtil.GetDPIScaledValue(70) + TopMargin;

			}
			
			imagesPanel.Size = new Size(this.Width, this.Height - GetHeaderHeight() - offset);
			imagesPanel.Location = new Point(0, GetHeaderHeight());
		}
		
		private void CreateImagesPanel()
		{
			imagesPanel.AutoScroll = true;
			// Clicking empty panel space clears the selection.
			imagesPanel.Click += ImagesPanel_Click;
			this.Controls.Add(imagesPanel);
		}
		
		private void ImagesPanel_Click(object sender, EventArgs e)
		{
			DeselectAll();
		}
		
		/// <summary>
		/// Only the selection count matters; the button state does not depend on which tiles are
		/// selected.
		/// </summary>
		private void EnableDisableCustomButton()
		{
			if (selectedViews.Count == 0)
			{
				customFooterButton.Enabled = false;
			}
			else
			{
				customFooterButton.Enabled = true;
			}
		}

		/// <summary>
		/// A PictureBox used as a button; its caption and frame are drawn in AddButtonBox_Paint.
		/// When the button should be hidden, it is created and then disposed at once.
		/// </summary>
		private void CreateAddImageButton()
		{
			addImageButton = new PictureBox();
			
			addImageButton.Name = "addImageButton";
			addImageButton.Text = AddButtonText;
			addImageButton.Size = ButtonSize;
			addImageButton.Location = ButtonOffset;
			addImageButton.BorderStyle = BorderStyle.None;

			addImageButton.BackColor = Color.White;
			addImageButton.BackgroundImage = TWUIResources.ImageZoomIn;
			addImageButton.BackgroundImageLayout = ImageLayout.Center;

			addImageButton.Paint += AddButtonBox_Paint;
			addImageButton.MouseEnter += AddButtonBox_MouseEnter;
			addImageButton.MouseLeave += AddButtonBox_MouseLeave;
			addImageButton.Click += AddButtonBox_Click;
			imagesPanel.Controls.Add(addImageButton);
			if(!imageButtonVisible)
			{
				HideAddImageButton();
			}
		}

		private void AddButtonBox_Click(object sender, EventArgs e)
		{
			using (OpenFileDialog fileDialog = new OpenFileDialog())
			{
				fileDialog.Multiselect = true;
				fileDialog.Filter = OpenFileFilter;
				if (fileDialog.ShowDialog() == DialogResult.OK)
				{
					AddFiles(fileDialog.FileNames);
				}
			}
		}

		/// <summary>
		/// PDFs are added first, then TIFFs, then other images, and each group appends its
		/// placeholders, so tile order follows this grouping and not the order of fileNames.
		/// AddImageDocuments runs even with no plain images, and its UpdateImageOrder call lays out
		/// the PDF and TIFF tiles too.
		/// </summary>
		public void AddFiles(string[] fileNames)
		{
			UpdateImagePanelSizeLoc();
			AddPDFs(GetPDFFiles(fileNames));
			AddTIFFs(GetTiffFiles(fileNames));
			AddImageDocuments(GetImageFiles(fileNames));
		}

		/// <summary>
		/// An exception stops the remaining TIFFs. The message is shown through Invoke, which needs
		/// the control handle.
		/// </summary>
		private void AddTIFFs(string[] files)
		{
			try
			{
				foreach (string file in files)
				{
					AddTIFF(file);
				}
			}
			catch (Exception ex)
			{
				this.Invoke((MethodInvoker) delegate {
						TwMessageBox.Show("AddTIFFs: " + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				);
			}
		}

		private void AddTIFF(string filePath)
		{
			// Placeholders for every page come first; the page images then load on the calling
			// thread.
			AddTIFFPagePlaceHolders(filePath);
			AddTIFFImages(filePath);
		}

		/// <summary>
		/// Each frame is selected and written to a PNG stream, then read back as a single-page
		/// bitmap. Keys are zero-based, for example "scan.tif_Page0" for the first page.
		/// </summary>
		private void AddTIFFImages(string filePath)
		{
			using (System.Drawing.Bitmap bitmapImage = (System.Drawing.Bitmap) System.Drawing.Image.FromFile(filePath))
			{
				var noPages = bitmapImage.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);

				for (int k = 0; k < noPages; ++k)
				{
					bitmapImage.SelectActiveFrame(System.Drawing.Imaging.FrameDimension.Page, k);
					var ms = new MemoryStream();
					// PNG holds just the active page: libgdiplus (Mono) saves every page to a TIFF and crashes on 24-bit ones
					bitmapImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
					var curBmp = (System.Drawing.Bitmap) System.Drawing.Image.FromStream(ms);
					string imageStoreKey = filePath + "_Page" + k;
					var pageImage = TwUtil.ResizeBitmap(curBmp, ButtonSize.Width, ButtonSize.Height, true, PixelFormat.Format32bppArgb);
					// FindImageControls returns every tile mapped to this key, so a file added
					// twice gets its thumbnail on both sets of tiles.
					UpdateControlPDFImage(FindImageControls(imageStoreKey), pageImage);
					// The full page is stored under the same key as the placeholder, which
					// AddSelectedImageToList then checks with ContainsKey.
					DocumentManager.SetObject(imageStoreKey, TwUtil.ImageToByte(curBmp));
					curBmp.Dispose();
				}
			}
		}

		/// <summary>
		/// Opens the file only to count its frames, so that the tiles exist before AddTIFFImages
		/// opens it again.
		/// </summary>
		private void AddTIFFPagePlaceHolders(string filePath)
		{
			imagesPanel.SuspendLayout();
			int noPages = 0;
			using (System.Drawing.Bitmap bitmapImage = (System.Drawing.Bitmap) System.Drawing.Image.FromFile(filePath))
			{
				noPages = bitmapImage.GetFrameCount(System.Drawing.Imaging.FrameDimension.Page);
			}

			for (int k = 0; k < noPages; ++k)
			{
				string imageStoreKey = filePath + "_Page" + k;
				AddEmptyViewItem(imageStoreKey);
			}
			imagesPanel.ResumeLayout();
		}

		/// <summary>
		/// Placeholders are created and laid out on the calling thread. A worker thread then loads
		/// the full images, receiving the file array as its object argument.
		/// </summary>
		private void AddImageDocuments(string[] files)
		{
			imagesPanel.SuspendLayout();
			foreach (string filePath in files)
			{
				AddEmptyViewItem(filePath);
			}
			UpdateImageOrder();
			imagesPanel.ResumeLayout();

			var addImageProc = new Thread(AddImage);
			addImageProc.Start(files);
		}

		/// <summary>
		/// Same error handling as AddTIFFs: the first failure stops the remaining PDFs.
		/// </summary>
		private void AddPDFs(string[] files)
		{
			try
			{
				foreach (string file in files)
				{
					AddPDF(file);
				}
			}
			catch (Exception ex)
			{
				this.Invoke((MethodInvoker) delegate {
						TwMessageBox.Show("AddPDFs: " + ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				);
			}
		}

		/// <summary>
		/// Registers a page counter starting at 0 under a new Guid and hands the path, Guid and
		/// page count to a worker thread. Pages are numbered from 1, so the first pass looks up
		/// "_Page0", finds no tile, and extracts nothing.
		/// </summary>
		private void AddPDF(string filePath)
		{
			AddPDFPagePlaceHolders(filePath);
			Thread.Sleep(100);
			Guid guid = Guid.NewGuid();
			pdfExtractorCounterSync.Add(guid, 0);
			int noPages = DocumentManager.GetNumberOfPages(filePath);
			var args = new object[] { filePath, guid, noPages };
			var addImageProc = new Thread(AddPDFImage);
			addImageProc.Start(args);
		}
		
		/// <summary>
		/// Page keys are one-based: a 3-page "a.pdf" gets "a.pdf_Page1" to "a.pdf_Page3".
		/// </summary>
		private void AddPDFPagePlaceHolders(string file)
		{
			imagesPanel.SuspendLayout();
			int numOfPages = DocumentManager.GetNumberOfPages(file);
			for (int i = 1; i <= numOfPages; ++i)
			{
				//addPage to page collection
				AddEmptyViewItem(file + "_Page" + i);
			}
			imagesPanel.ResumeLayout();
		}

		/// <summary>
		/// Every name not ending in .pdf, .tif or .tiff, trimmed and compared case-insensitively,
		/// counts as an image. An unreadable file makes ImageFromFile return null, and its
		/// placeholder stays.
		/// </summary>
		private string[] GetImageFiles(string[] fileNames)
		{
			List<string> files = new List<string>();
			foreach (string fileName in fileNames)
			{
				if (!(fileName.Trim().ToLower().EndsWith(".pdf")) && !(fileName.Trim().ToLower().EndsWith(".tif")) && !(fileName.Trim().ToLower().EndsWith(".tiff")))
				{
					files.Add(fileName);
				}
			}
			return files.ToArray();
		}
		
		private string[] GetTiffFiles(string[] fileNames)
		{
			List<string> files = new List<string>();
			foreach (string fileName in fileNames)
			{
				if (fileName.Trim().ToLower().EndsWith(".tiff") || fileName.Trim().ToLower().EndsWith(".tif"))
				{
					files.Add(fileName);
				}
			}
			return files.ToArray();
		}

		private string[] GetPDFFiles(string[] fileNames)
		{
			List<string> files = new List<string>();
			foreach (string fileName in fileNames)
			{
				if (fileName.Trim().ToLower().EndsWith(".pdf"))
				{
					files.Add(fileName);
				}
			}
			return files.ToArray();
		}

		/// <summary>
		/// Worker body for one PDF load. With noPages = 2, the counter reads 0 (no tile, skipped),
		/// then 1 and 2 (extracted), then 3, which exceeds 2, so the entry is removed and the loop
		/// ends. The loop also ends if DeleteAll removed the entry or CancelLoad was called, and
		/// the finally block releases the document either way.
		/// </summary>
		private void AddPDFImage(object args)
		{
			Array arrayArgs = (Array) args;
			String fileName = (String) arrayArgs.GetValue(0);
			Guid guid = (Guid) arrayArgs.GetValue(1);
			int noPages = (int) arrayArgs.GetValue(2);
			
			try
			{
				while (pdfExtractorCounterSync.ContainsKey(guid) && (CancelLoadThread == false))
				{
					int currentPage = 1;
					string controlImageKey = "";
					lock (counterLock)
					{
						currentPage = (int) pdfExtractorCounterSync[guid];
						controlImageKey = fileName + "_Page" + currentPage;
						pdfExtractorCounterSync[guid] = currentPage + 1;
					}
					if (currentPage <= noPages)
					{
						// A page whose tile has been deleted is skipped instead of extracted.
						if (FindImageControls(controlImageKey).Length > 0)
						{
							ExtractPageFromPDF(fileName, currentPage, controlImageKey);
						}
					}
					else
					{
						pdfExtractorCounterSync.Remove(guid);
						break;
					}
				}
			}
			catch (Exception ex)
			{
				// Any failure only goes to the console, and the remaining pages of this file are
				// not extracted.
				Console.WriteLine("Could not extract page: " + ex.Message);
			}
			finally
			{
				DocumentManager.ReleaseDocument(fileName);
			}
		}

		/// <summary>
		/// The thumbnail is requested at ButtonSize. UpdateControlImage clones it, so it can be
		/// disposed here once the tiles have been updated.
		/// </summary>
		private void ExtractPageFromPDF(string pdfFilePath, int pageNum, string controlImageKey)
		{
            DocumentManager.ExtractPage(pdfFilePath, pageNum, PDFResolution);
			using (MemoryStream thumbnailStream = new MemoryStream(DocumentManager.GetThumbnailFromFile(pdfFilePath, pageNum, ButtonSize.Width, ButtonSize.Height)))
			using (Bitmap thumbnail = (Bitmap)Image.FromStream(thumbnailStream))
			{
				UpdateControlPDFImage(FindImageControls(controlImageKey), thumbnail);
			}
			GC.Collect();
		}

		/// <summary>
		/// Reverse lookup from storage key to control names: a linear scan of itemImage under its
		/// lock. It returns an empty array when the tile has been deleted, and several names when
		/// the same key was added more than once.
		/// </summary>
		private string[] FindImageControls(string filePageName)
		{
			List<string> controlNames = new List<string>();
			lock (itemImage)
			{
				foreach (string controlName in itemImage.Keys)
				{
					if (itemImage[controlName].Equals(filePageName))
					{
						controlNames.Add(controlName);
					}
				}
			}
			return controlNames.ToArray();
		}

		/// <summary>
		/// Returns a new bitmap 2 pixels larger that the caller owns. For a 150x120 page: a 152x122
		/// canvas, a light-gray rectangle from (0,0) to (149,119), and the page drawn unscaled into
		/// 148x118 at (1,1), so its right and bottom edges are clipped.
		/// </summary>
		private Bitmap DrawBorder(Bitmap pageImage)
		{
			Bitmap borderImage = new Bitmap(pageImage.Width + 2, pageImage.Height + 2);
			using (Graphics g = Graphics.FromImage(borderImage))
			{
				g.SmoothingMode = SmoothingMode.AntiAlias;
				using (Pen borderPen = new Pen(Brushes.LightGray, 1f))
				{
					g.DrawRectangle(borderPen, 0, 0, pageImage.Width - 1, pageImage.Height - 1);
				}
				g.DrawImageUnscaledAndClipped(pageImage, new Rectangle(1, 1, pageImage.Width - 2, pageImage.Height - 2));
			}
			GC.Collect();
			return borderImage;
		}

		/// <summary>
		/// Worker body for plain images. The full file is loaded once per matching tile. A
		/// thumbnail is set only while the tile still shows the placeholder, and only then are the
		/// full bytes stored under the file path.
		/// </summary>
		private void AddImage(object files)
		{
			foreach (string file in (String[]) files)
			{
				foreach (string controlName in FindImageControls(file))
				{
					Image image = ImageFromFile(file);
					if (image != null)
					{
						Image resizedImage = TwUtil.ResizeBitmap((Bitmap) image, ButtonSize.Width, ButtonSize.Height, true, PixelFormat.Format32bppArgb);
						if (!ControlHasImage(controlName))
						{
							UpdateControlImage(controlName, resizedImage);
							DocumentManager.SetObject(file, TwUtil.ImageToByte(image));
						}
						image.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Returns null on any load failure and writes the reason to the console.
		/// </summary>
		private Image ImageFromFile(string file)
		{
			try
			{
				return Image.FromFile(file);
			}
			catch (Exception ex)
			{
				 Console.WriteLine("ImageFromFile exception: " + ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Also returns true when the tile is no longer in the panel, so AddImage skips deleted
		/// tiles as if they were already filled.
		/// </summary>
		private bool ControlHasImage(string controlName)
		{
			if (imagesPanel.Controls.ContainsKey(controlName))
			{
				PictureBox box = (PictureBox) imagesPanel.Controls[controlName];
				if (box.BackgroundImage == null || box.BackgroundImage == MissingImage)
				{
					return false;
				}
				else
				{
					return true;
				}
			}
			return true;
		}

		private void UpdateControlPDFImage(string[] controlNames, Image thumbnailImageNoBorder)
		{
			foreach (string controlName in controlNames)
			{
				UpdateControlImage(controlName, thumbnailImageNoBorder);
			}
		}

		/// <summary>
		/// Clones the thumbnail and frames it, so the caller keeps ownership of its argument. The
		/// assignment is marshalled to the UI thread when the call comes from a worker. If the tile
		/// has been removed, nothing happens.
		/// </summary>
		private void UpdateControlImage(string controlName, Image thumbnailImageNoBorder)
		{
			if (imagesPanel.Controls.ContainsKey(controlName))
			{
				Image clonedImage = (Image) thumbnailImageNoBorder.Clone();
				Image thumbnailImage = DrawBorder((Bitmap) clonedImage);
				clonedImage.Dispose();
				PictureBox imageBox = (PictureBox) imagesPanel.Controls[controlName];
				if (imageBox != null && imageBox.InvokeRequired)
				{
					imageBox.Invoke((MethodInvoker) delegate {
							imageBox.BackgroundImage = thumbnailImage;
						}
					);
				}
				else if (imageBox != null)
				{
					imageBox.BackgroundImage = thumbnailImage;
				}
			}
		}

		/// <summary>
		/// Stores the bitmap under a new GUID string rather than a file path. That key matches
		/// neither page pattern in AddSelectedImageToList, so the item is reported as a
		/// FileImageInfo whose FilePath is the GUID. The caller keeps ownership of image.
		/// </summary>
		public void AddImage(Bitmap image)
		{
			UpdateImagePanelSizeLoc();
			Image resizedImage = TwUtil.ResizeBitmap(image, ButtonSize.Width, ButtonSize.Height, true, PixelFormat.Format32bppArgb);
			String uniqueId = Guid.NewGuid().ToString();
			DocumentManager.SetObject(uniqueId, TwUtil.ImageToByte(image));
			AddViewItem(uniqueId, resizedImage);
			UpdateImageOrder();
		}

		private void AddEmptyViewItem(string imageStoreKey)
		{
			AddViewItem(imageStoreKey, MissingImage);
		}

		/// <summary>
		/// Raises the count event once per tile, so adding a 10-page PDF raises it 10 times.
		/// </summary>
		private void AddViewItem(string imageStoreKey, Image thumbnailImage)
		{
			string controlImageKey = AddViewItem(thumbnailImage);
			lock (itemImage)
			{
				itemImage.Add(controlImageKey, imageStoreKey);
			}
			RaiseItemCountChanged();
		}

		/// <summary>
		/// The name takes the current imageOrderId before it is incremented. The context menu is
		/// null when the transform menu was not enabled before the handle was created.
		/// </summary>
		private string AddViewItem(Image thumbnailImage)
		{
			PictureBox imageBox = new PictureBox();
			imageBox.Name = "imageID_" + imageOrderId;
			imageBox.Size = ButtonSize;
			imageBox.BorderStyle = BorderStyle.None;

			imageBox.BackColor = Color.White;
			imageBox.BackgroundImage = thumbnailImage;
			imageBox.BackgroundImageLayout = ImageLayout.Center;

			imageBox.Click += ImageBox_Click;
			imageBox.DoubleClick += ImageBox_DoubleClick;
			imageBox.Paint += ImageBox_Paint;
			imageBox.ContextMenu = TransformImageContextMenu;
			imagesPanel.Controls.Add(imageBox);
			imageOrderId++;
			return imageBox.Name;
		}

		private void ImageBox_Paint(object sender, PaintEventArgs e)
		{
			Color borderMainColor = TwStyle.GetControlHighlightColor();
			int borderThickness = 0;
			
			if (selectedViews.Contains(((PictureBox) sender).Name))
			{
				// Selected tiles get a 3-pixel highlight frame; others get thickness 0.
				borderThickness = 3;
			}
			
			ControlPaint.DrawBorder(e.Graphics, ((PictureBox) sender).ClientRectangle, borderMainColor, borderThickness, ButtonBorderStyle.Solid, borderMainColor, borderThickness, ButtonBorderStyle.Solid, borderMainColor, borderThickness, ButtonBorderStyle.Solid, borderMainColor, borderThickness, ButtonBorderStyle.Solid);
		}

		/// <summary>
		/// Click on a PictureBox arrives as MouseEventArgs, hence the cast. Ctrl toggles one tile
		/// and moves the anchor. Shift selects the range between the anchor and this tile. Any
		/// other left click selects only this tile. ModifierKeys is compared exactly, so Ctrl+Shift
		/// falls through to the plain-click branch.
		/// </summary>
		private void ImageBox_Click(object sender, EventArgs e)
		{
			if (((MouseEventArgs) e).Button == MouseButtons.Left)
			{
				if (ModifierKeys == Keys.Control)
				{
					shiftSelectedFirst = ((Control) sender).Name;
					shiftSelectedSecond = "";
					if (selectedViews.Contains(((Control) sender).Name))
					{
						selectedViews.Remove(((Control) sender).Name);
					}
					else
					{
						selectedViews.Add(((Control) sender).Name);
					}
				}
				else if (ModifierKeys == Keys.Shift)
				{
					if (shiftSelectedFirst != null && shiftSelectedFirst.Length > 0)
					{
						shiftSelectedSecond = ((Control) sender).Name;
					}
					else
					{
						shiftSelectedFirst = ((Control) sender).Name;
					}

					// Walks the panel in order and starts at whichever end comes first. With tiles
					// 0 to 4, anchor imageID_3 and a shift-click on imageID_1: tile 1 starts the
					// range, tile 2 is added, and tile 3 is added and stops it, giving {1, 2, 3}.
					if (shiftSelectedFirst != null && shiftSelectedFirst.Length > 0 && shiftSelectedSecond != null && shiftSelectedSecond.Length  > 0)
					{
						selectedViews.Clear();
						bool markSelected = false;
						foreach (Control ctrl in imagesPanel.Controls)
						{
							if (!markSelected)
							{
								if (shiftSelectedFirst.Equals(ctrl.Name) || shiftSelectedSecond.Equals(ctrl.Name))
								{
									markSelected = true;
									selectedViews.Add(ctrl.Name);
									// When the anchor and the clicked tile are the same, only that
									// tile is selected.
									if (shiftSelectedFirst.Equals(shiftSelectedSecond))
									{
										break;
									}
									continue;
								}
							}
							else
							{
								if (shiftSelectedFirst.Equals(ctrl.Name) || shiftSelectedSecond.Equals(ctrl.Name))
								{
									selectedViews.Add(ctrl.Name);
									break;
								}
							}
							if (markSelected)
							{
								selectedViews.Add(ctrl.Name);
							}
						}
					}
				}
				else
				{
					shiftSelectedFirst = ((Control) sender).Name;
					shiftSelectedSecond = "";
					selectedViews.Clear();
					selectedViews.Add(((Control) sender).Name);
				}
				MarkSelectedImages();
				SetSelectedStatusText();
				this.Invalidate(false);
			}
		}

		/// <summary>
		/// Selects only the double-clicked tile and raises OnAddSelected for it at once.
		/// </summary>
		protected virtual void ImageBox_DoubleClick(object sender, EventArgs e)
		{
			selectedViews.Clear();
			selectedViews.Add(((Control) sender).Name);
			MarkSelectedImages();
			SetSelectedStatusText();
			this.Invalidate(false);
			AddSelectedItem();
		}

		/// <summary>
		/// Repaints every tile so ImageBox_Paint redraws the borders from selectedViews, then
		/// updates the custom button.
		/// </summary>
		private void MarkSelectedImages()
		{
			foreach (Control control in imagesPanel.Controls)
			{
				control.Invalidate(false);
			}
			EnableDisableCustomButton();
		}

		/// <summary>
		/// Example with a scale that leaves values unchanged: 150 + 18 = 168 per cell, so a Width
		/// of 700 gives 4 tiles per row. Below one cell's width it returns 0, and the &gt;= test in
		/// UpdateImageOrder then puts each tile on its own row.
		/// </summary>
		private int GetImagePerRow()
		{
			int resizedButtonSize = ButtonSize.Width + TwUtil.GetDPIScaledValue(18);
			return this.Width / resizedButtonSize;
		}

		private void UpdateImageOrder()
		{
			int imagesPerRow = GetImagePerRow();
			int imageRow = 0;
			int imageColumn = 0;
			// Child locations in an auto-scrolling panel are in scrolled coordinates, so scrolling
			// to the top first keeps the computed positions relative to the panel origin.
			imagesPanel.VerticalScroll.Value = 0;
			if (addImageButton != null)
			{
				addImageButton.Visible = false;
			}
			
			foreach (Control ctrl in imagesPanel.Controls)
			{
				// Tile at column c and row r goes to x = 15 + c * (15 + width) and y = TopMargin +
				// r * (15 + height). Unscaled, column 2 of row 1 is (345, 145). The add button is
				// hidden while tiles move.
				if (ctrl.Name.StartsWith("imageID"))
				{
					((PictureBox) ctrl).Location = new Point(TwUtil.GetDPIScaledValue(15) + TwUtil.GetDPIScaledValue(15) * imageColumn + imageColumn * ButtonSize.Width, TopMargin + TwUtil.GetDPIScaledValue(15) * imageRow + imageRow * ButtonSize.Height);
					imageColumn++;
					if (imageColumn >= imagesPerRow)
					{
						imageRow++;
						imageColumn = 0;
					}
				}
			}
			// The add button takes the next free cell after the last tile.
			UpdateAddButtonLocation(imageRow, imageColumn);
			SetSelectedStatusText();
			this.Invalidate(false);
			if (addImageButton != null)
			{
				addImageButton.Visible = true;
			}
		}
		
		private void RaiseItemCountChanged()
		{
			// The count comes from itemImage, so placeholders are included; listeners receive a
			// null sender.
			ImageCountEventArgs args = new ImageCountEventArgs(itemImage.Count);
			var handler = imageCountDelegates[imageCountKey] as EventHandler<ImageCountEventArgs>;
			if (handler != null)
			{
				handler(null, args);
			} 
		}

		private void SetSelectedStatusText()
		{
			StatusText = SelectedTextKeyword + " " + selectedViews.Count + "/" + itemImage.Count;
		}

		private void UpdateAddButtonLocation(int imageRow, int imageColumn)
		{
			if (addImageButton != null)
			{
				// Same cell formula as in UpdateImageOrder.
				addImageButton.Location = new Point(TwUtil.GetDPIScaledValue(15) + TwUtil.GetDPIScaledValue(15) * imageColumn + imageColumn * ButtonSize.Width, TopMargin + TwUtil.GetDPIScaledValue(15) * imageRow + imageRow * ButtonSize.Height);
			}
		}

		private void AddButtonBox_MouseLeave(object sender, EventArgs e)
		{
			addImageButton.BackgroundImage = TWUIResources.ImageZoomIn;
		}

		private void AddButtonBox_MouseEnter(object sender, EventArgs e)
		{
			addImageButton.BackgroundImage = TWUIResources.AddImageButtonHover;
		}

		private void AddButtonBox_Paint(object sender, PaintEventArgs e)
		{
			Control control = (PictureBox) sender;
			Graphics g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// Alpha 51 of 255 makes a faint gray, used for both the frame and the caption.
			Color borderColor = Color.FromArgb(51, 112, 112, 112);
			Brush border = new SolidBrush(borderColor);
			using (Pen br = new Pen(border, TwUtil.GetDPIScaledValue(1)))
			{
				g.DrawRectangle(br, 0, 0, control.Width - TwUtil.GetDPIScaledValue(1), control.Height - TwUtil.GetDPIScaledValue(1));
			}
			border.Dispose();
			
			SizeF txtSize = e.Graphics.MeasureString(control.Text, AddButtonFont);
			// The caption sits in a band scaled 28 pixels above the bottom of the button, as tall
			// as the measured text.
			Rectangle txtRect = new Rectangle(0, control.Height - TwUtil.GetDPIScaledValue(28), control.Width, (int) txtSize.Height);
			
			TextRenderer.DrawText(e.Graphics, control.Text, AddButtonFont, txtRect, borderColor, this.BackColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
		}
		
		public void CancelLoad()
		{
			// Only the PDF worker loop reads this flag; TIFF and plain-image loading is not
			// affected.
			CancelLoadThread = true;
		}

		/// <summary>
		/// Turns a storage key into the matching info object. "C:\a.pdf_Page3" gives a PdfImageInfo
		/// with FilePath "C:\a.pdf" and PageNum 3. StorageKey is set only once DocumentManager
		/// holds bytes under the key, that is, after the page has loaded.
		/// </summary>
		private void AddSelectedImageToList(List<IImageInfo> list, String controlImageKey, String imageControlId)
		{
			string pdfPattern = @"(.+\.pdf)_Page(\d+)";
			string tiffPattern = @"(.+\.(tif|tiff))_Page(\d+)";
			
			Regex pdfRegex = new Regex(pdfPattern, RegexOptions.IgnoreCase);
			Regex tiffRegex = new Regex(tiffPattern, RegexOptions.IgnoreCase);
			
			Match pdfMatches = pdfRegex.Match(controlImageKey);
			Match tiffMatches = tiffRegex.Match(controlImageKey);
			
			if (pdfMatches.Success)
			{
				PdfImageInfo pdfInfo = new PdfImageInfo(DocumentManager);
				pdfInfo.FilePath = pdfMatches.Groups[1].Value;
				pdfInfo.PageNum = int.Parse(pdfMatches.Groups[2].Value);
                pdfInfo.PDFResolution = PDFResolution;
				pdfInfo.DocumentManager = DocumentManager;
				
				if (DocumentManager.ContainsKey(controlImageKey))
				{
					pdfInfo.StorageKey = controlImageKey;
				}
				
				list.Add(pdfInfo);
			}
			else if (tiffMatches.Success)
			{
				TiffImageInfo tiffInfo = new TiffImageInfo();
				tiffInfo.FilePath = tiffMatches.Groups[1].Value;
				// TIFF keys are zero-based, so "scan.tif_Page0" becomes PageNum 1.
				tiffInfo.PageNum = int.Parse(tiffMatches.Groups[3].Value) + 1;
				tiffInfo.DocumentManager = DocumentManager;
				
				if (DocumentManager.ContainsKey(controlImageKey))
				{
					tiffInfo.StorageKey = controlImageKey;
				}
				
				list.Add(tiffInfo);
			}
			else
			{
				// A bare .pdf key with no page suffix adds nothing to the list.
				if (controlImageKey.ToLower().EndsWith(".pdf"))
				{
					return;
				}
				FileImageInfo fileInfo = new FileImageInfo();
				fileInfo.FilePath = controlImageKey;
				fileInfo.DocumentManager = DocumentManager;
				
				if(DocumentManager.ContainsKey(controlImageKey))
				{
					fileInfo.StorageKey = controlImageKey;
				}
				
				list.Add(fileInfo);
			}
		}
	}
}
