/*
 * Implements a WPF selection box that moves, resizes and rotates an IAdornedObject through drag
 * thumbs. SetAdornedObject copies the object's position, angle and size into the control and its
 * translate and rotate transforms. When a drag starts, the thumb is looked up in a table built by
 * the constructor to choose the operation. Each DragDelta then measures the mouse delta against
 * the last recorded position, applies the operation, clamps to optional bounds, writes the result
 * back to the object and raises Updated. Cursor appearance goes through an ICursor that SetCursor
 * must supply before the pointer reaches a thumb. An optional frame element can be layered under
 * the thumbs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WelnoTix.UIControls.Adorners
{
    public partial class Adorner : UserControl
    {
        /// <summary>
        /// Raised after every move, rotate or resize step in thumb_DragDelta, once the adorned
        /// object has been updated.
        /// </summary>
        public event UpdatedHandler Updated;
        /// <summary>
        /// Receives wheel events that thumb_MouseWheel forwards from the thumbs, with the thumb as
        /// sender.
        /// </summary>
        public event MouseWheelEventHandler MouseWheel;

        public delegate void UpdatedHandler ();

        private const double PI = 3.141592653589793;

        private bool _canRotate = true;
        /// <summary>
        /// Turning this off disables hit testing on the four rotate thumbs, so they get no mouse
        /// input: no rotate cursor appears and no rotate drag can start from them.
        /// </summary>
        public bool CanRotate
        {
            get { return _canRotate; }
            set
            {
                if (_canRotate != value)
                {
                    _canRotate = value;
                    rotate00.IsHitTestVisible = _canRotate;
                    rotate01.IsHitTestVisible = _canRotate;
                    rotate10.IsHitTestVisible = _canRotate;
                    rotate11.IsHitTestVisible = _canRotate;
                }
            }
        }

        private bool _canResize = true;
        /// <summary>
        /// Same hit-test switch as CanRotate, applied to all eight resize thumbs: the four corners
        /// and the four edges.
        /// </summary>
        public bool CanResize
        {
            get { return _canResize; }
            set
            {
                if (_canResize != value)
                {
                    _canResize = value;
                    resize00.IsHitTestVisible = _canResize;
                    resize01.IsHitTestVisible = _canResize;
                    resize10.IsHitTestVisible = _canResize;
                    resize11.IsHitTestVisible = _canResize;
                    resizeTop.IsHitTestVisible = _canResize;
                    resizeBottom.IsHitTestVisible = _canResize;
                    resizeLeft.IsHitTestVisible = _canResize;
                    resizeRight.IsHitTestVisible = _canResize;
                }
            }
        }

        private bool _canMove = true;
        public bool CanMove
        {
            get { return _canMove; }
            set
            {
                if (_canMove != value)
                {
                    _canMove = value;
                    thumbMove.IsHitTestVisible = _canMove;
                }
            }
        }

        /// <summary>
        /// Top-left offset and rotation in degrees of the box. They are mirrored into trTranslate
        /// and trRotate and pushed to the adorned object after each drag step.
        /// </summary>
        private double _x = 100.0;
        private double _y;
        private double _angle;

        private IAdornedObject _adornedObject;
        public IAdornedObject AdornedObject
        {
            get { return _adornedObject; }
        }

        /// <summary>
        /// Filled once in the constructor with one entry per thumb. Drag and mouse-enter handlers
        /// index it directly, so a thumb missing from it would throw KeyNotFoundException.
        /// </summary>
        private Dictionary<Thumb, DragData> _dragData = new Dictionary<Thumb, DragData>();
        private enum DragType
        {
            None,
            Size, 
            Rotate,
            Move
        }

        /// <summary>
        /// Per-thumb constants. WidthChange and HeightChange are -1, 0 or 1 and give how a local
        /// mouse delta changes each dimension. HSignInverse and VSign orient the offset that keeps
        /// the opposite edge in place. CursorAngle is the cursor's base rotation.
        /// </summary>
        private class DragData
        {
            public double CursorAngle;
            public DragType DragType;
            public double RotateAdornerAngleRad;
            public double WidthChange;
            public double HeightChange;
            public double VSign;
            /// <summary>
            /// Choose which corner a rotate thumb sits on, used by GetRotateAdornerAngle to work
            /// out that corner's angular offset.
            /// </summary>
            public bool RotateIsLeft = true;
            public bool RotateIsTop = true;
            public double HSignInverse = 1.0;
        }

        private class CursorData
        {
            public double InitAngle;
        }

        /// <summary>
        /// Set when a drag starts and cleared to None and null when it ends. thumb_DragDelta
        /// switches on the operation and looks up the dragged thumb's DragData.
        /// </summary>
        private DragType _currentDragOperation;
        private Thumb _draggedThumb;
        private Point _mousePosRelativeToThis;
        /// <summary>
        /// Baseline for mouse deltas. thumb_MouseMove also keeps it current while the pointer is
        /// over a thumb, so the first DragDelta measures from a recent position rather than a stale
        /// one.
        /// </summary>
        private Point _lastMousePos;
        private bool _lastMousePosInitialized;
        /// <summary>
        /// When true, a resize grows both opposite sides equally around the centre instead of
        /// anchoring the far edge.
        /// </summary>
        private bool _preserveCenterOnResize;
        private CursorData _currentCursorData = new CursorData ();

        /// <summary>
        /// Counts the thumbs the pointer is currently over. The default cursor is restored only
        /// when this is zero and no drag is in progress.
        /// </summary>
        private int _overThumbCurrently;

        private IAdornerFrame _adornerFrame;
        /// <summary>
        /// Dereferenced without a null check in every cursor method.
        /// </summary>
        private ICursor _cursor;

        /// <summary>
        /// Only consulted while _hasBounds is true. ResetBounds leaves the rectangle values in
        /// place.
        /// </summary>
        private Rect _bounds = new Rect (0, 0, 0, 0);
        private bool _hasBounds;

        /// <summary>
        /// Kept so a frame attached later through SetAdornerFrame receives the current zoom.
        /// </summary>
        private double _zoomLevel = 1.0;

        /// <summary>
        /// Setting X or Y moves only the visual through trTranslate. The adorned object is not
        /// updated until a later drag step or a size change.
        /// </summary>
        public double X
        {
            get { return _x; }
            set
            {
                _x = value;
                trTranslate.X = _x;
            }
        }
        
        public double Y
        {
            get { return _y; }
            set
            {
                _y = value;
                trTranslate.Y = _y;
            }
        }

        private void InvokeUpdated ()
        {
            if (Updated != null)
                Updated();
        }

        /// <summary>
        /// A non-null object makes the box visible and copies its position, angle and size into the
        /// transforms and dimensions. Focus moves to the move thumb so it takes keyboard input.
        /// Null hides the box and clears the reference, which makes the drag handlers skip their
        /// write-backs.
        /// </summary>
        public void SetAdornedObject (IAdornedObject notify)
        {
            if (notify != null)
            {
                Visibility = Visibility.Visible;
                _adornedObject = notify;
                _x = _adornedObject.X;
                _y = _adornedObject.Y;
                _angle = _adornedObject.Angle;
                Width = _adornedObject.ObjectWidth;
                Height = _adornedObject.ObjectHeight;

                trTranslate.X = _x;
                trTranslate.Y = _y;
                trRotate.Angle = _angle;
                thumbMove.Focus();
            }
            else
            {
                Visibility = Visibility.Collapsed;
                _adornedObject = null;
            }
        }

        /// <summary>
        /// Limits moves and resizes to this rectangle. Rect throws ArgumentException for a negative
        /// width or height.
        /// </summary>
        public void SetBounds (double x, double y, double width, double height)
        {
            _bounds.X = x;
            _bounds.Y = y;
            _bounds.Width = width;
            _bounds.Height = height;
            _hasBounds = true;
        }

        public void ResetBounds ()
        {
            _hasBounds = false;
        }

        /// <summary>
        /// The zoom is stored even with no frame attached, so the next frame gets it on attach.
        /// </summary>
        public void SetZoom (double newZoomLevel)
        {
            _zoomLevel = newZoomLevel;
            if (_adornerFrame != null)
                _adornerFrame.SetZoom (_zoomLevel);
        }

        /// <summary>
        /// Returning early for the same frame avoids a needless detach and reattach. The frame must
        /// be a FrameworkElement, because it is cast and added to gridControl.
        /// </summary>
        public void SetAdornerFrame (IAdornerFrame frame)
        {
            if (_adornerFrame == frame)
                return;

            if (_adornerFrame != null)
            {
                gridControl.Children.Remove ((UIElement)_adornerFrame);
                _adornerFrame.Detached ();
            }

            _adornerFrame = frame;

            if (_adornerFrame != null)
            {
                var frameElement = (FrameworkElement)_adornerFrame;
                Grid.SetRowSpan (frameElement, 3);
                Grid.SetColumnSpan (frameElement, 3);
                // Inserted at index 0 so it renders beneath the thumbs that follow it in the grid.
                // Zoom and size are then pushed so the new frame starts in sync.
                gridControl.Children.Insert (0, frameElement);
                _adornerFrame.Attached ();
                _adornerFrame.SetZoom (_zoomLevel);
                _adornerFrame.SizeChanged (Width, Height);
            }
        }

        public IAdornerFrame GetAdornerFrame ()
        {
            return _adornerFrame;
        }

        public void SetCursor (ICursor cursor)
        {
            _cursor = cursor;
        }

        /// <summary>
        /// Builds the thumb table. In each resize entry, -1 marks the left or top side, where
        /// dragging toward positive coordinates shrinks the box. In each rotate entry, the
        /// CursorAngle steps by 90° around the corners.
        /// </summary>
        public Adorner()
        {
            InitializeComponent();

            // Example: resize00 is the top-left corner. Dragging it right or down shrinks both
            // width and height.
            _dragData.Add (resize00, new DragData () { CursorAngle = 45, DragType = DragType.Size, WidthChange = -1, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add (resize10, new DragData () { CursorAngle = 135, DragType = DragType.Size, WidthChange = 1, HeightChange = -1, HSignInverse = 1, VSign = 1 });
            _dragData.Add (resize01, new DragData () { CursorAngle = 135, DragType = DragType.Size, WidthChange = -1, HeightChange = 1, HSignInverse = -1, VSign = -1 });
            _dragData.Add (resize11, new DragData () { CursorAngle = 45, DragType = DragType.Size, WidthChange = 1, HeightChange = 1, HSignInverse = 1, VSign = -1 });

            _dragData.Add (resizeTop, new DragData () { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = -1, HSignInverse = -1, VSign = 1 });
            _dragData.Add (resizeBottom, new DragData () { CursorAngle = 90, DragType = DragType.Size, WidthChange = 0, HeightChange = 1, HSignInverse = 1, VSign = -1 });
            _dragData.Add (resizeLeft, new DragData () { CursorAngle = 0, DragType = DragType.Size, WidthChange = -1, HeightChange = 0, HSignInverse = -1, VSign = 1 });
            _dragData.Add (resizeRight, new DragData () { CursorAngle = 0, DragType = DragType.Size, WidthChange = 1, HeightChange = 0, HSignInverse = 1, VSign = -1 });

            _dragData.Add (rotate00, new DragData () { CursorAngle = 0, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = true });
            _dragData.Add (rotate10, new DragData () { CursorAngle = 90, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = true });
            _dragData.Add (rotate01, new DragData () { CursorAngle = 270, DragType = DragType.Rotate, RotateIsLeft = true, RotateIsTop = false });
            _dragData.Add (rotate11, new DragData () { CursorAngle = 180, DragType = DragType.Rotate, RotateIsLeft = false, RotateIsTop = false });

            _dragData.Add (thumbMove, new DragData () { CursorAngle = 0, DragType = DragType.Move});
        }

        /// <summary>
        /// Besides recording the operation, this precomputes the grabbed corner's angular offset
        /// from the current Width and Height. It is redone on every drag start because the offset
        /// depends on the box's aspect ratio.
        /// </summary>
        private void rotate_DragStarted(object sender, DragStartedEventArgs e)
        {
            _currentDragOperation = DragType.Rotate;
            _draggedThumb = (Thumb)sender;

            Point relativeToParent = trRotate.Inverse.Transform (new Point (e.HorizontalOffset - _x,
                                                                            e.VerticalOffset - _y));

            _mousePosRelativeToThis.X = relativeToParent.X;
            _mousePosRelativeToThis.Y = relativeToParent.Y;

            DragData data = _dragData[_draggedThumb];
            data.RotateAdornerAngleRad = GetRotateAdornerAngle(data, Width/2, Height/2);
        }

        private void thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            // Enter and leave events can overlap between adjacent thumbs, so a counter is kept
            // instead of a single flag.
            _overThumbCurrently++;

            Thumb thumb = (Thumb)sender;
            DragData data = _dragData[thumb];

            ShowCursor (data.DragType, e.GetPosition(this), data.CursorAngle);
        }

        private void thumb_MouseLeave(object sender, MouseEventArgs e)
        {
            _overThumbCurrently--;

            // During a drag the operation's cursor stays even after the pointer leaves the thumb.
            // thumb_DragCompleted restores the default later.
            if (_draggedThumb == null)
                ShowDefaultCursor ();
        }

        /// <summary>
        /// Returns the corner's direction from the centre in the same Atan2 convention as the
        /// rotate drag, minus π. Example for a square with half-size h at rest: rotate00 gives
        /// atan2(h,h)-π = -3π/4. The mouse on that corner gives atan2(h,-h) = 3π/4 in
        /// thumb_DragDelta, so the sum is 0 and grabbing the handle causes no jump.
        /// </summary>
        private double GetRotateAdornerAngle (DragData data, double centerX, double centerY)
        {
            double x;
            if (data.RotateIsLeft)
                x = centerX;
            else
                x = -centerX;

            double y;
            if (data.RotateIsTop)
                y = centerY;
            else
                y = -centerY;

            double angle = Math.Atan2 (x, y) - PI;

            return angle;
        }

        private double RadFromDeg (double angle)
        {
            return angle * PI / 180.0;
        }

        private double DegFromRad (double angle)
        {
            return angle * 180.0 / PI;
        }

        private void thumb_MouseMove(object sender, MouseEventArgs e)
        {
            // Tracks the pointer while hovering so the cursor follows it and _lastMousePos stays
            // fresh. No geometry changes here.
            _mousePosRelativeToThis = e.GetPosition(this);

            // The first event after initialization was cleared only seeds the baseline. Computing
            // a delta here would measure from a stale point.
            if (!_lastMousePosInitialized)
            {
                _lastMousePos.X = _mousePosRelativeToThis.X;
                _lastMousePos.Y = _mousePosRelativeToThis.Y;
                _lastMousePosInitialized = true;
                return;
            }

            Point mouseDelta = new Point ();
            mouseDelta.X = _mousePosRelativeToThis.X - _lastMousePos.X;
            mouseDelta.Y = _mousePosRelativeToThis.Y - _lastMousePos.Y;

            UpdateCursorPos (_mousePosRelativeToThis);
            _lastMousePos.X = _mousePosRelativeToThis.X;
            _lastMousePos.Y = _mousePosRelativeToThis.Y;
        }

        private void thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            // Reads the mouse relative to this control, in the same space as _x and _y, because
            // the move case adds deltas to them directly.
            _mousePosRelativeToThis = Mouse.GetPosition(this);

            if (!_lastMousePosInitialized)
            {
                _lastMousePos.X = _mousePosRelativeToThis.X;
                _lastMousePos.Y = _mousePosRelativeToThis.Y;
                _lastMousePosInitialized = true;
                return;
            }

            Point mouseDelta = new Point ();
            mouseDelta.X = _mousePosRelativeToThis.X - _lastMousePos.X;
            mouseDelta.Y = _mousePosRelativeToThis.Y - _lastMousePos.Y;

            UpdateCursorPos (_mousePosRelativeToThis);

            // Each branch updates the transforms, copies the change to the adorned object when
            // present and raises Updated.
            switch (_currentDragOperation)
            {
                case DragType.Move:
                    if (_hasBounds)
                    {
                        // The box is kept fully inside the bounds. Example: bounds 0..200 wide,
                        // Width 50 and a proposed x of 170 give 170+50 > 200, so x becomes 150.
                        // The left-edge test runs first, so it wins when the box is wider than the
                        // bounds.
                        double x = _x + mouseDelta.X;
                        double y = _y + mouseDelta.Y;

                        if (x < _bounds.X)
                            _x = _bounds.X;
                        else if (x + Width > _bounds.Right)
                            _x = _bounds.Right - Width;
                        else
                            _x = x;

                        if (y < _bounds.Y)
                            _y = _bounds.Y;
                        else if (y + Height > _bounds.Bottom)
                            _y = _bounds.Bottom - Height;
                        else
                            _y = y;
                    }
                    else
                    {
                        _x += mouseDelta.X;
                        _y += mouseDelta.Y;
                    }
                    trTranslate.X = _x;
                    trTranslate.Y = _y;

                    if (_adornedObject != null)
                    {
                        _adornedObject.X = _x;
                        _adornedObject.Y = _y;
                    }
                    InvokeUpdated ();
                    break;

                case DragType.Rotate:
                {
                    // The centre is in the same space as the mouse. Atan2 takes the horizontal
                    // offset first, so the angle is measured from the vertical axis. The corner
                    // offset from rotate_DragStarted is added so the box turns relative to the
                    // grabbed handle.
                    double centerX = Width / 2;
                    double centerY = Height / 2;
                    Point worldCenter = new Point (_x + centerX, _y + centerY);

                    DragData data = _dragData [_draggedThumb];
                    _angle = DegFromRad (Math.Atan2 (worldCenter.X - _mousePosRelativeToThis.X,
                                                     worldCenter.Y * (-1) + _mousePosRelativeToThis.Y) + data.RotateAdornerAngleRad);

                    trRotate.Angle = _angle;
                    if (_adornedObject != null)
                    {
                        _adornedObject.Angle = _angle;
                    }
                    // The cursor angle is refreshed as well, because it is the thumb's base angle
                    // plus the box angle.
                    UpdateCursorAngle ();
                    InvokeUpdated ();
                    break;
                }

                case DragType.Size:
                {
                    // Mapping the delta through the inverse rotation expresses it along the box's
                    // own axes, so dragging a rotated edge resizes along that edge.
                    var point2 = trRotate.Inverse.Transform(mouseDelta);
                    DragData data = _dragData[_draggedThumb];
                    double dw = point2.X;
                    double dh = point2.Y;

                    // Doubling the change and shifting by half keeps the centre fixed. Example:
                    // the right edge dragged 10 gives dw 20, Width +20 and _x -10.
                    if (_preserveCenterOnResize)
                    {
                        dw *= data.WidthChange * 2;
                        dh *= data.HeightChange * 2;
                        // Caps shrinking so a dimension reaches 0 instead of going negative.
                        if ((Width + dw) < 0)
                            dw = -Width;
                        if ((Height + dh) < 0)
                            dh = -Height;
                        var dx = dw / 2;
                        var dy = dh / 2;
                        Width += dw;
                        Height += dh;
                        _x -= dx;
                        _y -= dy;

                    }
                    else
                    {
                        dw *= data.WidthChange;
                        dh *= data.HeightChange;
                        if ((Width + dw) < 0)
                            dw = -Width;
                        if ((Height + dh) < 0)
                            dh = -Height;

                        // Half of the size change, rotated back, gives how far the origin must
                        // shift so the opposite edge stays put. Unrotated example: the left edge
                        // dragged +10 gives dw -10 and dx -5. The starting point is (5,0), so
                        // dxDelta is 10: _x grows by 10 and Width shrinks by 10, leaving the right
                        // edge fixed. For the right edge the same drag gives dxDelta 0.
                        var dx = dw/2;
                        var dy = dh/2;

                        Point startingCenter = new Point(data.HSignInverse*dx, data.VSign*dy);
                        var finalCenter = trRotate.Inverse.Transform(startingCenter);

                        var dxDelta = finalCenter.X - dx;
                        var dyDelta = finalCenter.Y + dy;

                        Width += dw;
                        Height += dh;
                        _x += dxDelta;
                        _y -= dyDelta;
                    }

                    // Trims the size to the bounds after the resize. Example: bounds.X 0, _x -5
                    // and Width 50 become _x 0 and Width 45. The right and bottom checks then cut
                    // the far edge to bounds.Right and bounds.Bottom, never below 0.
                    if (_hasBounds)
                    {
                        var dx2 = Width;
                        if (_x < _bounds.X)
                        {
                            dx2 -= _bounds.X - _x;
                            if (dx2 < 0)
                                dx2 = 0;
                            Width = dx2;
                            _x = _bounds.X;
                        }
                        if (_x + Width > _bounds.Right)
                        {
                            dx2 = _bounds.Right - _x;
                            if (dx2 < 0)
                                dx2 = 0;
                            Width = dx2;
                        }

                        var dy2 = Height;
                        if (_y < _bounds.Y)
                        {
                            dy2 -= _bounds.Y - _y;
                            if (dy2 < 0)
                                dy2 = 0;
                            Height = dy2;
                            _y = _bounds.Y;
                        }
                        if (_y + Height > _bounds.Bottom)
                        {
                            dy2 = _bounds.Bottom - _y;
                            if (dy2 < 0)
                                dy2 = 0;
                            Height = dy2;
                        }
                    }
                    trTranslate.X = _x;
                    trTranslate.Y = _y;

                    if (_adornedObject != null)
                    {
                        _adornedObject.X = _x;
                        _adornedObject.Y = _y;
                        _adornedObject.ObjectWidth = Width;
                        _adornedObject.ObjectHeight = Height;
                    }
                    InvokeUpdated ();
                    break;
                }
            }

            _lastMousePos.X = _mousePosRelativeToThis.X;
            _lastMousePos.Y = _mousePosRelativeToThis.Y;
        }

        /// <summary>
        /// Sets the size without a drag and mirrors it to the adorned object. The frame is updated
        /// through gridControl_SizeChanged once layout runs.
        /// </summary>
        public void SetDimensions (double w, double h)
        {
            Width = w;
            Height = h;
            if (_adornedObject != null)
            {
                _adornedObject.ObjectWidth = Width;
                _adornedObject.ObjectHeight = Height;
            }
        }

        /// <summary>
        /// Starts a move without a thumb drag-start event. Clearing the flag makes the next
        /// DragDelta or MouseMove only record the mouse position, so the first step cannot jump.
        /// The null event arguments are fine because thumb_DragStarted ignores them.
        /// </summary>
        public void StartMoveDrag ()
        {
            _lastMousePosInitialized = false;
            thumb_DragStarted (thumbMove, null);
        }

        private void thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            _currentDragOperation = _dragData[(Thumb)sender].DragType;
            _draggedThumb = (Thumb)sender;
        }

        /// <summary>
        /// Ends the operation. The default cursor returns only if the pointer is over no thumb;
        /// otherwise that thumb's cursor stays.
        /// </summary>
        private void thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            _currentDragOperation = DragType.None;
            _draggedThumb = null;

            if (_overThumbCurrently == 0)
                ShowDefaultCursor ();
        }

        /// <summary>
        /// Releasing the left button over the move thumb ends the operation the same way
        /// DragCompleted does.
        /// </summary>
        private void thumbMove_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _currentDragOperation = DragType.None;
            _draggedThumb = null;

            if (_overThumbCurrently == 0)
                ShowDefaultCursor ();
        }

        private void ShowDefaultCursor ()
        {
            _cursor.Show (CursorType.Default);
        }

        /// <summary>
        /// Selects the cursor shape for the operation, then stores the thumb's base angle. The
        /// cursor is rotated by the box angle too. Example: the right edge with CursorAngle 0 on a
        /// box at 30° shows at 30°.
        /// </summary>
        private void ShowCursor (DragType type, Point pos, double angle)
        {
            CursorType cursorType;
            switch (type)
            {
                case DragType.Rotate: cursorType = CursorType.Rotate; break;
                case DragType.Move: cursorType = CursorType.Move; break;
                case DragType.Size: cursorType = CursorType.Size; break;
                case DragType.None: cursorType = CursorType.Default; break;
                // Reached only for a value outside the four enum members.
                default: throw new ArgumentException ("Unknown drag type: " + type);
            }

            _cursor.Show (cursorType);
            _currentCursorData.InitAngle = angle;
            UpdateCursorAngle ();
            UpdateCursorPos (pos);
        }

        private void UpdateCursorAngle ()
        {
            _cursor.SetAngle (_currentCursorData.InitAngle + _angle);
        }

        private Point _posOffset = new Point (0, 0);
        public void SetCursorPosOffset (Point offset)
        {
            _posOffset = offset;
        }

        /// <summary>
        /// The offset from SetCursorPosOffset shifts the position passed to the cursor, for when
        /// the cursor is drawn in a different coordinate space than this control.
        /// </summary>
        private void UpdateCursorPos (Point pos)
        {
            _cursor.SetPos (pos.X + _posOffset.X, pos.Y + _posOffset.Y);
        }

        /// <summary>
        /// Truncates toward zero, then adds 1 when the fraction is at least 0.5. Example: 2.5 gives
        /// 3 and 2.4 gives 2. For -2.7 the fraction is -0.7, so the result is -2.
        /// </summary>
        private int RobustRound (double value)
        {
            int valueInt = (int)value;
            double dcm = value - valueInt;

            if (dcm >= 0.500000)
                return valueInt + 1;
            return valueInt;
        }

        private void thumbMove_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.Delete) && (_adornedObject is AdornedObject))
            {
            }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void UserControl_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount >= 2 && (_adornedObject is AdornedObject))
            {
            }
        }

        private void thumb_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (MouseWheel != null)
                MouseWheel(sender, e);
        }

        /// <summary>
        /// Pushes the new size to the frame and rewrites the object's position and size. This also
        /// covers size changes made by SetDimensions and SetAdornedObject.
        /// </summary>
        private void gridControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_adornerFrame != null)
                _adornerFrame.SizeChanged (Width, Height);
            if (_adornedObject != null)
            {
                _adornedObject.X = _x;
                _adornedObject.Y = _y;
                _adornedObject.ObjectWidth = Width;
                _adornedObject.ObjectHeight = Height;
            }
        }
    }
}
