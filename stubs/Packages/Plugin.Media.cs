// Stand-in for the Plugin.Media package (Xam.Plugin.Media; not served here): own code written from the
// app's calls, not the vendor's. The device's camera and gallery: the photo is the file the host or a
// test hands over (CameraPhoto, GalleryPhoto); nothing handed means the user cancelled (null).
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions { }

    public class PickMediaOptions { }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose() { }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public static class CrossMedia
    {
        public static DeviceMedia Current { get; } = new DeviceMedia();
    }

    public class DeviceMedia
    {
        public bool IsCameraAvailable { get; set; } = true;
        public bool IsTakePhotoSupported { get; set; } = true;
        public bool IsPickPhotoSupported { get; set; } = true;

        /// <summary>Host side: the file the camera "takes" (null: the user cancels).</summary>
        public string CameraPhoto { get; set; }

        /// <summary>Host side: the file the user picks from the gallery (null: the user cancels).</summary>
        public string GalleryPhoto { get; set; }

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            if (!IsCameraAvailable || !IsTakePhotoSupported) throw new NotSupportedException("No camera available.");
            return Task.FromResult(CameraPhoto == null ? null : new MediaFile(CameraPhoto));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            if (!IsPickPhotoSupported) throw new NotSupportedException("Picking a photo is not supported.");
            return Task.FromResult(GalleryPhoto == null ? null : new MediaFile(GalleryPhoto));
        }
    }
}
