/*
 * Wraps a FrameworkElement so its rotation, canvas position and size can be read and set as plain
 * numbers, and raises Changed after every write. The base constructor installs a centered
 * RotateTransform, which Angle then drives. X and Y go through the Canvas.Left and Canvas.Top
 * attached properties. The other constructors chain to the base one first, so the transform exists
 * before an initial angle or position is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelnoTix.UIControls.Adorners
{
    public class AdornedObject : IAdornedObject
    {
        /// <summary>
        /// Replaces whatever RenderTransform the element had; Angle reads and writes only this
        /// transform.
        /// </summary>
        private RotateTransform _rotate;
        private FrameworkElement _adornedElement;

        public event EventHandler Changed;

        public FrameworkElement Element
        {
            get { return _adornedElement; }
        }

        public AdornedObject(FrameworkElement element, double angle)
            : this(element)
        {
            this.Angle = angle;
        }

        public AdornedObject(FrameworkElement element, double x, double y, double angle)
            : this(element)
        {
            this.X = x;
            this.Y = y;
            this.Angle = angle;
        }

        public AdornedObject(FrameworkElement element)
        {
            _adornedElement = element;

            // Rotating about the center (0.5, 0.5) keeps the element in place while Angle changes.
            _adornedElement.RenderTransformOrigin = new Point(0.5, 0.5);
            _rotate = new RotateTransform();
            _adornedElement.RenderTransform = _rotate;
        }

        private void TriggerChanged()
        {
            if (Changed != null)
            {
                // The sender is the wrapped element, not this wrapper, and the event args are
                // null.
                Changed(_adornedElement, null);
            }
        }

        public double Angle
        {
            get { return _rotate.Angle; }
            set
            {
                _rotate.Angle = value;
                // Changed is raised even when the new value equals the old one.
                TriggerChanged();
            }
        }

        public double X
        {
            // Canvas.Left defaults to NaN, so X reads NaN until a position has been set.
            get { return (double)_adornedElement.GetValue(Canvas.LeftProperty); }
            set
            {
                _adornedElement.SetValue(Canvas.LeftProperty, value);
                TriggerChanged();
            }
        }

        public double Y
        {
            get { return (double)_adornedElement.GetValue(Canvas.TopProperty); }
            set
            {
                _adornedElement.SetValue(Canvas.TopProperty, value);
                TriggerChanged();
            }
        }

        public double ObjectWidth {
            get { return _adornedElement.Width; }
            set
            {
                _adornedElement.Width = value;
                TriggerChanged();
            }
        }

        public double ObjectHeight {
            get { return _adornedElement.Height; }
            set
            {
                _adornedElement.Height = value;
                TriggerChanged();
            }
        }
    }
}
