/*
 * Shows, for one charging station, each correction stored in its noteData next to the station's
 * current value, as a vertical list of blocks. Setting ChargingStation stores the station and runs
 * AddCorrections. AddCorrections walks the note's parts in a fixed order (deletion, coordinates,
 * address, operator, 24-hour opening, access, contact lists, detail texts, connectors) and appends
 * one block for each part the note sets to the XAML-declared stackLayout. Each block comes from a
 * Create… helper that stacks a bold title, an optional Old section and a New section, and a shared
 * row counter alternates the block backgrounds. Values that look like web addresses, e-mail
 * addresses or phone numbers get tap handlers that pass the tapped label to AppController.
 * InitPage empties the list, because building only appends; closing or pressing back scrolls to
 * the top, closes the page and drops the station.
 */
using Nortetec.Controls;
using Nortetec.Extensions;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Note;
using Nortetec.Models.Station;
using System;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Email = Nortetec.Models.Station.Email;
using Image = Xamarin.Forms.Image;

namespace Nortetec.Pages
{
    public partial class CorrectionsPage : AppPage
    {
        /// <summary>
        /// Station whose note is rendered. It is set through the ChargingStation property and set
        /// to null when the page closes, which leaves the built list in place.
        /// </summary>
        private ChargingStation _chargingStation;

        /// <summary>
        /// The controller goes to AppPage and is used later as AppController, both to close the
        /// page and to open tapped links, e-mail addresses and phone numbers.
        /// </summary>
        public CorrectionsPage(IAppController appController) : base(appController)
        {
            // Creates the XAML-declared elements used below, such as stackLayout, labelTitle and
            // scrollViewContent. They must exist before InitPage, UpdateLanguage or the
            // ChargingStation setter runs.
            InitializeComponent();
        }

        /// <summary>
        /// Assigning a station renders its corrections at once. Rendering only appends to
        /// stackLayout, so InitPage has to clear the list before a different station is assigned,
        /// or the blocks of both stations are shown one after the other. Assigning null stores null
        /// and adds nothing.
        /// </summary>
        public ChargingStation ChargingStation
        {
            get => _chargingStation;
            set
            {
                // The field must be stored before AddCorrections runs, because that method reads
                // _chargingStation and takes no argument.
                _chargingStation = value;
                AddCorrections();
            }
        }

        public override void InitPage()
        {
            // Removes every block built for the previous station. No other method on this page
            // empties the list.
            stackLayout.Children.Clear();
        }

        public override void UpdateLanguage()
        {
            // Only the title is relabelled here. Block titles and the Old and New captions are
            // localized when AddCorrections builds them, so after a language change they keep the
            // old language until the list is cleared and the station is set again.
            labelTitle.Text = Localize.GetLocalizedString("Corrections");
        }

