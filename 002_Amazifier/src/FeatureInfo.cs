/*
 * Immutable holder of a feature's title, description and image address.
 */
using System;

namespace Amazifier
{
    public class FeatureInfo
    {
        string title, desc, imgSrc;
        public FeatureInfo(string ttl, string dsc, string img)
        {
            title = ttl;
            desc = dsc;
            imgSrc = img;
        }

        /// <summary>
        /// Builds a new Uri on every read, so a null or relative imgSrc throws here rather than in
        /// the constructor.
        /// </summary>
        public Uri ImageSrc { get { return new Uri(imgSrc); } }
        public string Title { get { return title; } }
        public string Description { get { return desc; } }
    }
}
