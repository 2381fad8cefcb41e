/*
 * Prepares Xamarin.Forms to run off a device. Init runs the Lazy once, which sets the platform
 * services and registers one SQLite service before any page or DependencyService lookup. Lazy's
 * default mode is thread-safe, so parallel Init calls still register only once.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Nortetec.Interfaces;
using SQLite;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Nortetec.Tests
{
    /// <summary>
    /// What the platform head does before the app runs: Device.PlatformServices (DependencyService needs it) and
    /// the ISQLite service, here on files in a fresh temporary folder.
    /// </summary>
    static class TestPlatform
    {
        static readonly Lazy<bool> Done = new Lazy<bool>(() =>
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.RegisterSingleton<ISQLite>(new TempSQLite());
            return true;
        });

        public static void Init() => _ = Done.Value;

        class TempSQLite : ISQLite
        {
            /// <summary>
            /// Created once per instance, and only one instance is registered, so every connection
            /// in the test run lands in the same fresh folder.
            /// </summary>
            readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nortetec-tests-" + Guid.NewGuid())).FullName;

            /// <summary>
            /// Each call returns a new connection to the same file.
            /// </summary>
            public SQLiteConnection GetConnection() => new SQLiteConnection(Path.Combine(_folder, "Nortetec.db3"));

            public SQLiteConnection GetChargingStationConnection() => new SQLiteConnection(Path.Combine(_folder, "ChargingStations.db3"));

            public SQLiteConnection GetSearchDBConnection() => new SQLiteConnection(Path.Combine(_folder, "Search.db3"));
        }

        class PlatformServices : IPlatformServices
        {
            /// <summary>
            /// No invoke is required, and BeginInvokeOnMainThread runs the action at once, so
            /// main-thread work runs inline on the caller's thread.
            /// </summary>
            public bool IsInvokeRequired => false;

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public string RuntimePlatform => "Test";

            public void BeginInvokeOnMainThread(Action action) => action();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            /// <summary>
            /// Timers, hashing, streams, isolated storage, opening URIs and quitting are
            /// unsupported and throw NotSupportedException when called.
            /// </summary>
            public Ticker CreateTicker() => throw new NotSupportedException();

            public string GetHash(string input) => throw new NotSupportedException();

            public string GetMD5Hash(string input) => throw new NotSupportedException();

            /// <summary>
            /// Every named font size is 14, whatever the element or size.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

            public Color GetNamedColor(string name) => Color.Default;

            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();

            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

            public void OpenUriAction(Uri uri) => throw new NotSupportedException();

            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();

            public void QuitApplication() => throw new NotSupportedException();

            /// <summary>
            /// Native sizes come back as an empty request, so measured views get zero size.
            /// </summary>
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
        }
    }
}
