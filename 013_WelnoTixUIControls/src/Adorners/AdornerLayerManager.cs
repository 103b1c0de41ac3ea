/*
 * Declares the adorner contracts: ICursor shows a cursor of a given CursorType and sets its size,
 * position, angle and zoom, while IAdornerFrame is told of attach, detach, zoom and size changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace WelnoTix.UIControls.Adorners
{
	public interface ICursor
	{
		void Show(CursorType type);
		void SetSize(double width, double height);
		void SetPos(double x, double y);
		void SetAngle(double angleDegrees);
		double Zoom { get; set; }
	}

	public interface IAdornerFrame
	{
		void Attached();
		void Detached();
		void SetZoom(double newZoomLevel);
		void SizeChanged(double newWidth, double newHeight);
	}

	public enum CursorType
	{ None, Default, SystemArrow, SystemEraser, SystemHand, SystemIBeam, SystemSizeNS,
      SystemSizeWE, SystemStylus, SystemWait, Size, Rotate, Move, Brush, SelectionBrush, Crosshair, MarkerSelect }
}
