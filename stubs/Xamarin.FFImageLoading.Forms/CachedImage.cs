// Stands in for Xamarin.FFImageLoading.Forms: an image view that loads its source into a cache and reports the image's real size.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using SkiaSharp;
using Xamarin.Forms;

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All }
}

namespace FFImageLoading.Work
{
    public class ImageInformation
    {
        public int OriginalWidth { get; internal set; }
        public int OriginalHeight { get; internal set; }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public static ImageService Instance { get; } = new ImageService();

        internal ConcurrentDictionary<string, byte[]> Cache { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>
        /// Clears the whole cache whatever cacheType is given, unlike FFImageLoading, which clears
        /// only the cache named.
        /// </summary>
        public Task InvalidateCacheAsync(CacheType cacheType)
        {
            Cache.Clear();
            return Task.CompletedTask;
        }

        internal async Task<byte[]> LoadAsync(ImageSource source)
        {
            var key = source.ToString();
            if (Cache.TryGetValue(key, out var bytes))
                return bytes;
            bytes = source is UriImageSource uri ? await Client.GetByteArrayAsync(uri.Uri) : await File.ReadAllBytesAsync(((FileImageSource)source).File);
            Cache[key] = bytes;
            return bytes;
        }
    }
}

namespace FFImageLoading.Forms
{
    public class CachedImageEvents
    {
        public class SuccessEventArgs : EventArgs
        {
            public SuccessEventArgs(ImageInformation imageInformation)
            {
                ImageInformation = imageInformation;
            }

            public ImageInformation ImageInformation { get; }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; }
        }
    }

    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage), null, propertyChanged: (b, o, n) => _ = ((CachedImage)b).LoadAsync((ImageSource)n));
        public static readonly BindableProperty AspectProperty = BindableProperty.Create(nameof(Aspect), typeof(Aspect), typeof(CachedImage));
        public static readonly BindableProperty LoadingPlaceholderProperty = BindableProperty.Create(nameof(LoadingPlaceholder), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty ErrorPlaceholderProperty = BindableProperty.Create(nameof(ErrorPlaceholder), typeof(ImageSource), typeof(CachedImage));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }

        public event EventHandler<CachedImageEvents.SuccessEventArgs> Success;
        public event EventHandler<CachedImageEvents.ErrorEventArgs> Error;

        /// <summary>
        /// The image is only decoded with SKCodec to report its size through Success or a failure
        /// through Error; nothing is drawn, and Aspect and both placeholders are never used, unlike
        /// FFImageLoading, which shows the image and its placeholders.
        /// </summary>
        async Task LoadAsync(ImageSource source)
        {
            if (source == null)
                return;
            try
            {
                var bytes = await ImageService.Instance.LoadAsync(source);
                using var codec = SKCodec.Create(new MemoryStream(bytes)) ?? throw new InvalidDataException("Not an image: " + source);
                var information = new ImageInformation { OriginalWidth = codec.Info.Width, OriginalHeight = codec.Info.Height };
                Device.BeginInvokeOnMainThread(() => Success?.Invoke(this, new CachedImageEvents.SuccessEventArgs(information)));
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() => Error?.Invoke(this, new CachedImageEvents.ErrorEventArgs(ex)));
            }
        }
    }
}
