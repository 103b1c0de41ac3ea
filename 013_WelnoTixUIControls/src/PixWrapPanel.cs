/*
 * Provides a WrapPanel subclass that adds no behavior of its own.
 */
using System.Windows;
using System.Windows.Controls;


namespace WelnoTix.UIControls
{
    public class PixWrapPanel : WrapPanel
    {
        public PixWrapPanel() : base() { }

    };
}
