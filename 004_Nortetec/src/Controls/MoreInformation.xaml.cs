/*
 * Fills a station's extra-information panel from a ChargingStation model, building label rows at
 * run time inside the stack layouts and grid declared in the XAML. Assigning the ChargingStation
 * property starts the whole build: first up to three contact grids (phones, emails, web
 * addresses), then opening hours and location, then captioned detail sections, then the station
 * number. Values that look like a web address, an email address or a phone number become tappable,
 * and each tap hands the tapped label to AppController to open it. Building only appends views and
 * collapses grid rows, so ClearValues has to run before another station is assigned.
 */
using System;
using System.Text.RegularExpressions;

using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Station;

using Xamarin.Forms;

namespace Nortetec.Controls
{
	public partial class MoreInformation : ContentView
    {
        #region Private Fields

        /// <summary>
        /// Backing field for ChargingStation. Assigning through the property rebuilds the panel,
        /// while ClearValues writes null here directly so that no build runs.
        /// </summary>
        private ChargingStation _chargingStation;

        #endregion

        #region Public Properties 

        /// <summary>
        /// Read only by the three tap handlers at the end of the class, with no null check, so it
        /// has to be assigned before any link label can be tapped.
        /// </summary>
        public IAppController AppController { get; set; }

        public ChargingStation ChargingStation
        {
            get { return _chargingStation; }
            // Assigning null stores null and builds nothing. Assigning a station appends its rows
            // on top of whatever the stack layouts already hold, so a second station without
            // ClearValues in between shows both stations' rows.
            set
            {
                _chargingStation = value;
                // Runs on every assignment, even when the same station is assigned again, so each
                // assignment adds another full set of rows.
                AddMoreInformation();
            }
        }

        #endregion

        #region Constructors

        public MoreInformation()
		{
			// Loads the XAML, which creates the named controls (contactInformationStackLayout,
			// contentGrid, openingHoursLabel and the others) that every other method here uses.
			InitializeComponent();
		}

        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has run before the setter
        /// starts adding children to the named layouts.
        /// </summary>
        public MoreInformation(ChargingStation chargingStation) : this()
        {
            ChargingStation = chargingStation;
		}

        #endregion

        #region Public Functions

        /// <summary>
        /// Undoes what AddMoreInformation builds: it empties both stack layouts, blanks the two
        /// labels (the opening hours losing its link look and tap) and puts rows 5 and 8 back to Auto height. Row indexes 5 and 8 must match the
        /// ones AddMoreInformation collapses.
        /// </summary>
        public void ClearValues()
        {
            // Removes the phone, email and web grids that AddMoreInformation added as whole
            // children.
            contactInformationStackLayout.Children.Clear();
            openingHoursLabel.Text = null;
            openingHoursLabel.TextColor = Config.Colors.TextColor;
            // Drops the tap recognizer that AddMoreInformation may have attached. Without this,
            // every new build would add one more recognizer to the same label.
            openingHoursLabel.GestureRecognizers.Clear();
            // Only the text is blanked. AddMoreInformation gives locationLabel no colour or tap
            // recognizer, so nothing else needs resetting.
            locationLabel.Text = null;
            additionalInformationStackLayout.Children.Clear();
            contentGrid.RowDefinitions[5].Height = new GridLength(1, GridUnitType.Auto);
            contentGrid.RowDefinitions[8].Height = new GridLength(1, GridUnitType.Auto);
            // Writes the field rather than the property, so clearing does not start a build.
            _chargingStation = null;
        }

