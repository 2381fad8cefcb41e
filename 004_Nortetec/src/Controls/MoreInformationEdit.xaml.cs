/*
 * Edits the extra details of a charging station: opening hours, location, phone, email and web
 * contacts, and several free-text fields. Setting ChargingStation copies the station's contacts
 * and localized details into the controls, and the public get methods read the edited values back
 * out. Each contact stack layout holds one or more removable entry grids followed by one
 * add-button grid as its last child. The fill code, the getters and both click handlers all rely
 * on that order. ClearValues brings every stack back to one empty entry plus the button.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Models;
using Nortetec.Models.Station;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Controls
{
    public partial class MoreInformationEdit : ContentView
    {
            
		/// <summary>
		/// Backing field for ChargingStation; the property setter assigns it and ClearValues sets
		/// it to null.
		/// </summary>
		ChargingStation _chargingStation;
        /// <summary>
        /// Assigned only on Android: the main page width minus the widths of the first and third
        /// columns of contentGrid. For example, a 400-wide page with two 20-wide side columns gives
        /// 360.
        /// </summary>
        double _controlWidth;

        public MoreInformationEdit()
		{
			InitializeComponent();

            // Only Android editors get an explicit width; on other platforms setWidth is never
            // called and _controlWidth stays 0.
            if (Device.RuntimePlatform == Device.Android)
            {
                // Reads MainPage.Width when the control is constructed, so the main page must
                // exist by then. GridLength.Value is the star weight for star-sized columns, so
                // columns 0 and 2 give a pixel amount only when they are absolute.
                _controlWidth = Application.Current.MainPage.Width - contentGrid.ColumnDefinitions[0].Width.Value - contentGrid.ColumnDefinitions[2].Width.Value;

                editorOpeningHours.setWidth(_controlWidth);
                editorLocation.setWidth(_controlWidth);
                editorAccessInformation.setWidth(_controlWidth);
                editorParking.setWidth(_controlWidth);
                editorEatAndDrink.setWidth(_controlWidth);
                editorSleep.setWidth(_controlWidth);
                editorCosts.setWidth(_controlWidth);
                editorInteresting.setWidth(_controlWidth);
                editorNotes.setWidth(_controlWidth);
            }
            // Each stack starts as one empty entry and then the add button. AddMoreInformation
            // fills Children[0] first and inserts before the last child, so it depends on this
            // starting layout.
            phoneStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Phone));
            phoneStackLayout.Children.Add(CreateAddButton(ContactInformationType.Phone));
            emailStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Email));
            emailStackLayout.Children.Add(CreateAddButton(ContactInformationType.Email));
            urlStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Url));
            urlStackLayout.Children.Add(CreateAddButton(ContactInformationType.Url));
        }

        /// <summary>
        /// Assigning a station immediately fills the controls from it; assigning null only stores
        /// null.
        /// </summary>
        public ChargingStation ChargingStation
        {
            set
            {
                _chargingStation = value;
                // Nothing is cleared first, so filling starts from whatever entries and editor
                // text are already present; ClearValues gives the clean starting layout.
                AddMoreInformation();
            }
            get
            {
                return _chargingStation;
            }
        }

        /// <summary>
        /// Resets every editor to null and rebuilds each contact stack as a single empty entry
        /// followed by a new add button, then forgets the station.
        /// </summary>
        public void ClearValues()
		{
            editorOpeningHours.Text = null;
            editorLocation.Text = null;

            phoneStackLayout.Children.Clear();
            phoneStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Phone));
            phoneStackLayout.Children.Add(CreateAddButton(ContactInformationType.Phone));

            emailStackLayout.Children.Clear();
            emailStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Email));
            emailStackLayout.Children.Add(CreateAddButton(ContactInformationType.Email));

            urlStackLayout.Children.Clear();
            urlStackLayout.Children.Add(CreateRemoveableEntry(ContactInformationType.Url));
            urlStackLayout.Children.Add(CreateAddButton(ContactInformationType.Url));

            editorAccessInformation.Text = null;
            editorParking.Text = null;
            editorEatAndDrink.Text = null;
            editorSleep.Text = null;
            editorCosts.Text = null;
            editorInteresting.Text = null;
            editorNotes.Text = null;

            // Writes the field directly rather than the property, so AddMoreInformation is not
            // run.
            _chargingStation = null;
		}

		/// <summary>
		/// Reapplies localized titles and placeholders to the fixed labels and editors. Contact
		/// entry placeholders are set only in CreateRemoveableEntry, so entries that already exist
		/// keep their text.
		/// </summary>
		public void UpdateLanguage()
		{
            //Groups
            labelOpeningHoursTitle.Text = Localize.GetLocalizedString("OpeningHours");
            editorOpeningHours.Placeholder = Localize.GetLocalizedString("OpeningHoursPlaceholder");
            labelLocationTitle.Text = Localize.GetLocalizedString("Location");
            editorLocation.Placeholder = Localize.GetLocalizedString("LocationInformation");

            labelContactInformationTitle.Text = Localize.GetLocalizedString("ContactInformation");
            labelPhoneTitle.Text = Localize.GetLocalizedString("Phone");
            labelEmailTitle.Text = Localize.GetLocalizedString("Email");
            labelWwwTitle.Text = Localize.GetLocalizedString("Www");

            labelAdditionalInformationTitle.Text = Localize.GetLocalizedString("AdditionalInformation");
            labelAccessInformationTitle.Text = Localize.GetLocalizedString("AccessInformation");
            editorAccessInformation.Placeholder = Localize.GetLocalizedString("AccessInformationHint");
			labelParkingTitle.Text = Localize.GetLocalizedString("Parking");
            editorParking.Placeholder = Localize.GetLocalizedString("ParkingHint");
			labelEatAndDrinkTitle.Text = Localize.GetLocalizedString("EatAndDrink");
            editorEatAndDrink.Placeholder = Localize.GetLocalizedString("EatAndDrinkHint");
			labelSleepTitle.Text = Localize.GetLocalizedString("Sleep");
            editorSleep.Placeholder = Localize.GetLocalizedString("SleepHint");
			labelCostsTitle.Text = Localize.GetLocalizedString("Costs");
            editorCosts.Placeholder = Localize.GetLocalizedString("CostsHint");
			labelInterestingTitle.Text = Localize.GetLocalizedString("Interesting");
            editorInteresting.Placeholder = Localize.GetLocalizedString("InterestingHint");
			labelNotesTitle.Text = Localize.GetLocalizedString("Notes");
            editorNotes.Placeholder = Localize.GetLocalizedString("NotesHint");
        }

        /// <summary>
        /// Copies the station's phones, emails and urls into the three contact stacks, then copies
        /// the localized details into the editors. It does nothing when no station is set.
        /// </summary>
        void AddMoreInformation()
        {
            if (_chargingStation != null)
            {
                #region Add more information element

                if (!_chargingStation.phones.IsNullOrEmpty())
                {
                    // index counts only the contacts that are accepted. The first one reuses the
                    // entry at position 0, and each later one first inserts a new entry just
                    // before the button. For example, with two phones the stack goes from [entry,
                    // button] to [entry, entry, button], and the second number goes into
                    // Children[1].
                    int index = 0;
                    foreach (var phone in _chargingStation.phones)
                    {
                        // Null items and items whose type is "provider" are skipped and do not
                        // advance index. A null type is accepted, because "provider".Equals(null)
                        // is false.
                        if (phone != null && !"provider".Equals(phone.type))
                        {
                            if (index > 0)
                            {
                                phoneStackLayout.Children.Insert(phoneStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Phone));
                            }
                            // The cast assumes every child before the button is an entry grid;
                            // only its first CustomEntry receives the text, and the remove button
                            // is passed over.
                            foreach (var child in (phoneStackLayout.Children[index] as Grid).Children)
                            {
                                if (child is CustomEntry)
                                {
                                    (child as CustomEntry).Text = phone.value;
                                    break;
                                }
                            }
                            index++;
                        }
                    }
                }

                if (!_chargingStation.emails.IsNullOrEmpty())
                {
                    // Same reuse-then-insert scheme as for phones, applied to the email stack.
                    int index = 0;
                    foreach (var email in _chargingStation.emails)
                    {
                        if (email != null && !"provider".Equals(email.type))
                        {
                            if (index > 0)
                            {
                                emailStackLayout.Children.Insert(emailStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Email));
                            }
                            foreach (var child in (emailStackLayout.Children[index] as Grid).Children)
                            {
                                if (child is CustomEntry)
                                {
                                    (child as CustomEntry).Text = email.value;
                                    break;
                                }
                            }
                            index++;
                        }
                    }
                }

                if (!_chargingStation.urls.IsNullOrEmpty())
                {
                    // Same scheme again for the url stack, but each value is cleaned before it is
                    // shown.
                    int index = 0;
                    foreach (var url in _chargingStation.urls)
                    {
                        if (url != null && !"provider".Equals(url.type))
                        {
                            if (index > 0)
                            {
                                urlStackLayout.Children.Insert(urlStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Url));
                            }
                            foreach (var child in (urlStackLayout.Children[index] as Grid).Children)
                            {
                                if (child is CustomEntry)
                                {
                                    // Removes every double quote, trims, then drops one leading
                                    // hyphen. For example, "\"-abc\"" becomes "abc". The text is
                                    // not trimmed again after the hyphen goes, so "- abc" becomes
                                    // " abc".
                                    string text = url.value;
                                    text = text.Replace("\"", string.Empty).Trim();
                                    if (text.StartsWith("-"))
                                    {
                                        text = text.Substring(1);
                                    }
                                    (child as CustomEntry).Text = text;
                                    break;
                                }
                            }
                            index++;
                        }
                    }
                }

                if (_chargingStation.details != null)
                {
                    // Every detail field below is taken from this one localized Details object.
                    Details details = _chargingStation.details.GetLocalizedDetails();
                    // Opening hours and locality are copied as they are, without trimming.
                    editorOpeningHours.Text = details.opening;
                    editorLocation.Text = details.locality;
                    // Whitespace-only text becomes null; anything else is trimmed.
                    editorAccessInformation.Text = string.IsNullOrWhiteSpace(details.notification) ? null : details.notification.Trim();
                    // Parking and eat-and-drink get the same quote, trim and hyphen cleanup as
                    // urls. When the source is blank the editor is left untouched, so any earlier
                    // text stays.
                    if (!string.IsNullOrWhiteSpace(details.parking))
                    {
                        string text = details.parking;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }
                        editorParking.Text = text;
                    }
                    if (!string.IsNullOrWhiteSpace(details.eat))
                    {
                        string text = details.eat;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }
                        editorEatAndDrink.Text = text;
                    }
                    // Sleep follows the same null-or-trimmed rule as access information.
                    editorSleep.Text = string.IsNullOrWhiteSpace(details.sleep) ? null : details.sleep.Trim();
                    // Costs and interesting are checked with IsNullOrEmpty, so a whitespace-only
                    // value passes and comes out of the cleanup as an empty string.
                    if (!string.IsNullOrEmpty(details.costs))
                    {
                        string text = details.costs;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }
                        editorCosts.Text = text;
                    }
                    if (!string.IsNullOrEmpty(details.interesting))
                    {
                        string text = details.interesting;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }
                        editorInteresting.Text = text;
                    }
                    // Removes HTML-like tags with a non-greedy pattern, so "<b>Hi</b>" becomes
                    // "Hi". Without Singleline the dot does not match a newline, so a tag that
                    // spans lines is kept.
                    editorNotes.Text = string.IsNullOrEmpty(details.notes) ? null : Regex.Replace(details.notes, "<.*?>", string.Empty);
                }

                #endregion
            }
        }

        /// <summary>
        /// Builds the round cross button that sits last in a contact stack. The enum name becomes
        /// the Tag, which gives the "Phone", "Email" and "Url" strings that OnAddButtonClicked
        /// switches on.
        /// </summary>
        View CreateAddButton(ContactInformationType type)
        {
            CustomButton button = new CustomButton
            {
                Tag = type.ToString(),
                IsRound = true,
                ControlImageType = ControlImageType.Cross,
                ControlWidth = Device.RuntimePlatform.Equals(Device.iOS) ? 12 : 14
            };
            // Each created button adds its own handler, and the handler tells the stacks apart
            // only by the Tag.
            button.Clicked += OnAddButtonClicked;

            Grid gridAddButton = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };
            // The button sits in the middle cell of a 3-by-3 grid. On iOS the cells are 3, 22 and
            // 3; elsewhere they are 5 and 24, with a bottom row of 0.
            gridAddButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Device.RuntimePlatform.Equals(Device.iOS) ? 3 : 5) });
            gridAddButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Device.RuntimePlatform.Equals(Device.iOS) ? 22 : 24) });
            gridAddButton.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            gridAddButton.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform.Equals(Device.iOS) ? 3 : 5) });
            gridAddButton.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform.Equals(Device.iOS) ? 22 : 24) });
            gridAddButton.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Device.RuntimePlatform.Equals(Device.iOS) ? 3 : 0) });

            gridAddButton.Children.Add(button, 1, 1);

            return gridAddButton;
        }

        /// <summary>
        /// Builds one contact row: a star-width column for the text entry and a 26-wide column for
        /// the remove button.
        /// </summary>
        View CreateRemoveableEntry(ContactInformationType type)
        {
            Grid gridEntry = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            gridEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridEntry.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(26) });

            gridEntry.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            CustomEntry entry = new CustomEntry
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The keyboard and localized placeholder are chosen here, once, by contact type; a
            // type outside the three cases gets neither.
            switch (type)
            {
                case ContactInformationType.Email:
                    entry.Keyboard = Keyboard.Email;
                    entry.Placeholder = Localize.GetLocalizedString("EmailAddress");
                    break;
                case ContactInformationType.Phone:
                    entry.Keyboard = Keyboard.Telephone;
                    entry.Placeholder = Localize.GetLocalizedString("PhoneNumber");
                    break;
                case ContactInformationType.Url:
                    entry.Keyboard = Keyboard.Url;
                    entry.Placeholder = Localize.GetLocalizedString("Website");
                    break;
            }

            // The Tag carries the contact type so that OnRemoveEntryClicked knows which stack to
            // shrink.
            CustomButton removeButton = new CustomButton
            {
                ControlImageType = ControlImageType.Close,
                BorderVisible = false,
                ControlWidth = 14,
                BackColor = Color.Transparent,
                Tag = type.ToString()
            };
            // The handler removes button.Parent, which is this gridEntry, so the button must stay
            // a direct child of the grid.
            removeButton.Clicked += OnRemoveEntryClicked;

            // The arguments are left, right, top and bottom with exclusive ends, so the entry
            // spans both columns of row 0 and the remove button overlaps its right end in column
            // 1.
            gridEntry.Children.Add(entry, 0, 2, 0, 1);
            gridEntry.Children.Add(removeButton, 1, 0);

            return gridEntry;
        }

        #region Get URL

        /// <summary>
        /// Reads every child except the last (the add button). The result is null when every
        /// entry's Text is null; an entry holding "" still adds a Url with an empty value. Every
        /// item gets the type "".
        /// </summary>
        public List<Url> getUrls()
        {
            List<Url> urls = null;
            for (int i = 0; i < urlStackLayout.Children.Count - 1; i++)
            {
                foreach (var view in (urlStackLayout.Children[i] as Grid).Children)
                {
                    if (view is CustomEntry)
                    {
                        string url = (view as CustomEntry).Text;
                        if (url != null)
                        {
                            if (urls == null)
                            {
                                urls = new List<Url>();
                            }
                            urls.Add(new Url { type = "", value = url.Trim() });
                        }
                        // Stops at the first CustomEntry in the row, so the remove button is never
                        // inspected.
                        break;
                    }
                }
            }
            return urls;
        }

        #endregion

        #region Get Email

        /// <summary>
        /// Same traversal and null-when-none rule as getUrls, producing Email items.
        /// </summary>
        public List<Email> getEmails()
        {
            List<Email> emails = null;
            for (int i = 0; i < emailStackLayout.Children.Count - 1; i++)
            {
                foreach (var view in (emailStackLayout.Children[i] as Grid).Children)
                {
                    if (view is CustomEntry)
                    {
                        string email = (view as CustomEntry).Text;
                        if (email != null)
                        {
                            if (emails == null)
                            {
                                emails = new List<Email>();
                            }
                            emails.Add(new Email { type = "", value = email.Trim() });
                        }
                        break;
                    }
                }
            }
            return emails;
        }

        #endregion

        #region Get Phone

        /// <summary>
        /// Same traversal and null-when-none rule as getUrls, producing Phone items.
        /// </summary>
        public List<Phone> getPhones()
        {
            List<Phone> phones = null;
            for (int i = 0; i < phoneStackLayout.Children.Count - 1; i++)
            {
                foreach (var view in (phoneStackLayout.Children[i] as Grid).Children)
                {
                    if (view is CustomEntry)
                    {
                        string phone = (view as CustomEntry).Text;
                        if (phone != null)
                        {
                            if (phones == null)
                            {
                                phones = new List<Phone>();
                            }
                            phones.Add(new Phone { type = "", value = phone.Trim() });
                        }
                        break;
                    }
                }
            }
            return phones;
        }

        #endregion

        /// <summary>
        /// Each of these getters returns "" rather than null for an empty editor, and the trimmed
        /// text otherwise.
        /// </summary>
        public string getOpeningHours()
        {
            return string.IsNullOrWhiteSpace(editorOpeningHours.Text) ? "" : editorOpeningHours.Text.Trim();
        }

        public string getLocality()
        {
            return string.IsNullOrWhiteSpace(editorLocation.Text) ? "" : editorLocation.Text.Trim();
        }

        public string getNotification()
        {
            return string.IsNullOrWhiteSpace(editorAccessInformation.Text) ? "" : editorAccessInformation.Text.Trim();
        }

        public string getParking()
        {
            return string.IsNullOrWhiteSpace(editorParking.Text) ? "" : editorParking.Text.Trim();
        }

        public string getEat()
        {
            return string.IsNullOrWhiteSpace(editorEatAndDrink.Text) ? "" : editorEatAndDrink.Text.Trim();
        }

        public string getSleep()
        {
            return string.IsNullOrWhiteSpace(editorSleep.Text) ? "" : editorSleep.Text.Trim();
        }

        public string getCosts()
        {
            // Uses IsNullOrEmpty, but whitespace-only text still trims to "", so the result
            // matches the other getters.
            return string.IsNullOrEmpty(editorCosts.Text) ? "" : editorCosts.Text.Trim();
        }

        public string getInteresting()
        {
            return string.IsNullOrEmpty(editorInteresting.Text) ? "" : editorInteresting.Text.Trim();
        }

        public string getNotes()
        {
            return string.IsNullOrWhiteSpace(editorNotes.Text) ? "" : editorNotes.Text.Trim();
        }

        #region Events

        /// <summary>
        /// Inserts the new entry at Count - 1, just before the add button, so the button stays
        /// last; a Tag outside the three cases does nothing.
        /// </summary>
        void OnAddButtonClicked(object sender, EventArgs e)
        {
            string tag = (sender as CustomButton).Tag;
            switch (tag)
            {
                case "Phone":
                    phoneStackLayout.Children.Insert(phoneStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Phone));
                    break;
                case "Email":
                    emailStackLayout.Children.Insert(emailStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Email));
                    break;
                case "Url":
                    urlStackLayout.Children.Insert(urlStackLayout.Children.Count - 1, CreateRemoveableEntry(ContactInformationType.Url));
                    break;
            }
        }

        /// <summary>
        /// Removes the tapped row only when the stack has more than two children, that is at least
        /// two entries plus the button. With a single entry the tap is ignored, so each stack
        /// always keeps one entry.
        /// </summary>
        void OnRemoveEntryClicked(object sender, EventArgs e)
        {
            CustomButton button = sender as CustomButton;
            string tag = button.Tag;
            switch (tag)
            {
                case "Phone":
                    if (phoneStackLayout.Children.Count > 2)
                    {
                        // The parent of the remove button is its entry grid, the direct child of
                        // the stack being removed.
                        phoneStackLayout.Children.Remove(button.Parent as View);
                    }
                    break;
                case "Email":
                    if (emailStackLayout.Children.Count > 2)
                    {
                        emailStackLayout.Children.Remove(button.Parent as View);
                    }
                    break;
                case "Url":
                    if (urlStackLayout.Children.Count > 2)
                    {
                        urlStackLayout.Children.Remove(button.Parent as View);
                    }
                    break;
            }
        }

        #endregion
    }
}
