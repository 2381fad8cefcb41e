// Stand-in for Android.Content and Android.Content.Res (Mono.Android): Context, the app's
// resources (drawables are found by their id in the app's Resource class, as aapt's table would,
// under Resources/drawable beside the program) and the display metrics of a 1080x1920 phone.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Util;

namespace Android.Content
{
    public class Context
    {
        private Res.Resources _resources;

        /// <summary>The resources of the app package this context belongs to.</summary>
        public Res.Resources Resources => _resources ??= new Res.Resources(GetType().Assembly);
    }

    public class ClipData
    {
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        private readonly Assembly _package;

        public Resources(Assembly package)
        {
            _package = package;
        }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920 };

        /// <summary>The file of a drawable id: Resources/drawable/NAME.png for the constant NAME in Resource.Drawable.</summary>
        public Stream OpenRawResource(int id)
        {
            var name = _package.GetTypes().Where(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name;
            if (name == null)
            {
                throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            }
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", name + ".png"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }
}
