// Test set-up (not a stand-in): Xamarin.Forms on net10.0 has no platform, so Device.PlatformServices gets this
// minimal one, and ISQLite (the Android part's SQLite class) opens the app's databases in a temporary folder.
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
    class TestPlatform : IPlatformServices
    {
        static readonly object Gate = new object();
        static bool _started;

        public static void Init()
        {
            lock (Gate)
            {
                if (_started) return;
                _started = true;
                Device.PlatformServices = new TestPlatform();
                DependencyService.Register<ISQLite, TemporarySQLite>();
                Data.Database.GetInstance().SaveLanguage("en-GB");
            }
        }

        public bool IsInvokeRequired => false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public void BeginInvokeOnMainThread(Action action) => action();
        public Ticker CreateTicker() => throw new NotSupportedException();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(input)));
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
        public void OpenUriAction(Uri uri) => throw new NotSupportedException();
        public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
    }

    public class TemporarySQLite : ISQLite
    {
        static readonly string Folder = Directory.CreateTempSubdirectory("nortetec-tests").FullName;

        public SQLiteConnection GetConnection() => new SQLiteConnection(Path.Combine(Folder, "NORTETEC.db3"), false);
        public SQLiteConnection GetChargingStationConnection() => new SQLiteConnection(Path.Combine(Folder, "NORTETEC_CHARGINGSTATIONS.db3"), false);
        public SQLiteConnection GetSearchDBConnection() => new SQLiteConnection(Path.Combine(Folder, "NORTETEC_SEARCHDB.db3"), false);
    }
}
