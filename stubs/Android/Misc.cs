// Stand-in for Android.Runtime, Android.Text, Android.Media (Mono.Android) and Java.Util.Locale:
// 005 names these namespaces; the locale is the process's culture in Java's form (en_GB).
using System.Globalization;

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>The ids are final here; there is no library resource to renumber.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Text
{
    public enum InputTypes
    {
        ClassText = 1
    }
}

namespace Android.Media
{
    public class ExifInterface
    {
    }
}

namespace Java.Util
{
    public class Locale
    {
        private readonly string _name;

        private Locale(string name)
        {
            _name = name;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Replace("-", "_"));

        public override string ToString() => _name;
    }
}