        private void AddCorrections()
        {
            // Running block position. It starts at 1 and goes up by one after each block is added.
            // The Create… helpers use its parity to pick the background, so a block that is
            // skipped or added changes the colour of every block after it.
            var row = 1;
            // oldValue and newValue are reused by every section. Each section assigns both before
            // it builds its block, so no text from an earlier section carries over.
            string oldValue = null;
            string newValue = null;
            // One builder is shared by all sections and is cleared after every ToString. The
            // access section depends on it starting empty, because it uses sb.Length > 0 to decide
            // whether a line break is needed.
            StringBuilder sb = new StringBuilder();

            // Without a station there is nothing to compare, so the method returns before it
            // touches the layout.
            if (_chargingStation == null)
                return;

            // The note carries only the proposed values. Each section below compares one part of
            // it with the matching part of the station, and skips the part when the note leaves it
            // null.
            NoteData correctionData = _chargingStation.noteData;

            // A station without a note produces an empty list.
            if (correctionData != null)
            {
                // A deletion note counts only when its nortetec_id matches this station's. A
                // mismatched note adds no deletion block, but the other corrections are still
                // listed.
                if (correctionData.deletecs != null && correctionData.deletecs.nortetec_id == _chargingStation.nortetec_id)
                {
                    // When present, the deletion block is always the first block, so it takes row
                    // 1.
                    stackLayout.Children.Add(CreateDeleteCsLayout(row));
                    row++;
                }

                // Coordinate block. Both sides are shown as two lines, latitude then longitude,
                // formatted with the current UI culture. A latitude of 52.5 therefore reads 52,5
                // under a culture that uses a decimal comma.
                if (correctionData.coordinates != null)
                {
                    // If the station has no coordinates the builder stays empty and oldValue
                    // becomes an empty string. CreateCorrectionLayout then leaves out the Old
                    // section.
                    if (_chargingStation.coordinates != null)
                    {
                        sb.AppendLine(Localize.GetLocalizedString("Latitude") + ": " + _chargingStation.coordinates.lat.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                        sb.Append(Localize.GetLocalizedString("Longitude") + ": " + _chargingStation.coordinates.lon.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                    }

                    oldValue = sb.ToString();
                    sb.Clear();

                    sb.AppendLine(Localize.GetLocalizedString("Latitude") + ": " + correctionData.coordinates.lat.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                    sb.Append(Localize.GetLocalizedString("Longitude") + ": " + correctionData.coordinates.lon.ToString(System.Globalization.CultureInfo.CurrentUICulture));
                    newValue = sb.ToString();
                    sb.Clear();

                    stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Coordinates"), oldValue, newValue, row));
                    row++;
                }

                // Address block. On each side the street is on the first line and "zip city" on
                // the second.
                if (correctionData.address != null)
                {
                    // Without a station address oldValue is empty and the Old section is hidden.
                    // If the address exists but all its fields are null, the text is only a line
                    // break and a space, which IsNullOrWhiteSpace also treats as empty.
                    if (_chargingStation.address != null)
                    {
                        sb.AppendLine(_chargingStation.address.street);
                        sb.Append(_chargingStation.address.zip + " " + _chargingStation.address.city);
                    }

                    oldValue = sb.ToString();
                    sb.Clear();

                    // Each proposed field falls back to the station's field when the note leaves
                    // it null, so a note that changes only the city still shows a full new
                    // address. Example: station street S, zip Z, city A, and a note with only city
                    // B, give "S" on the first line and "Z B" on the second.
                    sb.AppendLine(correctionData.address.street ?? _chargingStation.address?.street);
                    sb.Append((correctionData.address.zip ?? _chargingStation.address?.zip) + " " + (correctionData.address.city ?? _chargingStation.address?.city));
                    newValue = sb.ToString();
                    sb.Clear();

                    stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Address"), oldValue, newValue, row));
                    row++;
                }

                // The operator block appears when either an operator or a station name is
                // proposed. On both sides the operator name wins, and details.name (if any) is used
                // only when the operator is null or its name is blank.
                if (correctionData.cs_operator != null || (correctionData.details != null && correctionData.details.name != null))
                {
                    // Example: an operator whose name is only spaces falls back to details.name.
                    // When that is null as well, the value is null and the Old section is skipped.
                    oldValue = _chargingStation.cs_operator == null || string.IsNullOrWhiteSpace(_chargingStation.cs_operator.name) ? _chargingStation.details?.name : _chargingStation.cs_operator.name;
                    newValue = correctionData.cs_operator == null || string.IsNullOrWhiteSpace(correctionData.cs_operator.name) ? correctionData.details?.name : correctionData.cs_operator.name;

                    // For phone, e-mail and URL, each side separately uses only its first entry
                    // whose type is exactly "provider". The comparison is case-sensitive, and
                    // entries with any other type or a null type are ignored. A missing list or no
                    // match leaves the value null, and the operator block then leaves that line
                    // out.
                    string oldPhone = null;
                    string newPhone = null;

                    string oldEmail = null;
                    string newEmail = null;
                    string oldUrl = null;
                    string newUrl = null;

                    if (_chargingStation.phones != null)
                    {
                        foreach (Phone phone in _chargingStation.phones)
                        {
                            if ("provider".Equals(phone.type))
                            {
                                oldPhone = phone.value;
                                break;
                            }
                        }
                    }

                    if (correctionData.phones != null)
                    {
                        foreach (Phone phone in correctionData.phones)
                        {
                            if ("provider".Equals(phone.type))
                            {
                                newPhone = phone.value;
                                break;
                            }
                        }
                    }

                    oldEmail = null;
                    newEmail = null;

                    if (_chargingStation.emails != null)
                    {
                        foreach (Email email in _chargingStation.emails)
                        {
                            if ("provider".Equals(email.type))
                            {
                                oldEmail = email.value;
                                break;
                            }
                        }
                    }

                    if (correctionData.emails != null)
                    {
                        foreach (Email email in correctionData.emails)
                        {
                            if ("provider".Equals(email.type))
                            {
                                newEmail = email.value;
                                break;
                            }
                        }
                    }

                    oldUrl = null;
                    newUrl = null;

                    if (_chargingStation.urls != null)
                    {
                        foreach (Url url in _chargingStation.urls)
                        {
                            if ("provider".Equals(url.type))
                            {
                                oldUrl = url.value;
                                break;
                            }
                        }
                    }

                    if (correctionData.urls != null)
                    {
                        foreach (Url url in correctionData.urls)
                        {
                            if ("provider".Equals(url.type))
                            {
                                newUrl = url.value;
                                break;
                            }
                        }
                    }

                    // The provider contacts found here are shown with the operator name. The same
                    // entries can appear again in the contact information block below, which lists
                    // every entry whatever its type.
                    stackLayout.Children.Add(CreateCorrectionLayoutOperator(Localize.GetLocalizedString("Operator"), oldValue, newValue, oldPhone, newPhone, oldEmail, newEmail, oldUrl, newUrl, row));
                    row++;
                }

                // 24-hour block, built only when the note sets open24h. Values are compared after
                // ToUpper, so "yes" and "Yes" both count as YES. Any other text, and a missing
                // station value, shows as Unknown.
                if (correctionData.nortetec_data?.open24h != null)
                {
                    // The null-conditional chain turns a missing nortetec_data or open24h into
                    // null, which falls to the default case.
                    switch (_chargingStation.nortetec_data?.open24h?.ToUpper())
                    {
                        case "YES":
                            oldValue = Localize.GetLocalizedString("Yes");
                            break;
                        case "NO":
                            oldValue = Localize.GetLocalizedString("No");
                            break;
                        default:
                            oldValue = Localize.GetLocalizedString("Unknown");
                            break;
                    }

                    // The enclosing check guarantees open24h is not null here, so ToUpper is never
                    // called on null.
                    switch (correctionData.nortetec_data?.open24h.ToUpper())
                    {
                        case "YES":
                            newValue = Localize.GetLocalizedString("Yes");
                            break;
                        case "NO":
                            newValue = Localize.GetLocalizedString("No");
                            break;
                        default:
                            newValue = Localize.GetLocalizedString("Unknown");
                            break;
                    }

                    stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Open24Hours"), oldValue, newValue, row));
                    row++;
                }

                // Access block. The entries of auth_labels.Values are joined with line breaks in
                // enumeration order; keys are not shown. Example: values "App" and "Card" give
                // "App" and "Card" on two lines.
                if (correctionData.auth_labels != null)
                {
                    if (_chargingStation.auth_labels != null)
                    {
                        foreach (string access in _chargingStation.auth_labels.Values)
                        {
                            // This separator check works only because the previous section cleared
                            // sb. Any leftover character would put a line break before the first
                            // label.
                            if (sb.Length > 0)
                            {
                                sb.Append("\n");
                            }
                            sb.Append(access);
                        }
                    }

                    // If the station has no labels the old text is empty and the Old section is
                    // hidden.
                    oldValue = sb.ToString();
                    sb.Clear();

                    // The builder was cleared just above, so the new list also starts without a
                    // leading line break.
                    foreach (string access in correctionData.auth_labels.Values)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append("\n");
                        }
                        sb.Append(access);
                    }
                    newValue = sb.ToString();
                    sb.Clear();

                    stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Access"), oldValue, newValue, row));
                    row++;
                }

                // Contact block. It is built when the note carries any of the three lists, even an
                // empty one, because only null is tested.
                if (correctionData.phones != null || correctionData.emails != null || correctionData.urls != null)
                {
                    stackLayout.Children.Add(CreateCorrectionLayoutContactInformation(_chargingStation, correctionData, row));
                    row++;
                }

                // Detail texts. Each non-null field in the note gets its own block, in this fixed
                // order, and each moves row on by itself.
                if (correctionData.details != null)
                {
                    if (correctionData.details.opening != null)
                    {
                        // Old values for these text fields come through GetLocalizedDetails(),
                        // while new values are taken from the note as stored. A station without
                        // details gives null, so no Old section is shown.
                        oldValue = _chargingStation.details?.GetLocalizedDetails().opening;
                        newValue = correctionData.details.opening;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("OpeningHours"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.locality != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().locality;
                        newValue = correctionData.details.locality;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Location"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.notification != null)
                    {
                        // Unlike the fields around it, the notification text is read straight from
                        // details, not through GetLocalizedDetails().
                        oldValue = _chargingStation.details?.notification;
                        newValue = correctionData.details.notification;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("AccessInformation"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.parking != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().parking;
                        newValue = correctionData.details.parking;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Parking"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.eat != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().eat;
                        newValue = correctionData.details.eat;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("EatAndDrink"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.sleep != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().sleep;
                        newValue = correctionData.details.sleep;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Sleep"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.costs != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().costs;
                        newValue = correctionData.details.costs;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Costs"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.interesting != null)
                    {
                        oldValue = _chargingStation.details?.GetLocalizedDetails().interesting;
                        newValue = correctionData.details.interesting;
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Interesting"), oldValue, newValue, row));
                        row++;
                    }

                    if (correctionData.details.notes != null)
                    {
                        // Notes can hold markup. The non-greedy pattern removes every "<...>"
                        // span, so "<b>Open</b> daily" becomes "Open daily". The station side uses
                        // an empty string when it has no notes, because Regex.Replace throws on a
                        // null input; the Old section is then hidden.
                        oldValue = Regex.Replace(_chargingStation.details?.GetLocalizedDetails().notes ?? string.Empty, "<.*?>", string.Empty);
                        newValue = Regex.Replace(correctionData.details.notes, "<.*?>", string.Empty);
                        stackLayout.Children.Add(CreateCorrectionLayout(Localize.GetLocalizedString("Notes"), oldValue, newValue, row));
                        row++;
                    }
                }

                // Connector block. It is shown only when at least one of the four lists in the
                // note has entries; a connectors object whose lists are all null or empty adds
                // nothing.
                if (correctionData.connectors != null)
                {
                    if (!correctionData.connectors.changed.IsNullOrEmpty() || !correctionData.connectors.removed.IsNullOrEmpty() || !correctionData.connectors.created.IsNullOrEmpty() || !correctionData.connectors.unchanged.IsNullOrEmpty())
                    {
                        // The station and the note are passed whole. The helper reads
                        // chargingStation.connectors for the Old side and the note's lists for the
                        // New side.
                        stackLayout.Children.Add(CreateCorrectionLayoutConnectors(_chargingStation, correctionData, row));
                        row++;
                    }
                }
            }
        }

        /// <summary>
        /// Deletion block: a bold title, a New caption and a fixed localized message. There is no
        /// Old section, because no value is replaced.
        /// </summary>
        private View CreateDeleteCsLayout(int row)
        {
            var layout = new StackLayout
            {
                BackgroundColor = (row % 2 == 0) ? Config.Colors.OddColor : Config.Colors.EvenColor,
                Padding = new Thickness(0),
                Spacing = 0
            };

            // Title labels use margins of 8 and 3 on iOS and 10 and 5 elsewhere. The same pairs
            // recur for every label on this page.
            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("Delete"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5)
            });

            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("New") + ":",
                TextColor = Config.Colors.TextNewColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
            });

            // The message goes through CreateValueLabel, so it gets the same cleanup and link test
            // as any other value.
            layout.Children.Add(CreateValueLabel(Localize.GetLocalizedString("StationMarkedForDeletion")));

            return layout;
        }

        /// <summary>
        /// Generic block for one corrected field: the title, then the Old caption and value when
        /// oldValue has visible text, then the New caption and value. newValue is shown even when
        /// it is null or blank, as an empty label.
        /// </summary>
        private View CreateCorrectionLayout(string title, string oldValue, string newValue, int row)
        {
            // Odd rows get EvenColor and even rows OddColor. Example: row 1 gives 1 % 2 = 1, so
            // EvenColor; row 2 gives OddColor. All Create… helpers use the same rule.
            var layout = new StackLayout
            {
                BackgroundColor = (row % 2 == 0) ? Config.Colors.OddColor : Config.Colors.EvenColor,
                Padding = new Thickness(0),
                Spacing = 0
            };

            layout.Children.Add(new CustomLabel()
            {
                Text = title,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5)
            });

            // The callers produce empty or whitespace-only old text when the station lacks the
            // field, and that text suppresses the whole Old section, caption included.
            if (oldValue != null && !string.IsNullOrWhiteSpace(oldValue))
            {
                layout.Children.Add(new CustomLabel()
                {
                    Text = Localize.GetLocalizedString("Old") + ":",
                    TextColor = Config.Colors.TextOldColor,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
                });
                layout.Children.Add(CreateValueLabel(oldValue));
            }

            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("New") + ":",
                TextColor = Config.Colors.TextNewColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
            });

