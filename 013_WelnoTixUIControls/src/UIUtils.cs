/*
 * Static WPF helpers: force-hiding an element past any Visibility animation, starting and removing
 * named storyboards, searching down the visual tree or up the logical tree by type, clearing focus
 * rectangles across a visual subtree, and adding or updating a scale or rotate transform inside an
 * element's RenderTransform, wrapping an existing transform in a TransformGroup when needed.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;

namespace WelnoTix.UIControls
{
    public static  class  UIUtils
    {

        public static void ForceHideElement(FrameworkElement fe, bool bCollapse)
        {
            // Passing null clears any animation on Visibility; without this, a running animation
            // would keep overriding the local value set next.
            fe.BeginAnimation(FrameworkElement.VisibilityProperty, null);
            // Collapsed frees the layout slot, while Hidden keeps the space reserved.
            fe.Visibility = bCollapse?Visibility.Collapsed:Visibility.Hidden;
        }

        public static void BeginStoryBoard(string storyName, FrameworkElement uie)
        {
            // FindResource looks the key up in the element's resources, then its ancestors and the
            // application; the cast requires the resource to be a Storyboard.
            Storyboard story = (Storyboard)uie.FindResource(storyName);
            if (story != null)
            {
                // The element is the containing object, so targets resolve in its name scope and
                // RemoveStoryBoard can later remove these clocks through the same element.
                story.Begin(uie);
            }
        }

        public static void RemoveStoryBoard(string storyName, FrameworkElement uie)
        {
            Storyboard story = (Storyboard)uie.FindResource(storyName);
            if (story != null)
            {
                story.Remove(uie);
            }
        }

        /// <summary>
        /// Depth-first, pre-order: each child is tested before its own descendants and before later
        /// siblings, so the first match in that order wins. obj itself is never tested, and null is
        /// returned when nothing matches.
        /// </summary>
        public static childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Clears FocusVisualStyle on obj and then recursively on every visual descendant, so no
        /// element in the subtree draws a keyboard focus rectangle.
        /// </summary>
        public static void SetNullFocusVisualStyleToVisualTree(DependencyObject obj)
        {
            FrameworkContentElement fcBlock = obj as FrameworkContentElement;
            if (fcBlock != null)
                fcBlock.FocusVisualStyle = null;
            
            FrameworkElement fBlock = obj as FrameworkElement;
            if (fBlock != null)
                fBlock.FocusVisualStyle = null;

            
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null)
                    SetNullFocusVisualStyleToVisualTree(child);
                
            }
        }

        /// <summary>
        /// Walks up through logical parents (Parent), starting with fe itself; returns null once a
        /// parent is missing or is not a FrameworkElement.
        /// </summary>
        public static parentClass FindParentOfType<parentClass>(FrameworkElement fe) where parentClass : FrameworkElement
        {
            while (fe != null)
            {
                if (fe is parentClass)
                    return (parentClass)fe;

                fe = fe.Parent as FrameworkElement;
            }

            return null;
        }

        /// <summary>
        /// Same logical-parent walk as FindParentOfType, looking for the nearest IWelnoTixHost,
        /// starting with fe itself; null when none is found.
        /// </summary>
        public static IWelnoTixHost GetHost(this FrameworkElement fe)
        {
            while (fe != null)
            {
                if (fe is IWelnoTixHost)
                    return fe as IWelnoTixHost;
                else
                    fe = fe.Parent as FrameworkElement;
            }

            return null;
        }


        public static void SetScaleTransform(this UIElement uie, double xs, double ys, double cx, double cy, bool bInsFirst)
        {
            ScaleTransform ft = WelnoTix.Base.Utils.GetTransform<ScaleTransform>(uie.RenderTransform);
            if (ft == null)
            {
                ft = new ScaleTransform();
                // A new ScaleTransform starts at 1, so NaN gives -1 and mirrors that axis; the
                // update branch below assigns xs and ys as given.
                ft.ScaleX = double.IsNaN(xs) ? -ft.ScaleX : xs;
                ft.ScaleY = double.IsNaN(ys) ? -ft.ScaleY : ys;

                // cx and cy are relative (0 to 1), so they set RenderTransformOrigin and the
                // transform's own pixel center stays 0. For example, 0.5 scales about the middle.
                uie.RenderTransformOrigin = new Point(cx, cy);

                // A missing RenderTransform is replaced by the new scale, an existing
                // TransformGroup gains it, and a single transform is wrapped with it in a new
                // group. TransformGroup applies children in order, so bInsFirst puts the scale at
                // index 0 to apply first. Example: an existing rotate R gives [scale, R] with
                // bInsFirst, else [R, scale].
                if (uie.RenderTransform == null)
                {
                    uie.RenderTransform = ft;
                }
                else if (uie.RenderTransform is TransformGroup)
                {
                    TransformGroup tg = uie.RenderTransform as TransformGroup;
                    if (bInsFirst)
                        tg.Children.Insert(0, ft);
                    else
                        tg.Children.Add(ft);

                }
                else
                {
                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(uie.RenderTransform);
                    if (bInsFirst)
                        tg.Children.Insert(0, ft);
                    else
                        tg.Children.Add(ft);
                    uie.RenderTransform = tg;
                }
            }
            else
            {
                // Updates the existing transform in place; its position in any group stays the
                // same, so bInsFirst has no effect here.
                ft.ScaleX = xs;
                ft.ScaleY = ys;
                uie.RenderTransformOrigin = new Point(cx, cy);
            }
        }


        /// <summary>
        /// Works like SetScaleTransform, but cx and cy set CenterX and CenterY in pixels and
        /// RenderTransformOrigin is left unchanged. Example: turning a 100 by 50 element about its
        /// middle needs cx 50 and cy 25.
        /// </summary>
        public static void SetRotateTransform(UIElement uie, double theta, double cx, double cy, bool bInsFirst)
        {
            RotateTransform ft = WelnoTix.Base.Utils.GetTransform<RotateTransform>(uie.RenderTransform);
            if (ft == null)
            {
                ft = new RotateTransform();
                ft.Angle = theta;
                ft.CenterX = cx;
                ft.CenterY = cy;

                if (uie.RenderTransform == null)
                {
                    uie.RenderTransform = ft;
                }
                else if (uie.RenderTransform is TransformGroup)
                {
                    TransformGroup tg = uie.RenderTransform as TransformGroup;
                    if (bInsFirst)
                        tg.Children.Insert(0, ft);
                    else
                        tg.Children.Add(ft);

                }
                else
                {
                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(uie.RenderTransform);
                    if (bInsFirst)
                        tg.Children.Insert(0, ft);
                    else
                        tg.Children.Add(ft);
                    uie.RenderTransform = tg;
                }
            }
            else
            {
                // Updates the existing rotation in place, keeping its slot in any group.
                ft.Angle = theta;
                ft.CenterX = cx;
                ft.CenterY = cy;
            }
        }


    }
}
