using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;

using WelnoTix.Base;
using WelnoTix.Imaging;

namespace Amazifier
{
    /// <summary>
    /// The editing engine as the photo editor sees it: the photo and its bitmaps, and the edits
    /// that change them. PhotoEditEngine is the one implementation.
    /// </summary>
    public interface IPhotoEditEngine : INotifyPropertyChanged
    {
        IPhoto CurrentPhoto { get; }
        PixBitmap Original { get; }
        PixBitmap WorkingCopy { get; }
        Boolean SavePending { get; }
        String ImageTitle { get; }
        Double PhotoWidth { get; }
        Double PhotoHeight { get; }
        Double PhotoAspect { get; }

        void SaveFile(Boolean copyMetaData);
        void Undo();
        void Redo();
        void Cancel();
        void ApplyFromImage(BitmapSource src, string actionName, string desc);
        void RenderAndApply(FrameworkElement fe, string actionName, string desc);
    }
}