            // Passed to CreateValueLabel in every case; a null newValue gives a label with no
            // text.
            layout.Children.Add(CreateValueLabel(newValue));

            return layout;
        }

        /// <summary>
        /// Operator block. It has the same shape as CreateCorrectionLayout, but each side can add
        /// up to three more value lines under the name: the provider phone, e-mail and URL, in that
        /// order.
        /// </summary>
        private View CreateCorrectionLayoutOperator(string title, string oldValue, string newValue, string oldPhone, string newPhone, string oldEmail, string newEmail, string oldUrl, string newUrl, int row)
        {
            var layout = new StackLayout
            {
                BackgroundColor = (row % 2 == 0) ? Config.Colors.OddColor : Config.Colors.EvenColor,
                Padding = new Thickness(0),
                Spacing = 0
            };

            layout.Children.Add(new CustomLabel()
            {
                Text = title,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5)
            });

            // If the old name is blank the Old caption is skipped. The old phone, e-mail and URL
            // below are still added when present, and they then follow the title with no caption.
            if (oldValue != null && !string.IsNullOrWhiteSpace(oldValue))
            {
                layout.Children.Add(new CustomLabel()
                {
                    Text = Localize.GetLocalizedString("Old") + ":",
                    TextColor = Config.Colors.TextOldColor,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
                });
                layout.Children.Add(CreateValueLabel(oldValue));
            }

