/*
 * Declares three placement contracts for effects: a centre point, a point with radius and edge
 * softness held as doubles, and an integer rectangle given by X, Y, Width and Height.
 */
using System.Windows;
using System.Windows.Media.Effects;
using WelnoTix.Imaging;

namespace WelnoTix.PhotoEffects
{
    public interface ICenteredEffect
    {
        double CenterX { get; set; }
        double CenterY { get; set; }
    }

    public interface IPointEffect
    {
        double X { get; set; }
        double Y { get; set; }
        double Radius { get; set; }
        double EdgeSoftness { get; set; }
    }

    public interface IRectSelectEffect
    {
        int X { get; set; }
        int Y { get; set; }
        int Height { get; set; }
        int Width { get; set; }
    }
}