        /// <summary>
        /// Refreshes only the four section titles declared in XAML. Captions created in
        /// AddMoreInformation, such as "Phone" or "Parking", keep the text resolved when they were
        /// built until the station is cleared and assigned again.
        /// </summary>
        public void UpdateLanguage()
        {
            labelOpeningHoursTitle.Text = Localize.GetLocalizedString("OpeningHours");
            labelLocationTitle.Text = Localize.GetLocalizedString("Location");
            labelContactInformationTitle.Text = Localize.GetLocalizedString("ContactInformation");
            labelAdditionalInformationTitle.Text = Localize.GetLocalizedString("AdditionalInformation");
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Reads the current station and builds the panel in a fixed order: contact grids, the row
        /// 5 collapse, opening hours, location, detail sections, then the number caption and the
        /// row 8 collapse. It never removes anything, which is why ClearValues exists.
        /// </summary>
        private void AddMoreInformation()
        {
            if (_chargingStation != null)
            {
                // Set when at least one of the phone, email or web grids ends up with a visible
                // row. It decides whether contentGrid row 5 is collapsed.
                bool isContactInfoAvailable = false;

                // The phone block runs only when the project's IsNullOrEmpty helper reports the
                // phones list as having content. Whether any row is actually shown still depends
                // on the filter inside the loop.
                if (!Nortetec.Extensions.Extensions.IsNullOrEmpty(_chargingStation.phones))
                {
                    // Two-column grid with a fixed 80-unit caption column and a star value column.
                    // With zero spacing, only the label margins separate the rows.
                    var phLayout = new Grid
                    {
                        ColumnDefinitions =
                            {
                                new ColumnDefinition {
                                    Width = new GridLength(80, GridUnitType.Absolute)
                                },
                                            new ColumnDefinition {
                                    Width = new GridLength(1, GridUnitType.Star)
                                },
                            },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ColumnSpacing = 0,
                        RowSpacing = 0
                    };

                    // Keeps the "Phone" caption to one per grid, placed beside the first kept
                    // number.
                    bool isPhLabelCreated = false;
                    // Stays false when every entry is null or typed "provider". In that case the
                    // grid is thrown away and never added to the layout.
                    bool isPhLabelVisible = false;
                    // Starts at -1 so that the first kept entry lands in row 0. It counts only
                    // kept entries, so for [provider, A, B], A goes in row 0 and B in row 1, with
                    // no empty row left for the skipped entry.
                    int rowIndex = -1;                 

                    foreach (var p in _chargingStation.phones)
                    {
                        // Skips null entries and entries whose type is exactly "provider". Equals
                        // is called on the literal, so a null type does not throw and the entry is
                        // kept.
                        if (p != null && !"provider".Equals(p.type))
                        {
                            isPhLabelVisible = true;
                            rowIndex++;
                            // Adds one Auto-height row for each kept entry, so the grid grows to
                            // fit however many numbers pass the filter.
                            phLayout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto),
                            });

                            // Only the first kept entry gets the caption in column 0. Later
                            // numbers sit in column 1 with column 0 left empty beneath the
                            // caption.
                            if (!isPhLabelCreated)
                            {
                                isPhLabelCreated = true;
                                // On iOS the margin is 8 on the left and 3 below, and elsewhere 10
                                // and 5. Only captions carry a left margin and only values a right
                                // one, which pads the outer edges of the two columns.
                                phLayout.Children.Add(
                                    new CustomLabel
                                    {
                                        Text = Localize.GetLocalizedString("Phone"),
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment = TextAlignment.Start,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5))
                                    }, 0, rowIndex);

                            }
                            // Each value label gets its own single-tap recognizer. The handler
                            // receives the label as sender, and that label is what gets passed on
                            // to AppController.OpenPhone.
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            tapGestureRecognizer.Tapped += OnTelClicked;

                            // The number text is shown exactly as stored, in the link colour.
                            // Unlike web addresses, it gets no quote stripping or trimming.
                            phLayout.Children.Add(
                                new CustomLabel
                                {
                                    Text = p.value,
                                    TextColor = Config.Colors.TextLinkColor,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5)),
                                    GestureRecognizers = 
                                    { 
                                        tapGestureRecognizer
                                    }
                                }, 1, rowIndex);
                        }
                    }

                    // Adds the grid only when the loop kept at least one entry, and marks contact
                    // information as present.
                    if (isPhLabelVisible)
                    {
                        isContactInfoAvailable = true;
                        contactInformationStackLayout.Children.Add(phLayout);
                    }
                }

                // Emails follow the same pattern as phones: null and "provider" entries are
                // skipped, the "Email" caption appears once, and taps go to OnEmailClicked.
                if (!Nortetec.Extensions.Extensions.IsNullOrEmpty(_chargingStation.emails))
                {

                    var emlLayout = new Grid
                    {
                        ColumnDefinitions =
                            {
                                new ColumnDefinition {
                                    Width = new GridLength(80, GridUnitType.Absolute)
                                },
                                            new ColumnDefinition {
                                    Width = new GridLength(1, GridUnitType.Star)
                                },
                            },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ColumnSpacing = 0,
                        RowSpacing = 0
                    };
                    bool isEmlLabelCreated = false;
                    bool isEmlLabelVisible = false;
                    // Starts at -1 here too, so row numbers count only the kept email entries.
                    int rowIndex = -1;

                    foreach (var email in _chargingStation.emails)
                    {
                        // Same filter as for phones: null entries and entries typed "provider" are
                        // left out.
                        if (email != null && !"provider".Equals(email.type))
                        {
                            isEmlLabelVisible = true;
                            rowIndex++;
                            emlLayout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto),
                            });                           

                            if (!isEmlLabelCreated)
                            {
                                isEmlLabelCreated = true;
                                emlLayout.Children.Add(
                                    new CustomLabel
                                    {
                                        Text = Localize.GetLocalizedString("Email"),
                                        HorizontalTextAlignment = TextAlignment.Start,
                                        VerticalTextAlignment = TextAlignment.Start,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                        Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5))
                                    }, 0, rowIndex);

                            }
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            tapGestureRecognizer.Tapped += OnEmailClicked;
                            // The email text is shown unchanged in the link colour in column 1 of
                            // the current row.
                            emlLayout.Children.Add(
                                new CustomLabel
                                {
                                    Text = email.value,
                                   
                                    TextColor = Config.Colors.TextLinkColor,
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8,3) : new Thickness(0, 0, 10, 5)),
                                    GestureRecognizers = 
                                    { 
                                        tapGestureRecognizer
                                    }
                                }, 1, rowIndex);
                        }
                    }

                    if (isEmlLabelVisible)
                    {
                        isContactInfoAvailable = true;
                        contactInformationStackLayout.Children.Add(emlLayout);
                    }
                }

                // Web addresses follow the phone and email pattern, with the "Www" caption and
                // OnUrlClicked. They also clean the displayed text first.
                if (!Nortetec.Extensions.Extensions.IsNullOrEmpty(_chargingStation.urls))
                {
                    var urlLayout = new Grid
                    {
                        ColumnDefinitions =
                            {
                                new ColumnDefinition {
                                    Width = new GridLength(80, GridUnitType.Absolute)
                                },
                                            new ColumnDefinition {
                                    Width = new GridLength(1, GridUnitType.Star)
                                },
                            },
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        ColumnSpacing = 0,
                        RowSpacing = 0
                    };
                    bool isUrlLabelCreated = false;
                    bool isUrlLabelVisible = false;
                    // Starts at -1 so row numbers count only kept web entries, as in the other two
                    // grids.
                    int rowIndex = -1;
                    foreach (Url u in _chargingStation.urls)
                    {
                        if (u != null && !"provider".Equals(u.type))
                        {
                            isUrlLabelVisible = true;
                            rowIndex++;
                            urlLayout.RowDefinitions.Add(new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto),
                            });                           

                            if (!isUrlLabelCreated)
                            {
                                isUrlLabelCreated = true;
                                urlLayout.Children.Add(
                                   new CustomLabel
                                   {
                                       Text = Localize.GetLocalizedString("Www"),
                                       HorizontalTextAlignment = TextAlignment.Start,
                                       VerticalTextAlignment = TextAlignment.Start,
                                       HorizontalOptions = LayoutOptions.FillAndExpand,
                                       VerticalOptions = LayoutOptions.FillAndExpand,
                                       Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5))
                                   }, 0, rowIndex);

                            }
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            tapGestureRecognizer.Tapped += OnUrlClicked;
                            // The displayed text is cleaned up: all double quotes are removed, the
                            // result is trimmed, then one leading '-' is dropped. For example, "\"
                            // -abc\"" becomes " -abc", then "-abc", then "abc". Only one dash is
                            // removed, so "--abc" becomes "-abc".
                            string urlValue = u.value;
                            urlValue = urlValue.Replace("\"", string.Empty).Trim();
                            if (urlValue.StartsWith("-"))
                            {
                                urlValue = urlValue.Substring(1);
                            }
                            
                            // The label shows the cleaned value, and the tapped label passed to
                            // AppController carries that cleaned text.
                            urlLayout.Children.Add(
                                new CustomLabel
                                {
                                    Text = urlValue,
                                    TextColor = Config.Colors.TextLinkColor,                                    
                                    HorizontalTextAlignment = TextAlignment.Start,
                                    VerticalTextAlignment = TextAlignment.Start,
                                    HorizontalOptions = LayoutOptions.FillAndExpand,
                                    VerticalOptions = LayoutOptions.FillAndExpand,
                                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5)),
                                    GestureRecognizers = 
                                    { 
                                        tapGestureRecognizer
                                    }
                                }, 1, rowIndex);
                        }
                    }

                    // A grid is added only if it holds at least one web row. Any one of the three
                    // grids being added is enough to set the flag.
                    if (isUrlLabelVisible)
                    {
                        isContactInfoAvailable = true;
                        contactInformationStackLayout.Children.Add(urlLayout);
                    }
                }

                if (isContactInfoAvailable)
                {
                    // Row 5 of contentGrid is collapsed to zero height only when a contact grid
                    // was added. Otherwise it keeps the Auto height that ClearValues restores. The
                    // index must match ClearValues.
                    contentGrid.RowDefinitions[5].Height = new GridLength(0, GridUnitType.Absolute);
                }
                // When details is null, opening hours, location and all detail sections are
                // skipped. The number section below still runs, and openingHoursLabel and
                // locationLabel keep whatever text they had.
                if (_chargingStation.details != null)
                {
                    // Every detail field read below comes from the value that GetLocalizedDetails
                    // returns, not from _chargingStation.details directly.
                    Nortetec.Models.Station.Details details = _chargingStation.details.GetLocalizedDetails();
                    // A null opening value leaves openingHoursLabel untouched. An empty string
                    // still goes through the cleaning and is assigned as empty text.
                    if (details.opening != null)
                    {
                        // Same cleanup as for web addresses: double quotes removed, trimmed, then
                        // one leading '-' dropped.
                        string openingHoursValue = details.opening.Replace("\"", string.Empty).Trim();
                        if (openingHoursValue.StartsWith("-"))
                        {
                            openingHoursValue = openingHoursValue.Substring(1);
                        }
                        // Treats the value as a link if it starts with "www" or "http" in any
                        // letter case, contains '@' or starts with '+'. For example, "HTTP..."
                        // counts as a link, while plain text such as "9-18" stays an ordinary
                        // label.
                        if (openingHoursValue.ToLower().StartsWith("www") || openingHoursValue.ToLower().StartsWith("http") || openingHoursValue.ToLower().Contains("@") || openingHoursValue.ToLower().StartsWith("+"))
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            if (openingHoursValue.Contains("@"))
                            {
                                tapGestureRecognizer.Tapped += OnEmailClicked;
                            }
                            else if (openingHoursValue.StartsWith("+"))
                            {
                                tapGestureRecognizer.Tapped += OnTelClicked;
                            }
                            else
                            {
                                tapGestureRecognizer.Tapped += OnUrlClicked;
                            }
                            // Only a value recognised as a link gets the link colour and the
                            // recognizer. Plain text keeps the colour that ClearValues resets to.
                            openingHoursLabel.TextColor = Config.Colors.TextLinkColor;
                            openingHoursLabel.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        // The text is set after the link decision, so the label always shows the
                        // cleaned value whether or not it is tappable.
                        openingHoursLabel.Text = openingHoursValue;
                    }
                    // A null or empty locality is shown as a single space rather than as empty
                    // text.
                    locationLabel.Text = string.IsNullOrEmpty(details.locality) ? " " : details.locality;

                    // Each detail section below adds a caption label followed by a value label, in
                    // this order: access information, parking, eat and drink, sleep, costs,
                    // interesting, notes. Empty or null fields add nothing.
                    if (!string.IsNullOrEmpty(details.notification))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("AccessInformation"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        // The notification text is shown as stored. Unlike parking, eat, costs and
                        // interesting, it gets no quote or dash cleanup and no link detection.
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = details.notification,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        });
                    }
                    // Parking goes through the same cleanup and link detection as opening hours.
                    // The difference is that it gets a new label, which is added after the
                    // caption.
                    if (!string.IsNullOrEmpty(details.parking))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("Parking"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        string parkingValue = details.parking;
                        // Double quotes are removed and the text trimmed, then the check below
                        // drops one leading '-'.
                        parkingValue = parkingValue.Replace("\"", string.Empty).Trim();

                        if (parkingValue.StartsWith("-"))
                        {
                            parkingValue = parkingValue.Substring(1);
                        }

                        // The label is built before the link check so that the check can add
                        // colour and a recognizer to it before it is added to the layout.
                        var parkingLabel = new CustomLabel
                        {
                            Text = parkingValue,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        };

                        // Same link test and handler priority as for opening hours: '@' leads to
                        // email, a leading '+' to phone, and anything else that matched to the web
                        // address handler.
                        if (parkingValue.ToLower().StartsWith("www") || parkingValue.ToLower().StartsWith("http") || parkingValue.ToLower().Contains("@") || parkingValue.ToLower().StartsWith("+"))
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            if (parkingValue.Contains("@"))
                            {
                                tapGestureRecognizer.Tapped += OnEmailClicked;
                            }
                            else if (parkingValue.StartsWith("+"))
                            {
                                tapGestureRecognizer.Tapped += OnTelClicked;
                            }
                            else
                            {
                                tapGestureRecognizer.Tapped += OnUrlClicked;
                            }
                            parkingLabel.TextColor = Config.Colors.TextLinkColor;
                            parkingLabel.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        // The label is added after the caption, whether or not it became a link.
                        additionalInformationStackLayout.Children.Add(parkingLabel);
                    }

                    // Eat and drink uses the same cleanup, link test and priority as parking.
                    if (!string.IsNullOrEmpty(details.eat))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("EatAndDrink"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        string eatValue = details.eat;
                        // Removes double quotes, trims, then drops one leading '-' in the check
                        // below.
                        eatValue = eatValue.Replace("\"", string.Empty).Trim();
                        if (eatValue.StartsWith("-"))
                        {
                            eatValue = eatValue.Substring(1);
                        }
                        CustomLabel eatLabel = new CustomLabel
                        {
                            Text = eatValue,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        };
                        // The same four tests decide whether the label becomes tappable, and '@'
                        // takes priority over '+' and over a web address.
                        if (eatValue.ToLower().StartsWith("www") || eatValue.ToLower().StartsWith("http") || eatValue.ToLower().Contains("@") || eatValue.ToLower().StartsWith("+"))
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            if (eatValue.Contains("@"))
                            {
                                tapGestureRecognizer.Tapped += OnEmailClicked;
                            }
                            else if (eatValue.StartsWith("+"))
                            {
                                tapGestureRecognizer.Tapped += OnTelClicked;
                            }
                            else
                            {
                                tapGestureRecognizer.Tapped += OnUrlClicked;
                            }
                            eatLabel.TextColor = Config.Colors.TextLinkColor;
                            eatLabel.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        additionalInformationStackLayout.Children.Add(eatLabel);
                    }
                    // Sleep text is shown as stored, with no cleanup and no link detection, like
                    // the access notification.
                    if (!string.IsNullOrEmpty(details.sleep))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("Sleep"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = details.sleep,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        });
                    }
                    // Costs use the same cleanup, link test and handler priority as parking and
                    // eat.
                    if (!string.IsNullOrEmpty(details.costs))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("Costs"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        string costValue = details.costs;
                        costValue = costValue.Replace("\"", string.Empty).Trim();
                        if (costValue.StartsWith("-"))
                        {
                            costValue = costValue.Substring(1);
                        }

                        CustomLabel costsLabel = new CustomLabel
                        {
                            Text = costValue,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        };

                        // Same link test as the other cleaned sections. A costs value that only
                        // contains '@' somewhere still becomes an email link.
                        if (costValue.ToLower().StartsWith("www") || costValue.ToLower().StartsWith("http") || costValue.ToLower().Contains("@") || costValue.ToLower().StartsWith("+"))
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            if (costValue.Contains("@"))
                            {
                                tapGestureRecognizer.Tapped += OnEmailClicked;
                            }
                            else if (costValue.StartsWith("+"))
                            {
                                tapGestureRecognizer.Tapped += OnTelClicked;
                            }
                            else
                            {
                                tapGestureRecognizer.Tapped += OnUrlClicked;
                            }
                            costsLabel.TextColor = Config.Colors.TextLinkColor;
                            costsLabel.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        additionalInformationStackLayout.Children.Add(costsLabel);
                    }
                    // The interesting section uses the same cleanup and link handling as parking,
                    // eat and costs.
                    if (!string.IsNullOrEmpty(details.interesting))
                    {
                        additionalInformationStackLayout.Children.Add(new CustomLabel
                        {
                            Text = Localize.GetLocalizedString("Interesting"),
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                        });

                        string interestingValue = details.interesting;
                        interestingValue = interestingValue.Replace("\"", string.Empty).Trim();
                        if (interestingValue.StartsWith("-"))
                        {
                            interestingValue = interestingValue.Substring(1);
                        }

                        CustomLabel interestingLabel = new CustomLabel
                        {
                            Text = interestingValue,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                        };
                        // The link test and handler priority are identical to the other cleaned
                        // sections.
                        if (interestingValue.ToLower().StartsWith("www") || interestingValue.ToLower().StartsWith("http") || interestingValue.ToLower().Contains("@") || interestingValue.ToLower().StartsWith("+"))
                        {
                            var tapGestureRecognizer = new TapGestureRecognizer();
                            tapGestureRecognizer.NumberOfTapsRequired = 1;
                            if (interestingValue.Contains("@"))
                            {
                                tapGestureRecognizer.Tapped += OnEmailClicked;
                            }
                            else if (interestingValue.StartsWith("+"))
                            {
                                tapGestureRecognizer.Tapped += OnTelClicked;
                            }
                            else
                            {
                                tapGestureRecognizer.Tapped += OnUrlClicked;
                            }
                            interestingLabel.TextColor = Config.Colors.TextLinkColor;
                            interestingLabel.GestureRecognizers.Add(tapGestureRecognizer);
                        }
                        additionalInformationStackLayout.Children.Add(interestingLabel);
                    }
                    // Notes get no quote or dash cleanup and no link detection. Instead, anything
                    // in angle brackets is removed from the text.
                    if (!string.IsNullOrEmpty(details.notes))
                    {
	                    // On iOS this caption has no top margin, unlike the other section
	                    // captions, which use 3. On other platforms it matches them.
	                    additionalInformationStackLayout.Children.Add(new CustomLabel
	                    {
		                    Text = Localize.GetLocalizedString("Notes"),
		                    HorizontalTextAlignment = TextAlignment.Start,
		                    VerticalTextAlignment = TextAlignment.Start,
		                    HorizontalOptions = LayoutOptions.FillAndExpand,
		                    VerticalOptions = LayoutOptions.FillAndExpand,
		                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 5, 10, 5))
	                    });
	                    // The lazy pattern "<.*?>" removes each run from '<' to the nearest '>' on
	                    // the same line. For example, "<b>Open</b> daily" becomes "Open daily". A
	                    // '<' with no closing '>' after it on its line is left in place.
	                    additionalInformationStackLayout.Children.Add(new CustomLabel
	                    {
		                    Text = Regex.Replace(details.notes, "<.*?>", string.Empty),
		                    HorizontalTextAlignment = TextAlignment.Start,
		                    VerticalTextAlignment = TextAlignment.Start,
		                    HorizontalOptions = LayoutOptions.FillAndExpand,
		                    VerticalOptions = LayoutOptions.FillAndExpand,
		                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
	                    });
                    }
                }
            }

            // Runs for any non-null station, even when details is null, so the number section is
            // always the last entry in the additional-information layout.
            if (_chargingStation != null)
            {
                additionalInformationStackLayout.Children.Add(new CustomLabel
                {
                    Text = Localize.GetLocalizedString("Number"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5))
                });
                // Shows nortetec_id through ToString, with no formatting or cleanup.
                additionalInformationStackLayout.Children.Add(new CustomLabel
                {
                    Text = _chargingStation.nortetec_id.ToString(),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = (Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5))
                });
                // Row 8 of contentGrid is collapsed whenever a station is assigned, independent of
                // what else was shown. ClearValues puts it back to Auto, and the index must match
                // there.
                contentGrid.RowDefinitions[8].Height = new GridLength(0, GridUnitType.Absolute);
            }
        }

        /// <summary>
        /// Hands the tapped label to AppController.OpenUrl. This handler is wired for web grid rows
        /// and for any cleaned detail value that matched the web address test.
        /// </summary>
        private void OnUrlClicked(object sender, EventArgs e)
        {
            AppController.OpenUrl(sender);
        }

        /// <summary>
        /// Hands the tapped label to AppController.OpenEmail. This handler is used for email rows
        /// and for any detail value containing '@'.
        /// </summary>
        private void OnEmailClicked(object sender, EventArgs e)
        {
            AppController.OpenEmail(sender);
        }

        /// <summary>
        /// Hands the tapped label to AppController.OpenPhone. This handler is used for phone rows
        /// and for any detail value starting with '+' that has no '@'.
        /// </summary>
        private void OnTelClicked(object sender, EventArgs e)
        {
            AppController.OpenPhone(sender);
        }

        #endregion
    }
}
