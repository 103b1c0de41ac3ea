/*
 * Int-backed flags selecting video metadata fields: common fields, container and video format,
 * resolution and frame rate, audio details, and view and rating counts. Each value is a distinct
 * power of two from 1 to 262144 (2^18), so masks combine with |.
 */
using System;

namespace WelnoTix.Base
{
    /// <summary>
    /// Describes the metadata for a video.
    /// </summary>
    [Flags]
    public enum VideoFields : int
    {
        None = 0,

        // common
        Title = 1,

        Description = 2,

        Size = 4,

        Duration = 8,

        // video 
        MediaContainerType = 16,

        VideoFormat = 32,

        HorizontalResolution = 64,

        VerticalResolution = 128,

        FrameRate = 256,

        // audio        
        AudioFormat = 512,

        AudioSampleRate = 1024,

        AudioSampleSize = 2048,

        AudioChannels = 4096,

        // other
        Author = 8192,
        
        CommentCount = 16384,

        ViewCount = 32768,

        Rating = 65536,

        RatingCount = 131072,

        KeyWords = 262144,
    }
}
