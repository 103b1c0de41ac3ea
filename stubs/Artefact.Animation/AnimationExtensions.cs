// Stand-in for the outside tweening library Artefact.Animation: the UIElement extensions that
// the callers use. It plays no animation: each call sets the end values at once, so the
// duration, easing and delay arguments are taken and not used.

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Artefact.Animation
{
    public static class AnimationExtensions
    {
        /// <summary>
        /// Sets the opacity; an element at 0 is hidden and keeps its layout space.
        /// </summary>
        public static void AutoAlphaTo(this UIElement element, double alpha, double seconds, PercentHandler ease = null, double delay = 0)
        {
            SetAlpha(element, alpha, Visibility.Hidden);
        }

        /// <summary>
        /// Sets the opacity; an element at 0 is collapsed and leaves the layout.
        /// </summary>
        public static void AutoAlphaCollapsedTo(this UIElement element, double alpha, double seconds = 0, PercentHandler ease = null, double delay = 0)
        {
            SetAlpha(element, alpha, Visibility.Collapsed);
        }

        /// <summary>
        /// Sets the scale of the element's ScaleTransform, adding one to its render transform when
        /// it has none.
        /// </summary>
        public static void ScaleTo(this UIElement element, double scaleX, double scaleY, double seconds, PercentHandler ease = null, double delay = 0)
        {
            Transform transform = element.RenderTransform;
            if (transform == null || transform == Transform.Identity)
            {
                transform = new ScaleTransform();
                element.RenderTransform = transform;
            }
            else if (transform.IsFrozen)
            {
                transform = transform.Clone();
                element.RenderTransform = transform;
            }

            ScaleTransform scale = transform as ScaleTransform;
            if (scale == null)
            {
                TransformGroup group = transform as TransformGroup;
                if (group != null)
                {
                    foreach (Transform child in group.Children)
                    {
                        if (child is ScaleTransform)
                            scale = (ScaleTransform)child;
                    }
                }
                if (scale == null)
                {
                    scale = new ScaleTransform();
                    if (group == null)
                    {
                        group = new TransformGroup();
                        group.Children.Add(transform);
                        element.RenderTransform = group;
                    }
                    group.Children.Add(scale);
                }
            }

            scale.ScaleX = scaleX;
            scale.ScaleY = scaleY;
        }

        /// <summary>
        /// Moves the element to the given position in its Canvas.
        /// </summary>
        public static void SlideTo(this UIElement element, double x, double y)
        {
            Canvas.SetLeft(element, x);
            Canvas.SetTop(element, y);
        }

        private static void SetAlpha(UIElement element, double alpha, Visibility hiddenState)
        {
            // A running animation would hold the old values over the local ones.
            element.BeginAnimation(UIElement.OpacityProperty, null);
            element.BeginAnimation(UIElement.VisibilityProperty, null);
            element.Opacity = alpha;
            element.Visibility = alpha > 0 ? Visibility.Visible : hiddenState;
        }
    }
}
