// Stand-in for Xamarin.Forms.Forms.Init, Xamarin.FormsMaps.Init and the Android platform services
// of Xamarin.Forms (Xamarin.Forms.Platform.Android): BeginInvokeOnMainThread, timers and the
// animation ticker post to the main Looper, which the host runs; named sizes are Android's; the
// user store is the app's isolated storage.
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>Registers a renderer for an element type; Forms.Init finds them in the loaded assemblies.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }

    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Context activity, Bundle bundle)
        {
            Device.PlatformServices = new AndroidPlatformServices();
            // The idiom is always Phone here, where Xamarin.Forms' Android Init picks phone or
            // tablet from the device's configuration.
            Device.SetIdiom(TargetIdiom.Phone);
            Device.Info = new AndroidDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, ResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        /// <summary>The screen: 1080 x 1920 pixels at 2.625 pixels a unit, as DisplayMetrics gives.</summary>
        private class AndroidDeviceInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 1920 / ScalingFactor);
            public override double ScalingFactor => 2.625;
        }

        private class ResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        private class AndroidPlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => !Looper.MainLooper.IsCurrentThread;
            /// <summary>
            /// Fixed at Light, where Xamarin.Forms reads the night mode of the Android UI
            /// configuration.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action) => Looper.MainLooper.Post(action);

            public Ticker CreateTicker() => new LooperTicker();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public string GetHash(string input) => GetMD5Hash(input);

            public string GetMD5Hash(string input)
                => string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 12;
                    case NamedSize.Medium: return 14;
                    case NamedSize.Large: return 18;
                    case NamedSize.Body: return 16;
                    case NamedSize.Caption: return 12;
                    case NamedSize.Header: return 96;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Title: return 24;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
                => new HttpClient().GetStreamAsync(uri, cancellationToken);

            public IIsolatedStorageFile GetUserStoreForApplication() => new IsolatedStorage(IsolatedStorageFile.GetUserStoreForApplication());

            /// <summary>
            /// Only writes the URI to standard output, where Xamarin.Forms starts an Android view
            /// intent for it.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine("open " + uri);

            /// <summary>Runs the callback on the main thread after each interval while it returns true.</summary>
            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Task.Delay(interval).ContinueWith(_ => Looper.MainLooper.Post(() =>
                {
                    if (callback())
                    {
                        StartTimer(interval, callback);
                    }
                }));
            }

            public void QuitApplication() { }

            /// <summary>No text is measured here: a line of 8 by 20 per character.</summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                var text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? "";
                return new SizeRequest(new Size(Math.Min(widthConstraint, 8 * text.Length), 20));
            }
        }

        /// <summary>The app's isolated storage (UriImageSource caches downloaded images there).</summary>
        private class IsolatedStorage : IIsolatedStorageFile
        {
            private readonly IsolatedStorageFile _store;

            public IsolatedStorage(IsolatedStorageFile store) => _store = store;

            public Task CreateDirectoryAsync(string path)
            {
                _store.CreateDirectory(path);
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(_store.DirectoryExists(path));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(_store.FileExists(path));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(_store.GetLastWriteTime(path));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(_store.OpenFile(path, mode, access));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(_store.OpenFile(path, mode, access, share));
        }

        private class LooperTicker : Ticker
        {
            private Timer _timer;

            /// <summary>
            /// A thread-pool timer posts a tick every 16 ms to the main Looper, where
            /// Xamarin.Forms' Android ticker is driven by the animation system's frame callbacks.
            /// </summary>
            protected override void EnableTimer()
                => _timer = new Timer(_ => Looper.MainLooper.Post(() => SendSignals()), null, 0, 16);

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}

namespace Xamarin
{
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }

        /// <summary>The map renderer needs no Play Services set-up here.</summary>
        public static void Init(Android.App.Activity activity, Android.OS.Bundle bundle)
        {
            IsInitialized = true;
        }
    }
}
