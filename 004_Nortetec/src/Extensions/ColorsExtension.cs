/*
 * XAML markup extension that resolves Key to the value of the same-named property on the Colors
 * type. It falls back to Color.Transparent when Key is unset or matches no property.
 */
using System;
using System.Reflection;
using static Nortetec.Config;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Extensions
{
    [ContentProperty("Key")]
    public class ColorsExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
            {
                return Color.Transparent;
            }

            var properties = typeof(Colors).GetRuntimeProperties();
            foreach (PropertyInfo prop in properties)
            {
                if (prop.Name.Equals(Key))
                {
                    // The target is null, so only a static property can be read here.
                    return prop.GetValue(null);
                }
            }
            return Color.Transparent;
        }
    }
}
