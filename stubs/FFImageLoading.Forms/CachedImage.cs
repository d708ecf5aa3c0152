// Stand-in for the FFImageLoading.Forms package (not served here): an image view that keeps its source and the settings the app gives it.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>
    /// This stub loads nothing and never raises Error, whereas FFImageLoading's CachedImage
    /// fetches, caches and draws the source and raises Error when loading fails.
    /// </summary>
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage), Aspect.AspectFit);

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }

        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }

        public bool DownsampleToViewSize { get; set; }
        public double DownsampleHeight { get; set; }
        public double DownsampleWidth { get; set; }

        public List<Work.ITransformation> Transformations { get; set; } = new List<Work.ITransformation>();

        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;
    }

    public static class CachedImageEvents
    {
        public class ErrorEventArgs : EventArgs
        {
            public Exception Exception { get; set; }
        }
    }
}
