// Stand-in for the Plugin.ImageEdit package (not served here): own code written from the app's calls,
// not the vendor's. Real image work, handed on to SkiaSharp: decode, resize (in place, as the plugin
// does), encode as JPEG or PNG. The executable brings SkiaSharp's native library.
using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace Plugin.ImageEdit.Abstractions
{
    public interface IEditableImage : IDisposable
    {
        int Width { get; }
        int Height { get; }

        /// <summary>Resizes this image and returns it. A side given as 0 keeps the aspect ratio; both 0 change nothing.</summary>
        IEditableImage Resize(int width = 0, int height = 0);

        byte[] ToJpeg(int quality = 90);
        byte[] ToPng();
    }
}

namespace Plugin.ImageEdit
{
    using Plugin.ImageEdit.Abstractions;

    public static class CrossImageEdit
    {
        public static ImageEdit Current { get; } = new ImageEdit();
    }

    public class ImageEdit
    {
        public Task<IEditableImage> CreateImageAsync(byte[] imageArray)
        {
            if (imageArray == null) throw new ArgumentNullException(nameof(imageArray));
            var bitmap = SKBitmap.Decode(imageArray) ?? throw new ArgumentException("The bytes are not an image that can be decoded.", nameof(imageArray));
            return Task.FromResult<IEditableImage>(new SkiaEditableImage(bitmap));
        }
    }

    public class SkiaEditableImage : IEditableImage
    {
        SKBitmap bitmap;

        public SkiaEditableImage(SKBitmap bitmap) { this.bitmap = bitmap; }

        public int Width => bitmap.Width;
        public int Height => bitmap.Height;

        public IEditableImage Resize(int width = 0, int height = 0)
        {
            if (width < 0 || height < 0) throw new ArgumentOutOfRangeException(width < 0 ? nameof(width) : nameof(height));
            if (width == 0 && height == 0) return this;
            if (width == 0) width = Math.Max(1, (int)Math.Round((double)bitmap.Width * height / bitmap.Height));
            if (height == 0) height = Math.Max(1, (int)Math.Round((double)bitmap.Height * width / bitmap.Width));
            if (width == bitmap.Width && height == bitmap.Height) return this;

            var resized = bitmap.Resize(bitmap.Info.WithSize(width, height), new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.Linear))
                ?? throw new InvalidOperationException("The image could not be resized.");
            bitmap.Dispose();
            bitmap = resized;
            return this;
        }

        public byte[] ToJpeg(int quality = 90) => Encode(SKEncodedImageFormat.Jpeg, quality);

        public byte[] ToPng() => Encode(SKEncodedImageFormat.Png, 100);

        byte[] Encode(SKEncodedImageFormat format, int quality)
        {
            using (var image = SKImage.FromBitmap(bitmap))
            using (var data = image.Encode(format, quality))
            {
                if (data == null) throw new InvalidOperationException("The image could not be encoded as " + format + ".");
                return data.ToArray();
            }
        }

        public void Dispose() => bitmap.Dispose();
    }
}
