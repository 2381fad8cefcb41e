// Stand-in for the Plugin.Media package (not served here; this machine has no camera or photo album): only the
// members that Nortetec calls. A taken or picked photo is the image file that the setting NORTETEC_PHOTO names;
// while it is unset the user is taken to have cancelled, and no photo comes back.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public bool AllowCropping { get; set; }

        public bool SaveToAlbum { get; set; }

        public string Directory { get; set; }

        public string Name { get; set; }
    }

    public class MediaFile
    {
        readonly string _path;

        public MediaFile(string path)
        {
            _path = path;
        }

        public Stream GetStream() => File.OpenRead(_path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static SettingMedia Current { get; } = new SettingMedia();
    }

    /// <summary>Takes and picks the photo that the setting NORTETEC_PHOTO names.</summary>
    public class SettingMedia
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => PickPhotoAsync();

        public Task<MediaFile> PickPhotoAsync()
        {
            var path = Environment.GetEnvironmentVariable("NORTETEC_PHOTO");
            return Task.FromResult(string.IsNullOrEmpty(path) ? null : new MediaFile(path));
        }
    }
}
