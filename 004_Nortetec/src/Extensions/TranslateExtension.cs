/*
 * XAML markup extension that uses Text as a key into the AppResources string table embedded in
 * this assembly. It translates for the culture Localize reports when the extension is created, and
 * returns Text unchanged when no string is found.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Globalization;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

 namespace Nortetec.Extensions
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly CultureInfo cultureInfo;
        const string ResourceId = "Nortetec.Resources.AppResources";

        public TranslateExtension()
        {
            cultureInfo = Localize.GetCultureInfo();
        }
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // An unset Text yields an empty string rather than null.
            if (Text == null)
                return "";

            ResourceManager resmgr = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);

            var translation = resmgr.GetString(Text, cultureInfo);
            if (translation == null)
            {
                translation = Text;
            }
            return translation;
        }

    }
}
