/*
 * Bindable holder for the list of languages shown to the user, with a count that is 0 when no list
 * is set.
 */
using System.Collections.ObjectModel;

using Nortetec.Enums;

using Xamarin.Forms;

namespace Nortetec.Models.Gui
{
    public class LanguageWrapper : BindableObject
    {
        public static readonly BindableProperty LanguagesProperty = BindableProperty.Create(
            nameof(Languages),
            typeof(ObservableCollection<Language>),
            typeof(DropDownData),
            null,
            BindingMode.OneWay);

        public ObservableCollection<Language> Languages
        {
            get => (ObservableCollection<Language>) GetValue(LanguagesProperty);
            set => SetValue(LanguagesProperty, value);
        }

        /// <summary>
        /// Computed on read; setting Languages raises no change for this count.
        /// </summary>
        public int LanguageCount
        {
            get
            {
                if (Languages == null)
                    return 0;

                return Languages.Count;
            }
        }
    }
}
