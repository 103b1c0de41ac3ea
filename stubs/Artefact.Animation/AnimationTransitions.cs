// Stand-in for the outside tweening library Artefact.Animation: the easing curves that the
// callers hand to the animation extensions.

namespace Artefact.Animation
{
    /// <summary>
    /// Maps the elapsed fraction of an animation (0 to 1) to the eased fraction of the change.
    /// </summary>
    public delegate double PercentHandler(double percent);

    public static class AnimationTransitions
    {
        public static double CubicEaseIn(double percent)
        {
            return percent * percent * percent;
        }

        /// <summary>
        /// A bounce that settles at the start, mirrored from the bounce that settles at the end.
        /// </summary>
        public static double BounceEaseIn(double percent)
        {
            return 1 - BounceEaseOut(1 - percent);
        }

        private static double BounceEaseOut(double p)
        {
            if (p < 1 / 2.75)
                return 7.5625 * p * p;
            if (p < 2 / 2.75)
                return 7.5625 * (p -= 1.5 / 2.75) * p + 0.75;
            if (p < 2.5 / 2.75)
                return 7.5625 * (p -= 2.25 / 2.75) * p + 0.9375;
            return 7.5625 * (p -= 2.625 / 2.75) * p + 0.984375;
        }
    }
}
