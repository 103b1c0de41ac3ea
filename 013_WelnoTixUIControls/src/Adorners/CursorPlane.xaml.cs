/*
 * Shows one cursor at a time, either as a standard WPF cursor set on an outside element or as one
 * of several vector shapes in this control that callers then move, turn and scale. Show picks the
 * cursor and keeps the chosen shape's transforms, so SetPos and SetAngle act only on the shape
 * picked last. Zoom rescales the size, rotate and move shapes. SetSystemCursorElement must be
 * called before the first Show, because Show writes the system cursor onto that element.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace WelnoTix.UIControls.Adorners
{
	public partial class CursorPlane : UserControl, ICursor
	{
		#region Class Members
		private FrameworkElement _currentCursor = null;
		private RotateTransform _rotate = null;
		private TranslateTransform _translate = null;
		private CursorType _currentCursorType;
		private double _zoomLevel = 1.0;
		/// <summary>
		/// Lets the first Show run even when its type equals the default value already held in
		/// _currentCursorType.
		/// </summary>
		private bool _cursorSetOnce = false;
		private double _currentWidth = 1;
		private double _currentHeight = 1;
		private FrameworkElement _systemCursorElement;

		#endregion

		#region Constructor
		public CursorPlane()
		{
			InitializeComponent();

		}
		#endregion

		#region ICursor Members

		public void SetSystemCursorElement(FrameworkElement element)
		{
			_systemCursorElement = element;
		}

		public void Show(CursorType type)
		{
			if (_currentCursorType == type && _cursorSetOnce)
				return;
			_cursorSetOnce = true;


			if (_currentCursor != null)
				_currentCursor.Visibility = Visibility.Hidden;

			// Cleared so that after a system cursor is chosen, SetPos and SetAngle do nothing
			// until a shape is shown again.
			_currentCursor = null;
			_translate = null;
			_rotate = null;

			_currentCursorType = type;

			// Shape cases leave this as None, which hides the system pointer so only the drawn
			// shape is seen.
			System.Windows.Input.Cursor csr = System.Windows.Input.Cursors.None;

			switch (type)
			{
				case CursorType.None:
					csr = System.Windows.Input.Cursors.None;
					break;
				case CursorType.Default:
				case CursorType.SystemArrow:
					csr = System.Windows.Input.Cursors.Arrow;
					break;
				case CursorType.SystemHand:
					csr = System.Windows.Input.Cursors.Hand;
					break;
				case CursorType.SystemIBeam:
					csr = System.Windows.Input.Cursors.IBeam;
					break;
				case CursorType.SystemSizeNS:
					csr = System.Windows.Input.Cursors.SizeNS;
					break;
				case CursorType.SystemSizeWE:
					csr = System.Windows.Input.Cursors.SizeWE;
					break;
				case CursorType.SystemWait:
					csr = System.Windows.Input.Cursors.Wait;
					break;
				case CursorType.SystemStylus:
					csr = System.Windows.Input.Cursors.Pen;
					break;
				case CursorType.SystemEraser:
					// WPF has no eraser among its standard cursors; the crosshair marks the spot.
					csr = System.Windows.Input.Cursors.Cross;
					break;
				case CursorType.Size:
					_currentCursor = pathSize;
					_translate = pathSizeTranslate;
					_rotate = pathSizeRotate;
					break;
				case CursorType.Rotate:
					_currentCursor = pathRotate;
					_translate = pathRotateTranslate;
					_rotate = pathRotateRotate;

					break;

				// Move and the cases below set no rotate transform, so SetAngle ignores them.
				case CursorType.Move:
					_currentCursor = pathMove;
					_translate = pathMoveTranslate;
					break;

				case CursorType.Brush:
					_currentCursor = paneBrush;
					_translate = pathBrushTranslate;
					break;
				case CursorType.SelectionBrush:
					_currentCursor = paneSelectionBrush;
					_translate = pathSelectionBrushTranslate;
					break;
				case CursorType.Crosshair:
					_currentCursor = pathCrosshair;
					_translate = pathCrosshairTranslate;
					break;
				case CursorType.MarkerSelect:
					_currentCursor = paneMarkerSelect;
					_translate = paneMarkerSelectTranslate;
					break;
				default:
					throw new ArgumentException("Unknown cursor type: " + type);
			}
			if (_currentCursor != null)
				_currentCursor.Visibility = Visibility.Visible;
			_systemCursorElement.Cursor = csr;
		}

		public void SetSize(double width, double height)
		{
			_currentWidth = width;
			_currentHeight = height;
			UpdateSize();
		}

		public double Zoom
		{
			set
			{
				// Stores the reciprocal so that the shapes keep their on-screen size under zoom,
				// e.g. a value of 2 stores 0.5. The getter returns this stored reciprocal, not the
				// value that was set.
				_zoomLevel = 1.0 / value;
				UpdateSize();
			}
			get
			{
				return _zoomLevel;
			}
		}
		/// <summary>
		/// Only the rotate, move and size shapes are scaled here. The brush, selection brush,
		/// crosshair and marker shapes keep their size.
		/// </summary>
		private void UpdateSize()
		{
			pathRotateScale.ScaleX = _zoomLevel;
			pathRotateScale.ScaleY = _zoomLevel;

			pathMoveScale.ScaleX = _zoomLevel;
			pathMoveScale.ScaleY = _zoomLevel;

			pathSizeScale.ScaleX = _zoomLevel;
			pathSizeScale.ScaleY = _zoomLevel;
		}

		public void SetPos(double x, double y)
		{
			if (_translate == null)
				return;

			_translate.X = x;
			_translate.Y = y;
		}

		public void SetAngle(double angleDegrees)
		{
			if (_rotate == null)
				return;
			_rotate.Angle = angleDegrees;
		}

		#endregion
	}
}
