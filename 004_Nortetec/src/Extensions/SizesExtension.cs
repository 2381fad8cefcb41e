/*
 * XAML markup extension that looks Key up among the properties of the Sizes type by exact,
 * case-sensitive name and returns that property's value. It returns a boxed integer 0 when Key is
 * unset or unmatched.
 */
using System;
using System.Reflection;
using static Nortetec.Config;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Extensions
{
    [ContentProperty("Key")]
    public class SizesExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
            {
                return 0;
            }

            var properties = typeof(Sizes).GetRuntimeProperties();
            foreach (PropertyInfo prop in properties)
            {
                if (prop.Name.Equals(Key))
                {
                    return prop.GetValue(null);
                }
            }
            return 0;
        }
    }
}