            // Each contact line goes through CreateValueLabel. A phone starting with "+", an
            // address containing "@", or a URL starting with "www" or "http" becomes tappable.
            if (oldPhone != null && !string.IsNullOrWhiteSpace(oldPhone))
            {
                layout.Children.Add(CreateValueLabel(oldPhone));
            }

            if (oldEmail != null && !string.IsNullOrWhiteSpace(oldEmail))
            {
                layout.Children.Add(CreateValueLabel(oldEmail));
            }

            if (oldUrl != null && !string.IsNullOrWhiteSpace(oldUrl))
            {
                layout.Children.Add(CreateValueLabel(oldUrl));
            }

            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("New") + ":",
                TextColor = Config.Colors.TextNewColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
            });

            // The new name is shown even when it is empty, because the block is built only when an
            // operator or a name was proposed.
            layout.Children.Add(CreateValueLabel(newValue));

            if (newPhone != null && !string.IsNullOrWhiteSpace(newPhone))
            {
                layout.Children.Add(CreateValueLabel(newPhone));
            }

            if (newEmail != null && !string.IsNullOrWhiteSpace(newEmail))
            {
                layout.Children.Add(CreateValueLabel(newEmail));
            }

            if (newUrl != null && !string.IsNullOrWhiteSpace(newUrl))
            {
                layout.Children.Add(CreateValueLabel(newUrl));
            }

            return layout;
        }

        /// <summary>
        /// Contact block. It lists every phone, e-mail and URL entry, not only the provider ones,
        /// as two-column grids: a 75-unit caption column and a star column for the values. The
        /// station decides the Old part; the New part shows every list the note carries.
        /// </summary>
        private View CreateCorrectionLayoutContactInformation(ChargingStation chargingStation, NoteData correctionData, int row)
        {
            // Set when the station has any contact list and the Old caption was added; each old
            // grid below requires it.
            bool showOld = false;
            var layout = new StackLayout
            {
                BackgroundColor = (row % 2 == 0) ? Config.Colors.OddColor : Config.Colors.EvenColor,
                Padding = new Thickness(0),
                Spacing = 0
            };

            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("ContactInformation"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5)
            });

            // The Old caption depends only on the station, while each old grid below also needs
            // the note to carry the same kind of list. If the station has only URLs and the note
            // only phones, the caption appears with no old grid under it.
            if (chargingStation.phones != null || chargingStation.emails != null || chargingStation.urls != null)
            {
                layout.Children.Add(new CustomLabel()
                {
                    Text = Localize.GetLocalizedString("Old") + ":",
                    TextColor = Config.Colors.TextOldColor,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
                });
                showOld = true;
            }

            // Old phones are shown only when the note also proposes phones, so a kind of contact
            // the note does not touch is left out of the Old side.
            if (showOld && chargingStation.phones != null && correctionData.phones != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                // index counts only non-null entries, so grid rows stay contiguous when the list
                // contains nulls. The caption goes into column 0 of the first such row only.
                // Example: [null, A, B] gives rows 0 and 1, with the caption beside A.
                bool captionAdded = false;
                int index = -1;

                foreach (Phone phone in chargingStation.phones)
                {
                    if (phone != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Phone"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        // Each label gets its own recognizer, which passes the tapped label as
                        // sender to OnTelClicked.
                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnTelClicked;

                        grid.Children.Add(new CustomLabel()
                        {

                            Text = phone.value,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            if (showOld && chargingStation.emails != null && correctionData.emails != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                bool captionAdded = false;
                int index = -1;

                // Same row scheme as the phones: one auto-height row per non-null entry, the
                // caption once, and each value forwarded to OnEmailClicked when tapped.
                foreach (Email email in chargingStation.emails)
                {
                    if (email != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Email"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnEmailClicked;

                        grid.Children.Add(new CustomLabel()
                        {
                            Text = email.value,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            if (showOld && chargingStation.urls != null && correctionData.urls != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                bool captionAdded = false;
                int index = -1;

                foreach (Url url in chargingStation.urls)
                {
                    if (url != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Www"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnUrlClicked;

                        string text = url.value;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }

                        grid.Children.Add(new CustomLabel()
                        {
                            Text = text,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            // The New caption is added in every case, because the block is built only when the
            // note carries at least one contact list.
            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("New") + ":",
                TextColor = Config.Colors.TextNewColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0)
            });

            // New grids depend only on the note. An empty but non-null list still adds a grid,
            // with no rows.
            if (correctionData.phones != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                bool captionAdded = false;
                int index = -1;

                // Same row and caption scheme as the old phone grid, but driven by the note's list
                // alone.
                foreach (Phone phone in correctionData.phones)
                {
                    if (phone != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Phone"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnTelClicked;

                        grid.Children.Add(new CustomLabel()
                        {
                            Text = phone.value,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            if (correctionData.emails != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                bool captionAdded = false;
                int index = -1;

                foreach (Email email in correctionData.emails)
                {
                    if (email != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Email"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnEmailClicked;

                        grid.Children.Add(new CustomLabel()
                        {
                            Text = email.value,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            if (correctionData.urls != null)
            {
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(75) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                    },
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    ColumnSpacing = 0,
                    RowSpacing = 0
                };

                bool captionAdded = false;
                int index = -1;

                foreach (Url url in correctionData.urls)
                {
                    if (url != null)
                    {
                        index++;
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                        if (!captionAdded)
                        {
                            captionAdded = true;
                            grid.Children.Add(new CustomLabel()
                            {
                                Text = Localize.GetLocalizedString("Www"),
                                HorizontalTextAlignment = TextAlignment.Start,
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 0, 3) : new Thickness(10, 0, 0, 5)
                            }, 0, index);
                        }

                        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                        {
                            NumberOfTapsRequired = 1
                        };
                        tapGestureRecognizer.Tapped += OnUrlClicked;

                        // Same cleanup as the old URLs above, so both sides show URLs in the same
                        // form.
                        string text = url.value;
                        text = text.Replace("\"", string.Empty).Trim();
                        if (text.StartsWith("-"))
                        {
                            text = text.Substring(1);
                        }

                        grid.Children.Add(new CustomLabel()
                        {
                            Text = text,
                            TextColor = Config.Colors.TextLinkColor,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Start,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 8, 3) : new Thickness(0, 0, 10, 5),
                            GestureRecognizers = { tapGestureRecognizer }
                        }, 1, index);
                    }
                }

                layout.Children.Add(grid);
            }

            return layout;
        }

        /// <summary>
        /// Connector block. Old lists the station's connectors; New lists the note's unchanged,
        /// changed and created connectors, in that order. Removed connectors only count toward
        /// showing the block in AddCorrections and are not listed here.
        /// </summary>
        private View CreateCorrectionLayoutConnectors(ChargingStation chargingStation, NoteData correctionData, int row)
        {
            var layout = new StackLayout
            {
                BackgroundColor = (row % 2 == 0) ? Config.Colors.OddColor : Config.Colors.EvenColor,
                Padding = new Thickness(0),
                Spacing = 0
            };

            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("Connectors"),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 3, 8, 3) : new Thickness(10, 5, 10, 5)
            });

            // With no station connectors, the Old caption and its list are skipped.
            if (!chargingStation.connectors.IsNullOrEmpty())
            {
                layout.Children.Add(new CustomLabel()
                {
                    Text = Localize.GetLocalizedString("Old") + ":",
                    TextColor = Config.Colors.TextOldColor,
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5)
                });

                foreach (Connector connector in chargingStation.connectors)
                {
                    layout.Children.Add(CreateConnectorLabel(connector));
                }
            }

            // If only the removed list has entries, this caption ends the block with no rows under
            // it.
            layout.Children.Add(new CustomLabel()
            {
                Text = Localize.GetLocalizedString("New") + ":",
                TextColor = Config.Colors.TextNewColor,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5)
            });

            // The caller has checked that correctionData.connectors is not null, but each list is
            // still tested on its own because any of them may be null or empty.
            if (!correctionData.connectors.unchanged.IsNullOrEmpty())
            {
                foreach (Connector connector in correctionData.connectors.unchanged)
                {
                    layout.Children.Add(CreateConnectorLabel(connector));
                }
            }

            if (!correctionData.connectors.changed.IsNullOrEmpty())
            {
                foreach (Connector connector in correctionData.connectors.changed)
                {
                    layout.Children.Add(CreateConnectorLabel(connector));
                }
            }

            if (!correctionData.connectors.created.IsNullOrEmpty())
            {
                foreach (Connector connector in correctionData.connectors.created)
                {
                    layout.Children.Add(CreateConnectorLabel(connector));
                }
            }

            return layout;
        }

        /// <summary>
        /// Builds a value label: strips quotes, whitespace and one leading "-", and makes values
        /// that look like links tappable.
        /// </summary>
        private CustomLabel CreateValueLabel(string value)
        {
            CustomLabel label = new CustomLabel()
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 3) : new Thickness(10, 0, 10, 5)
            };

            // A null value skips cleanup and gives a label with no text.
            if (value != null)
            {
                // Quotes are removed before trimming, so spaces that sat inside the quotes are
                // trimmed too. The dash check comes last, so "\"-x\"" also loses its dash and
                // becomes "x".
                value = value.Replace("\"", string.Empty).Trim();

                if (value.StartsWith("-"))
                {
                    value = value.Substring(1);
                }

                // A value becomes a link if, ignoring case, it starts with "www" or "http",
                // contains "@", or starts with "+". Other text, such as a phone number without a
                // leading "+", stays plain.
                if (value.ToLower().StartsWith("www") || value.ToLower().StartsWith("http") || value.ToLower().Contains("@") || value.ToLower().StartsWith("+"))
                {
                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer()
                    {
                        NumberOfTapsRequired = 1
                    };

                    if (value.Contains("@"))
                    {
                        tapGestureRecognizer.Tapped += OnEmailClicked;
                    }
                    else if (value.StartsWith("+"))
                    {
                        tapGestureRecognizer.Tapped += OnTelClicked;
                    }
                    else
                    {
                        tapGestureRecognizer.Tapped += OnUrlClicked;
                    }

                    // Only link-like values get the link colour and a recognizer; other labels
                    // keep the default colour.
                    label.TextColor = Config.Colors.TextLinkColor;
                    label.GestureRecognizers.Add(tapGestureRecognizer);
                }
            }

            // The cleaned text is assigned last, after the link test has run on it.
            label.Text = value;

            return label;
        }

        /// <summary>
        /// One horizontal row per connector: "{count}x", the plug image from ConnectorHelper, the
        /// connector label, and the text from ConnectorHelper.GetPlugWatts. Example: a
        /// connectorCount of 2 shows as "2x".
        /// </summary>
        private View CreateConnectorLabel(Connector connector)
        {
            // This local stackLayout hides the page field of the same name inside this method.
            // Children added here go to the connector row, not to the page list.
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(8, 0, 8, 0) : new Thickness(10, 0, 10, 0),
                Spacing = Device.RuntimePlatform == Device.iOS ? 3 : 5
            };

            stackLayout.Children.Add(new CustomLabel()
            {
                Text = connector.connectorCount.ToString() + "x",
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 3) : new Thickness(0, 0, 0, 5)
            });

            // The icon is 16 units square on iOS and 18 elsewhere, in line with the smaller iOS
            // margins used across the page.
            stackLayout.Children.Add(new Image()
            {
                Source = ConnectorHelper.GetPlugImage(connector),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = Device.RuntimePlatform == Device.iOS ? 16 : 18,
                WidthRequest = Device.RuntimePlatform == Device.iOS ? 16 : 18,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 3) : new Thickness(0, 0, 0, 5)
            });

            stackLayout.Children.Add(new CustomLabel()
            {
                Text = connector.label,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 3) : new Thickness(0, 0, 0, 5)
            });

            stackLayout.Children.Add(new CustomLabel()
            {
                Text = ConnectorHelper.GetPlugWatts(connector),
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 3) : new Thickness(0, 0, 0, 5)
            });

            return stackLayout;
        }

        /// <summary>
        /// Resets the scroll position to the top without animation, closes the page through the
        /// controller, and then drops the station. The method is async void, so callers do not wait
        /// for these steps.
        /// </summary>
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await scrollViewContent.ScrollToAsync(0, 0, false);
            // ClosePage is awaited before the station is cleared, so the field still holds the
            // station while the page closes.
            await AppController.ClosePage();
            // The field is set directly, not through the property, so AddCorrections does not run.
            // The existing blocks stay in stackLayout until InitPage clears them.
            _chargingStation = null;
        }

        private void OnUrlClicked(object sender, EventArgs e)
        {
            // sender is the tapped label; it is passed unchanged to AppController.OpenUrl.
            AppController.OpenUrl(sender);
        }

        private void OnEmailClicked(object sender, EventArgs e)
        {
            // sender is the tapped label; it is passed unchanged to AppController.OpenEmail.
            AppController.OpenEmail(sender);
        }

        private void OnTelClicked(object sender, EventArgs e)
        {
            // sender is the tapped label; it is passed unchanged to AppController.OpenPhone.
            AppController.OpenPhone(sender);
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the platform's default back
        /// navigation does not run and the page closes through OnCloseButtonClicked instead. That
        /// handler is async void, so this method returns before the page has finished closing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            OnCloseButtonClicked(null, null);
            return true;
        }
    }
}
