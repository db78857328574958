/*
 * Lets the user drag a rectangular selection over the picture, then move it or resize it with
 * eight handles. The selection is kept in control pixels and converted to and from
 * background-image pixels on request. Mouse moves with no button held test which handle or area is
 * under the pointer and set the cursor to match. A press latches that state and records a start
 * point and a snapshot of the selection. Later moves rebuild the selection from that snapshot plus
 * the pointer's offset, reposition the handles and repaint. A right click inside the selection
 * raises OnSelectionRightClick, and a size change rescales the selection.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace BelreTo.Controls
{
    public class TwSelectablePictureBox : PictureBox
    {
        #region attributes
        /// <summary>
        /// Edge-midpoint handles are 4 x 4 pixels and corner handles are 6 x 6.
        /// </summary>
        private readonly Size SelectionRectSmallSize = new Size(4, 4);
        private readonly Size SelectionRectLargeSize = new Size(6, 6);
        /// <summary>
        /// The control size before the latest resize, used by OnSizeChanged as the denominator of
        /// its scale.
        /// </summary>
        private Size OldSize = new Size(0, 0);
        /// <summary>
        /// The press location; each drag offset is measured from it.
        /// </summary>
        private Point SelectionRectStartPoint;
        private RectangleF SelectionRectTopLeft;
        private RectangleF SelectionRectTopMiddle;
        private RectangleF SelectionRectTopRight;
        private RectangleF SelectionRectRightMiddle;
        private RectangleF SelectionRectLeftMiddle;
        private RectangleF SelectionRectBottomRight;
        private RectangleF SelectionRectBottomMiddle;
        private RectangleF SelectionRectBottomLeft;
        /// <summary>
        /// The live selection in control coordinates. A zero size means nothing is selected.
        /// </summary>
        private RectangleF SelectionRectangle;
        /// <summary>
        /// The fill is semi-transparent (alpha 128) so the picture shows through. The border brush
        /// is more opaque (alpha 200), and the handles are white.
        /// </summary>
        private Brush SelectionBrush = new SolidBrush(Color.FromArgb(128, 72, 145, 220));
        private Brush SelectionBrushBorder = new SolidBrush(Color.FromArgb(200, 72, 145, 220));
        private Brush SelectionRectBrush = new SolidBrush(Color.White);
        /// <summary>
        /// What the pointer was over at the last hover test: SizeTop, SizeBottom, SizeLeft and
        /// SizeRight flags (corners combine two of them), Move for the body, or None.
        /// </summary>
        private SelectEvent SelectEventMouseOver;
        /// <summary>
        /// Copied from SelectEventMouseOver on each press. It decides whether a drag resizes, moves
        /// or draws a new selection.
        /// </summary>
        private SelectEvent SelectEventActive;
        /// <summary>
        /// Where the last right click landed inside the selection; ShowPopUpMenu opens the menu
        /// there.
        /// </summary>
        private Point rightClickLocation = new Point(0, 0);
        /// <summary>
        /// The key under which OnSelectionRightClick handlers are stored in the EventHandlerList.
        /// </summary>
        private static readonly object selectionRightClickEventKey = new object();
        protected EventHandlerList selectionRightClickEventDelegates = new EventHandlerList();
        /// <summary>
        /// The cursor shown when the pointer is outside the selection; SetDefaultCursor replaces
        /// it.
        /// </summary>
        private Cursor TwDefaultCursor = Cursors.Default;
        /// <summary>
        /// True while any button is down. It freezes hover testing, so a drag keeps its mode even
        /// when the pointer leaves the handle it started on.
        /// </summary>
        private bool isMouseDown = false;
        #endregion attributes

        /// <summary>
        /// The button that starts a new selection; it defaults to Left. Resizing and moving always
        /// require the left button.
        /// </summary>
        public System.Windows.Forms.MouseButtons SelectionMouseButton
        {
            get;
            internal set;
        }

        internal void ShowPopUpMenu(System.Windows.Forms.ContextMenu contextMenu)
        {
            contextMenu.Show(this, rightClickLocation);
        }

        #region Events
        public event EventHandler OnSelectionRightClick
        {
            add
            {
                selectionRightClickEventDelegates.AddHandler(selectionRightClickEventKey, value);
            }
            remove
            {
                selectionRightClickEventDelegates.RemoveHandler(selectionRightClickEventKey, value);
            }
        }
        #endregion Events

        /// <summary>
        /// When false, the mouse handlers skip all selection logic but still call their base
        /// methods.
        /// </summary>
        internal bool EnableSelection = true;

        /// <summary>
        /// Outer directives for the rectangle
        /// </summary>
        private RectangleF SelectionRectanglePreSize;

        /// <summary>
        /// Class ctor. Create selection rectangle parts.
        /// </summary>
        public TwSelectablePictureBox()
        {
            // With UserMouse set, mouse input goes through the overrides below.
            this.SetStyle(ControlStyles.ResizeRedraw
                | ControlStyles.Selectable
                | ControlStyles.UserMouse
                | ControlStyles.OptimizedDoubleBuffer,
                true);

            this.SelectionMouseButton = System.Windows.Forms.MouseButtons.Left;


            // Only the handle sizes are set here; UpdateSelectionRectangles gives the handles
            // their positions.
            SelectionRectLeftMiddle.Size = SelectionRectSmallSize;
            SelectionRectBottomMiddle.Size = SelectionRectSmallSize;
            SelectionRectBottomLeft.Size = SelectionRectLargeSize;
            SelectionRectBottomRight.Size = SelectionRectLargeSize;
            SelectionRectRightMiddle.Size = SelectionRectSmallSize;
            SelectionRectTopLeft.Size = SelectionRectLargeSize;
            SelectionRectTopMiddle.Size = SelectionRectSmallSize;
            SelectionRectTopRight.Size = SelectionRectLargeSize;
        }

        /// <summary>
        /// Releases the three brushes made in the field initializers, on the managed dispose path
        /// only.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                SelectionBrush.Dispose();
                SelectionBrushBorder.Dispose();
                SelectionRectBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// On paint just draw selection, if any.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);

            RectangleF selectionRectangle = SelectionRectangle;
            // Draws only when both width and height are positive, so a cleared or zero-size
            // selection draws nothing.
            if (selectionRectangle.Width > 0f && selectionRectangle.Height > 0f)
            {
                Graphics g = pe.Graphics;

                // The border lines go first, then the fill, then the handles, so the handles end
                // up on top.
                DrawSelectionBorder(g);

                g.FillRectangle(SelectionBrush, SelectionRectangle);
                g.FillRectangle(SelectionRectBrush, SelectionRectTopLeft);
                g.FillRectangle(SelectionRectBrush, SelectionRectTopMiddle);
                g.FillRectangle(SelectionRectBrush, SelectionRectTopRight);
                g.FillRectangle(SelectionRectBrush, SelectionRectRightMiddle);
                g.FillRectangle(SelectionRectBrush, SelectionRectBottomRight);
                g.FillRectangle(SelectionRectBrush, SelectionRectBottomMiddle);
                g.FillRectangle(SelectionRectBrush, SelectionRectBottomLeft);
                g.FillRectangle(SelectionRectBrush, SelectionRectLeftMiddle);
            }
        }

        /// <summary>
        /// Rescales the selection by the ratio of new to old size so it stays over the same part of
        /// the picture. For example, resizing from 200x100 to 400x50 turns (10,20,50,40) into
        /// (20,10,100,20).
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            RectangleF selectionRect = SelectionRectangle;
            if (selectionRect.Size != new Size(0, 0))
            {

                double scaleWidth = (double)this.Size.Width / OldSize.Width;
                double scaleHeight = (double)this.Size.Height / OldSize.Height;

                this.SelectionRectangle.X = (float)(SelectionRectangle.X * scaleWidth);
                this.SelectionRectangle.Y = (float)(SelectionRectangle.Y * scaleHeight);
                this.SelectionRectangle.Width = (float)(SelectionRectangle.Width * scaleWidth);
                this.SelectionRectangle.Height = (float)(SelectionRectangle.Height * scaleHeight);

                UpdateSelectionRectangles();

                this.Invalidate();
            }
            // OldSize is updated on every resize, even when there is no selection, so the next
            // ratio starts from the current size.
            OldSize = this.Size;

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (EnableSelection)
            {
                Point location = e.Location;

                // Runs first, and does nothing while a button is held.
                CheckSelectionBoxMouseMove(location);

                // The resize branch reads the latched flags. A corner handle sets two flags, so
                // both axes change in one pass.
                if ((IsFlagSet(SelectEventActive, SelectEvent.SizeTop)
                    || IsFlagSet(SelectEventActive, SelectEvent.SizeBottom)
                    || IsFlagSet(SelectEventActive, SelectEvent.SizeRight)
                    || IsFlagSet(SelectEventActive, SelectEvent.SizeLeft))
                    && e.Button == MouseButtons.Left)
                {
                    float heightToMove = 0;
                    float widthToMove = 0;
                    float heightToSize = 0;
                    float widthToSize = 0;

                    if (IsFlagSet(SelectEventActive, SelectEvent.SizeTop))
                    {
                        // Dragging the top edge moves Y and shrinks the height by the same amount.
                        // With a snapshot of (50,50,100,80), dragging from y 50 to 60 gives Y 60
                        // and height 70.
                        heightToMove = -(SelectionRectStartPoint.Y - location.Y);
                        heightToSize = -(SelectionRectStartPoint.Y - location.Y);
                    }
                    else if (IsFlagSet(SelectEventActive, SelectEvent.SizeBottom))
                    {
                        heightToSize = (SelectionRectStartPoint.Y - location.Y);
                    }

                    if (IsFlagSet(SelectEventActive, SelectEvent.SizeRight))
                    {
                        widthToSize = -(SelectionRectStartPoint.X - location.X);
                    }
                    else if (IsFlagSet(SelectEventActive, SelectEvent.SizeLeft))
                    {
                        // Dragging the left edge moves X one way and widens the selection by the
                        // opposite amount, so the right edge stays put.
                        widthToMove = -(SelectionRectStartPoint.X - location.X);
                        widthToSize = (SelectionRectStartPoint.X - location.X);
                    }

                    // The result is always built from the snapshot taken at the press, never from
                    // the live rectangle, so offsets do not pile up across move events.
                    SelectionRectangle.Location = new PointF((SelectionRectanglePreSize.X + widthToMove), (SelectionRectanglePreSize.Y + heightToMove));
                    SelectionRectangle.Size = new SizeF((SelectionRectanglePreSize.Size.Width + widthToSize), (SelectionRectanglePreSize.Size.Height - heightToSize));
                }
                else if (IsFlagSet(SelectEventActive, SelectEvent.Move) && e.Button == MouseButtons.Left)
                {
                    // Moving shifts the snapshot's location by the pointer's offset and keeps its
                    // size.
                    float heightToMove = 0;
                    float widthToMove = 0;
                    heightToMove = -(SelectionRectStartPoint.Y - location.Y);
                    widthToMove = -(SelectionRectStartPoint.X - location.X);

                    SelectionRectangle.Location = new PointF((SelectionRectanglePreSize.X + widthToMove), (SelectionRectanglePreSize.Y + heightToMove));
                }
                else if (e.Button == SelectionMouseButton && SelectEventActive == SelectEvent.None)
                {

                    // Uses the min corner and absolute size so a drag in any direction gives a
                    // positive size. For example, start (100,80) and pointer (60,120) give
                    // location (60,80) and size (40,40).
                    SelectionRectangle.Location = new PointF(Math.Min(SelectionRectStartPoint.X, location.X),
                        Math.Min(SelectionRectStartPoint.Y, location.Y));

                    SelectionRectangle.Size = new SizeF(Math.Abs(SelectionRectStartPoint.X - location.X),
                        Math.Abs(SelectionRectStartPoint.Y - location.Y));
                }
                // Handles are repositioned and the control is repainted on every move, including
                // moves with no button held.
                UpdateSelectionRectangles();
                this.Invalidate();
            }
            base.OnMouseMove(e);
        }



        protected override void OnMouseDown(MouseEventArgs e)
        {
            isMouseDown = true;
            if (EnableSelection)
            {
                if (this.SelectionMouseButton == e.Button)
                {
                    // Snapshots the selection so that a resize or move drag can rebuild from it.
                    SelectionRectanglePreSize = SelectionRectangle;

                    // A press outside the selection and its handles starts a new selection: the
                    // old one collapses to zero size and the cursor becomes a crosshair.
                    if (SelectEventMouseOver == SelectEvent.None)
                    {
                        this.Cursor = Cursors.Cross;
                        SelectionRectangle.Size = new SizeF(0, 0);
                    }
                }
                // This runs for any button, so the last hover result becomes the active mode for
                // the coming drag.
                SelectEventActive = SelectEventMouseOver;

                SelectionRectStartPoint = e.Location;

                this.Invalidate();
            }
            base.OnMouseDown(e);
        }



        protected override void OnMouseUp(MouseEventArgs e)
        {
            isMouseDown = false;
            if (EnableSelection)
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Right)
                {

                    Single area = SelectionRectangle.Width * SelectionRectangle.Height;

                    // Only a right click inside a selection with an area above 1 raises the event.
                    // It returns early, skipping the snapshot update and hover reset below.
                    if (SelectionRectangle.Contains(e.Location) && area > 1)
                    {

                        rightClickLocation = e.Location;

                        // Handlers receive the MouseEventArgs through the plain EventArgs
                        // parameter.
                        EventHandler eventDelegate = (EventHandler)selectionRightClickEventDelegates[selectionRightClickEventKey];
                        if (eventDelegate != null)
                        {
                            eventDelegate(this, e);
                        }

                        base.OnMouseUp(e);
                        return;
                    }
                }
                // Stores the finished selection as the new baseline and clears the hover state, so
                // the next press starts a new selection unless a mouse move hover-tests again
                // first.
                SelectionRectanglePreSize = SelectionRectangle;

                SelectEventMouseOver = SelectEvent.None;
            }
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Draw line between two rectangle centers
        /// </summary>
        private void DrawSelectionBorder(Graphics graphics, Pen pen, RectangleF startRect, RectangleF endRect)
        {
            // Each point is the centre of its rectangle. For handles that centre sits on a corner
            // or edge midpoint of the selection, so the lines follow its outline.
            PointF startPoint = new PointF(startRect.Location.X + (startRect.Width / 2), startRect.Location.Y + startRect.Height / 2);
            PointF endPoint = new PointF(endRect.Location.X + (endRect.Width / 2), endRect.Location.Y + endRect.Height / 2);
            graphics.DrawLine(pen, startPoint, endPoint);
        }

        /// <summary>
        /// Draw transparent border around selection
        /// </summary>
        private void DrawSelectionBorder(Graphics graphics)
        {
            // A new 1.5-pixel pen is made from the border brush on each paint and disposed at the
            // end.
            Pen penBorder = new Pen(SelectionBrushBorder, 1.5f);
            DrawSelectionBorder(graphics, penBorder, SelectionRectTopLeft, SelectionRectTopMiddle);
            DrawSelectionBorder(graphics, penBorder, SelectionRectTopMiddle, SelectionRectTopMiddle);
            DrawSelectionBorder(graphics, penBorder, SelectionRectTopMiddle, SelectionRectTopRight);
            DrawSelectionBorder(graphics, penBorder, SelectionRectTopRight, SelectionRectRightMiddle);
            DrawSelectionBorder(graphics, penBorder, SelectionRectRightMiddle, SelectionRectBottomRight);
            DrawSelectionBorder(graphics, penBorder, SelectionRectBottomRight, SelectionRectBottomMiddle);
            DrawSelectionBorder(graphics, penBorder, SelectionRectBottomMiddle, SelectionRectBottomLeft);
            DrawSelectionBorder(graphics, penBorder, SelectionRectLeftMiddle, SelectionRectBottomLeft);
            DrawSelectionBorder(graphics, penBorder, SelectionRectTopLeft, SelectionRectLeftMiddle);
            penBorder.Dispose();
        }



        /// <summary>
        /// With ignoreZoom set and a background image present, the selection is converted from
        /// control pixels to image pixels. Otherwise it is returned in control pixels.
        /// </summary>
        internal RectangleF GetSelection(bool ignoreZoom)
        {
            if (ignoreZoom && this.BackgroundImage != null)
            {
                // The ratios are image size over control size. For example, an 800x600 image in a
                // 400x300 control turns (10,20,30,40) into (20,40,60,80).
                double scaleWidth = (double)this.BackgroundImage.Size.Width / this.Width;
                double scaleHeight = (double)this.BackgroundImage.Size.Height / this.Height;
                return new RectangleF((float)(this.SelectionRectangle.Location.X * scaleWidth), (float)(this.SelectionRectangle.Location.Y * scaleHeight),
                    (float)(this.SelectionRectangle.Size.Width * scaleWidth), (float)(this.SelectionRectangle.Size.Height * scaleHeight));
            }
            else
            {
                return SelectionRectangle;
            }
        }

        /// <summary>
        /// Assigns the rectangle as given, in control coordinates, without moving the handles or
        /// repainting.
        /// </summary>
        internal void SetSelectionRectangleF(RectangleF rect)
        {
            this.SelectionRectangle = rect;
        }

        /// <summary>
        /// A zero rectangle counts as no selection in OnPaint, OnSizeChanged and the body hover
        /// test.
        /// </summary>
        internal void ClearSelection()
        {
            this.SelectionRectangle = new RectangleF(0, 0, 0, 0);
            this.Invalidate();
        }

        /// <summary>
        /// Returns image coordinates when a background image is set, and control coordinates
        /// otherwise.
        /// </summary>
        public RectangleF GetSelectionRectangleF()
        {
            return GetSelection(true);
        }

        /// <summary>
        /// Selection is automatically induced (by code). Zoom it (if needed)
        /// and adjust its size [width and height] to have valid selection.
        /// </summary>
        internal void MakeSelection(RectangleF selectionRectangle)
        {
            // The input is in image pixels and is converted to control pixels, the reverse of
            // GetSelection(true). BackgroundImage must be set because ZoomedSelectionRect reads
            // its size.
            RectangleF scaledSelectionRectangle = ZoomedSelectionRect(selectionRectangle);
            SelectionRectangle = scaledSelectionRectangle;

            UpdateSelectionRectangles();

            this.Invalidate();
        }

        /// <summary>
        /// caling a selectionRactangle (which is passed as PictureBox size)
        /// calculate its new size depending on picture box zoom factor.
        /// </summary>
        private RectangleF ZoomedSelectionRect(RectangleF selectionRectangle)
        {
            // The ratios are control size over image size. For example, a 400x300 control over an
            // 800x600 image turns (20,40,60,80) into (10,20,30,40).
            double scaleWidth = (double)this.Width / this.BackgroundImage.Size.Width;
            double scaleHeight = (double)this.Height / this.BackgroundImage.Size.Height;

            return new RectangleF((float)(selectionRectangle.Location.X * scaleWidth), (float)(selectionRectangle.Location.Y * scaleHeight),
                (float)(selectionRectangle.Size.Width * scaleWidth), (float)(selectionRectangle.Size.Height * scaleHeight));
        }

        /// <summary>
        /// True when any bit of type is present, so a combined value such as SizeTop | SizeLeft
        /// matches either flag.
        /// </summary>
        private Boolean IsFlagSet(SelectEvent selectEventActive, SelectEvent type)
        {
            return (selectEventActive & type) != 0;
        }

        /// <summary>
        /// True when the last hover test found a handle or the selection body under the pointer.
        /// </summary>
        internal Boolean MouseInSelectionArea()
        {
            if (SelectEventMouseOver != SelectEvent.None)
                return true;

            return false;
        }

        /// <summary>
        /// Check if mouse is over of any control box in hover position
        /// </summary>
        private void CheckSelectionBoxMouseMove(Point tempEndPoint)
        {
            if (isMouseDown) return;
            // Handles are tested before the body because they extend half outside the selection,
            // so an edge grab wins over Move. Where handles overlap on a tiny selection, the first
            // test that matches wins.
            if (SelectionRectTopLeft.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNWSE;
                SelectEventMouseOver = SelectEvent.SizeTop | SelectEvent.SizeLeft;
            }
            else if (SelectionRectBottomRight.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNWSE;
                SelectEventMouseOver = SelectEvent.SizeBottom | SelectEvent.SizeRight;
            }
            else if (SelectionRectBottomMiddle.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNS;
                SelectEventMouseOver = SelectEvent.SizeBottom;
            }
            else if (SelectionRectBottomLeft.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNESW;
                SelectEventMouseOver = SelectEvent.SizeBottom | SelectEvent.SizeLeft;
            }
            else if (SelectionRectLeftMiddle.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeWE;
                SelectEventMouseOver = SelectEvent.SizeLeft;
            }
            else if (SelectionRectRightMiddle.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeWE;
                SelectEventMouseOver = SelectEvent.SizeRight;
            }
            else if (SelectionRectTopRight.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNESW;
                SelectEventMouseOver = SelectEvent.SizeTop | SelectEvent.SizeRight;
            }
            else if (SelectionRectTopMiddle.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeNS;
                SelectEventMouseOver = SelectEvent.SizeTop;
            }
            else if (SelectionRectangle.Contains(tempEndPoint))
            {
                this.Cursor = Cursors.SizeAll;
                SelectEventMouseOver = SelectEvent.Move;
                // Hovering over the body also refreshes the snapshot that a move drag will offset.
                SelectionRectanglePreSize = SelectionRectangle;
            }
            else
            {
                // Outside everything, the next press starts a new selection and the default cursor
                // comes back.
                SelectEventMouseOver = SelectEvent.None;
                this.Cursor = TwDefaultCursor;
            }

        }

        /// <summary>
        /// Update control boxes position - there are rings that can
        /// be selected to expand/shrink rectangle.
        /// </summary>
        public void UpdateSelectionRectangles()
        {
            // Centres each handle on its corner or edge midpoint by subtracting half its own size.
            // With a selection of (50,50,100,80), the 6x6 top-left handle lands at (47,47).
            SelectionRectTopLeft.Location = new PointF(SelectionRectangle.Location.X - SelectionRectTopLeft.Size.Width / 2,
              SelectionRectangle.Location.Y - SelectionRectTopLeft.Size.Height / 2);

            SelectionRectTopMiddle.Location = new PointF((SelectionRectangle.Location.X + SelectionRectangle.Size.Width / 2f) - SelectionRectTopMiddle.Size.Width / 2,
            SelectionRectangle.Location.Y - SelectionRectTopMiddle.Size.Height / 2);

            SelectionRectTopRight.Location = new PointF((SelectionRectangle.Location.X + SelectionRectangle.Size.Width) - SelectionRectTopRight.Size.Width / 2,
                SelectionRectangle.Location.Y - SelectionRectTopRight.Size.Height / 2);

            // The right-middle handle is centred at (X + Width, Y + Height / 2); for the example
            // above that is (150,90), so the 4x4 handle lands at (148,88).
            SelectionRectRightMiddle.Location = new PointF((SelectionRectangle.Location.X + SelectionRectangle.Size.Width) - (SelectionRectRightMiddle.Width / 2),
                (SelectionRectangle.Location.Y + SelectionRectangle.Size.Height / 2) - (SelectionRectRightMiddle.Height / 2));

            SelectionRectBottomRight.Location = new PointF((SelectionRectangle.Location.X + SelectionRectangle.Size.Width) - (SelectionRectBottomRight.Width / 2),
                (SelectionRectangle.Location.Y + SelectionRectangle.Size.Height) - (SelectionRectBottomRight.Height / 2));

            SelectionRectBottomMiddle.Location = new PointF((SelectionRectangle.Location.X + SelectionRectangle.Size.Width / 2) - (SelectionRectBottomMiddle.Width / 2),
                (SelectionRectangle.Location.Y + SelectionRectangle.Size.Height) - (SelectionRectBottomMiddle.Height / 2));

            SelectionRectBottomLeft.Location = new PointF(SelectionRectangle.Location.X - (SelectionRectBottomLeft.Width / 2),
                (SelectionRectangle.Location.Y + SelectionRectangle.Size.Height) - (SelectionRectBottomLeft.Height / 2));

            SelectionRectLeftMiddle.Location = new PointF(SelectionRectangle.Location.X - (SelectionRectLeftMiddle.Width / 2),
                (SelectionRectangle.Location.Y + SelectionRectangle.Size.Height / 2) - (SelectionRectLeftMiddle.Height / 2));
        }

        /// <summary>
        /// The new cursor takes effect at once and is restored whenever the pointer leaves the
        /// selection.
        /// </summary>
        internal void SetDefaultCursor(Cursor cur)
        {
            this.TwDefaultCursor = cur;
            this.Cursor = TwDefaultCursor;
        }
    }
}
