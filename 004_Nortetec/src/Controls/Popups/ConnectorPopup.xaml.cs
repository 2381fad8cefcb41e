/*
 * Implements a Xamarin.Forms popup where the user picks a plug type from a drop-down and enters
 * volts, amps, power in kW and a connector count, then gets back a connector model. Setting
 * Connector either fills the fields from an existing model or clears them. Each selection triggers
 * an async lookup of the plug outlet record by the client id before the "|" in the drop-down key.
 * That record decides whether the volt/amp fields or the kW field are editable. Editing amps or
 * volts recalculates kW, and OK validates against the outlet, builds or updates the model and
 * raises PopupClosed with it.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Globalization;
using Nortetec.Extensions;

namespace Nortetec.Controls.Popups
{
    public partial class ConnectorPopup : ContentView
    {
        #region Public fields

        /// <summary>
        /// Carries the built connector when OK succeeds, or null when the popup is closed by
        /// OnPopUpClose.
        /// </summary>
        public event EventHandler<Nortetec.Models.Station.Connector> PopupClosed;
        /// <summary>
        /// Re-raised with the drop-down control as sender, so the host receives the control that
        /// asked to open.
        /// </summary>
        public event EventHandler<DropDownEventArgs> ShowDropDown;

        #endregion

        #region Private fields

        /// <summary>
        /// Backing model for Connector; null means a new connector is being entered, and
        /// BuildConnector then creates the instance on OK.
        /// </summary>
        private Nortetec.Models.Station.Connector _connector;
        /// <summary>
        /// Transparent overlays placed at cell 0,0 of the amps, volts and watts grids to cover
        /// fields that are read-only for the chosen outlet; they are created once and only added or
        /// removed afterwards.
        /// </summary>
        private BoxView _readOnlyBoxViewAmps;
        private BoxView _readOnlyBoxViewVolts;
        private BoxView _readOnlyBoxViewWatts;

        #endregion

        #region Constructors

        public ConnectorPopup()
        {
            this.InitializeComponent();

            // The negative top and bottom margins extend the overlay 2 units beyond its cell.
            _readOnlyBoxViewAmps = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -2, 0, -2)
            };
            _readOnlyBoxViewVolts = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -2, 0, -2)
            };
            _readOnlyBoxViewWatts = new BoxView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -2, 0, -2)
            };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Plain flag with no effect inside this class.
        /// </summary>
        public bool IsShown { get; set; }

        public Nortetec.Models.Station.Connector Connector
        {
            get
            {
                return _connector;
            }
            // The title follows null/non-null, then FillInputFields starts without being awaited,
            // so fields keep filling after the setter returns.
            set
            {
                _connector = value;

                if (_connector == null)
                {
                    labelTitle.Text = Localize.GetLocalizedString("NewConnector");
                }
                else
                {
                    labelTitle.Text = Localize.GetLocalizedString("EditConnector");
                }

                FillInputFields();
            }
        }

        /// <summary>
        /// BuildConnector sets this: true when it had to create the model, false when it updated an
        /// existing one.
        /// </summary>
        public bool IsNewConnector { get; set; }

        /// <summary>
        /// Validates user input
        /// </summary>
        /// <returns>True if input data is valid, false if not and error string</returns>
        private Tuple<bool, string> IsDataValid(Nortetec.Models.Mapping.PlugOutlet plugOutlet)
        {
            // Returns (true, null) or (false, localized message). A null outlet skips every
            // electrical check, and only the count is checked. Any exception while parsing becomes
            // WrongInput.
            if (plugOutlet != null)
            {
                try
                {
                    int maxAmp = plugOutlet.amps_max;
                    string phase = plugOutlet.phase;

                    if (!string.IsNullOrWhiteSpace(phase) && phase.Equals("DC"))
                    {
                        // For DC outlets amps_max acts as a kW limit on the watts field: with
                        // amps_max 150, "200" fails with "(150)". A limit of 0 disables the check,
                        // and an empty watts field fails with the same message.
                        if ((string.IsNullOrWhiteSpace(entryWatts.Text)) ||
                            (double.Parse(entryWatts.Text) > maxAmp && maxAmp > 0))
                        {
                            return new Tuple<bool, string>(false, Localize.GetLocalizedString("KwAreToHigh") + " (" + maxAmp + ")");
                        }
                    }
                    else
                    {
                        // Non-DC outlets need both volts and amps, in that order of checks, and
                        // both must parse as doubles in the current culture.
                        if ((string.IsNullOrWhiteSpace(entryVolts.Text)))
                        {
                            return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterVolts"));
                        }
                        else if (string.IsNullOrWhiteSpace(entryAmps.Text))
                        {
                            return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterAmps"));
                        }
                        else if (!double.TryParse(entryVolts.Text, out _) || !double.TryParse(entryAmps.Text, out _))
                        {
                            return new Tuple<bool, string>(false, Localize.GetLocalizedString("WrongInput"));
                        }
                        else
                        {
                            // Example: amps_max 32 and entry "40" gives AmpsAreToHigh (32). "16.5"
                            // passes the TryParse above but int.Parse throws here, and the catch
                            // turns that into WrongInput.
                            if (maxAmp > 0 && int.Parse(entryAmps.Text, CultureInfo.InvariantCulture) > maxAmp)
                            {
                                return new Tuple<bool, string>(false, Localize.GetLocalizedString("AmpsAreToHigh") + " (" + maxAmp + ")");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    return new Tuple<bool, string>(false, Localize.GetLocalizedString("WrongInput"));
                }
            }

            // The count must parse as an invariant-culture integer; any integer, including 0,
            // passes.
            if (string.IsNullOrWhiteSpace(entryCount.Text))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("PleaseEnterConnectorCount"));
            }
            else if (!int.TryParse(entryCount.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out _))
            {
                return new Tuple<bool, string>(false, Localize.GetLocalizedString("WrongInput"));
            }

            return new Tuple<bool, string>(true, null);
        }

        /// <summary>
        /// Async void: first awaits UpdateInputFields so the outlet defaults are written, then
        /// overwrites them with the connector's stored values. Reversing that order would let the
        /// defaults replace the stored values.
        /// </summary>
        private async void FillInputFields()
        {
            if (_connector != null)
            {
                // Values are captured before the awaits, so later writes use the model as it was
                // when filling started.
                int? connectorVolts = _connector.volts;
                int? connectorAmps = _connector.amps;
                int? connectorWatts = _connector.watts;
                int connectorCount = _connector.connectorCount;
                Nortetec.Models.Mapping.PlugOutlet plugOutlet;
                bool isVoltAmpInLabel = false;

                // Key format is "clientId|plugTypeKey"; every outlet lookup in this class parses
                // the integer before the "|".
                dropDown.Key = _connector.lnmaPlugTypeClientId.ToString() + "|" + _connector.lnmaPlugTypeKey;
                dropDown.Text = _connector.label;
                dropDown.ImageSource = Nortetec.Helper.ConnectorHelper.GetPlugImage(_connector.lnmaPlugTypeKey);

                await UpdateInputFields(dropDown.Key);
                // Connector can be set to null during the await. That runs ClearValues, and
                // stopping here keeps the old values from being written back.
                if (_connector == null)
                {
                    return;
                }

                plugOutlet = await Nortetec.Helper.ConnectorHelper.GetPlugOutlet(_connector.lnmaPlugTypeClientId);
                if (plugOutlet != null)
                {
                    isVoltAmpInLabel = plugOutlet.isAmpsVoltsInName;
                }

                // When the outlet carries amps/volts in its name, the defaults from
                // UpdateInputFields stay and the stored volts and amps are skipped.
                if (connectorVolts != null && connectorVolts > 0 && !isVoltAmpInLabel)
                {
                    entryVolts.Text = connectorVolts.ToString();
                }
                if (connectorAmps != null && connectorAmps > 0 && !isVoltAmpInLabel)
                {
                    entryAmps.Text = connectorAmps.ToString();
                }
                // Power comes from stored watts only when neither amps nor volts is stored.
                // Example: 7400 W gives 7.4 and "7.4". 9960 W gives 9.96, which rounds to "10.0"
                // because the kW < 10 test uses the unrounded value.
                if ((connectorAmps == null) && (connectorVolts == null))
                {
                    if (connectorWatts != null && connectorWatts > 0 && dropDown.Key != null)
                    {
                        double? kw = connectorWatts / 1000d;
                        if (kw < 10)
                        {
                            // The format uses the current culture, as do validation and
                            // BuildConnector when they read the field back.
                            entryWatts.Text = Math.Round(kw.Value, 1, MidpointRounding.ToEven).ToString("0.0");
                        }
                        else
                        {
                            // At 10 kW and above the value is floored to whole kW: 22500 W gives
                            // "22".
                            entryWatts.Text = Math.Floor(kw.Value).ToString("0");
                        }
                    }
                }

                // Written last, in invariant culture, because IsDataValid and BuildConnector read
                // it back with invariant culture.
                entryCount.Text = connectorCount.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                ClearValues();
            }
        }

        /// <summary>
        /// Does nothing if the key is null or no outlet is found. For DC outlets, amps_default and
        /// amps_max are reused as kW default and max, volt/amp fields are cleared, greyed and
        /// overlaid, and watts becomes editable. Otherwise volts and amps get outlet defaults and
        /// watts is locked.
        /// </summary>
        private async Task UpdateInputFields(string key)
        {
            if (key != null)
            {
                // The key must contain "|" preceded by an integer, or int.Parse throws into the
                // awaiting caller.
                Nortetec.Models.Mapping.PlugOutlet plugOutlet = await Nortetec.Helper.ConnectorHelper.GetPlugOutlet(int.Parse(key.Substring(0, key.IndexOf("|"))));
                if (plugOutlet != null)
                {
                    int ampDefault = plugOutlet.amps_default;
                    int ampMax = plugOutlet.amps_max;
                    int volt = plugOutlet.volts;
                    bool isVoltAmpInLabel = plugOutlet.isAmpsVoltsInName;
                    string phase = plugOutlet.phase;
                    int kwDefault = -1;
                    int kwMax = -1;

                    if (!string.IsNullOrWhiteSpace(phase) && phase.Equals("DC"))
                    {
                        // Example: a DC outlet with amps_default 50 and amps_max 150 gives
                        // kwDefault 50 and kwMax 150, and the -1 amp values keep the amp label
                        // without a range.
                        kwDefault = ampDefault;
                        kwMax = ampMax;
                        ampDefault = -1;
                        ampMax = -1;
                        entryVolts.Text = null;
                        entryAmps.Text = null;
                        labelAmps.Text = Localize.GetLocalizedString("AmperageInA");

                        entryVolts.TextColor = Config.Colors.TextDisabledColor;
                        entryAmps.TextColor = Config.Colors.TextDisabledColor;
                        labelAmps.TextColor = Config.Colors.TextDisabledColor;
                        labelVolts.TextColor = Config.Colors.TextDisabledColor;
                        entryWatts.TextColor = Config.Colors.TextColor;
                        labelWatts.TextColor = Config.Colors.TextColor;
                        if (!gridAmps.Children.Contains(_readOnlyBoxViewAmps))
                        {
                            gridAmps.Children.Add(_readOnlyBoxViewAmps, 0, 0);
                        }
                        if (!gridVolts.Children.Contains(_readOnlyBoxViewVolts))
                        {
                            gridVolts.Children.Add(_readOnlyBoxViewVolts, 0, 0);
                        }
                        if (gridWatts.Children.Contains(_readOnlyBoxViewWatts))
                        {
                            gridWatts.Children.Remove(_readOnlyBoxViewWatts);
                        }
                    }
                    else
                    {
                        // A volts value of 0 or less leaves the volts field empty.
                        if (volt > 0)
                        {
                            entryVolts.Text = volt.ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            entryVolts.Text = null;
                        }

                        if (ampDefault > 0)
                        {
                            // With default 16 and max 32, amp becomes 16 + the localized "A" + "-"
                            // + 32 + "A". Equal values keep only the default.
                            string amp = ampDefault.ToString(CultureInfo.InvariantCulture) + Localize.GetLocalizedString("A");
                            entryAmps.Text = ampDefault.ToString(CultureInfo.InvariantCulture);
                            if (ampMax > 0)
                            {
                                if (ampDefault != ampMax)
                                {
                                    amp = amp + "-" + ampMax.ToString(CultureInfo.InvariantCulture) + Localize.GetLocalizedString("A");
                                }

                                // Locking happens only inside the amps_max > 0 branch. With
                                // amps_max 0, colours and overlays from the previous selection are
                                // left as they were.
                                if (isVoltAmpInLabel)
                                {
                                    entryVolts.TextColor = Config.Colors.TextDisabledColor;
                                    entryAmps.TextColor = Config.Colors.TextDisabledColor;
                                    labelAmps.TextColor = Config.Colors.TextDisabledColor;
                                    labelVolts.TextColor = Config.Colors.TextDisabledColor;

                                    if (!gridAmps.Children.Contains(_readOnlyBoxViewAmps))
                                    {
                                        gridAmps.Children.Add(_readOnlyBoxViewAmps, 0, 0);
                                    }
                                    if (!gridVolts.Children.Contains(_readOnlyBoxViewVolts))
                                    {
                                        gridVolts.Children.Add(_readOnlyBoxViewVolts, 0, 0);
                                    }
                                }
                                else
                                {
                                    entryVolts.TextColor = Config.Colors.TextColor;
                                    entryAmps.TextColor = Config.Colors.TextColor;
                                    labelAmps.TextColor = Config.Colors.TextColor;
                                    labelVolts.TextColor = Config.Colors.TextColor;

                                    if (gridAmps.Children.Contains(_readOnlyBoxViewAmps))
                                    {
                                        gridAmps.Children.Remove(_readOnlyBoxViewAmps);
                                    }
                                    if (gridVolts.Children.Contains(_readOnlyBoxViewVolts))
                                    {
                                        gridVolts.Children.Remove(_readOnlyBoxViewVolts);
                                    }
                                }
                            }
                            labelAmps.Text = Localize.GetLocalizedString("AmperageInA") + " (" + amp + ")";
                        }
                        else
                        {
                            labelAmps.Text = Localize.GetLocalizedString("AmperageInA");
                            entryAmps.Text = null;

                            entryVolts.TextColor = Config.Colors.TextColor;
                            entryAmps.TextColor = Config.Colors.TextColor;
                            labelAmps.TextColor = Config.Colors.TextColor;
                            labelVolts.TextColor = Config.Colors.TextColor;

                            if (gridAmps.Children.Contains(_readOnlyBoxViewAmps))
                            {
                                gridAmps.Children.Remove(_readOnlyBoxViewAmps);
                            }
                            if (gridVolts.Children.Contains(_readOnlyBoxViewVolts))
                            {
                                gridVolts.Children.Remove(_readOnlyBoxViewVolts);
                            }
                        }
                        // Non-DC power is always read-only here, since OnAmpsVoltsChanged derives
                        // it from amps and volts.
                        entryWatts.TextColor = Config.Colors.TextDisabledColor;
                        labelWatts.TextColor = Config.Colors.TextDisabledColor;
                        if (!gridWatts.Children.Contains(_readOnlyBoxViewWatts))
                        {
                            gridWatts.Children.Add(_readOnlyBoxViewWatts, 0, 0);
                        }
                    }


                    // kwDefault stays -1 for AC outlets, so only DC outlets show a kW default and
                    // range here.
                    if (kwDefault > 0)
                    {
                        // Example: kwDefault 50 and kwMax 150 put "50" in the field and the
                        // default-to-max range into the label. Equal values show only the default.
                        string power = kwDefault.ToString() + Localize.GetLocalizedString("KW");
                        entryWatts.Text = kwDefault.ToString(CultureInfo.InvariantCulture);
                        if (kwMax > 0 && kwDefault != kwMax)
                        {
                            power = power + "-" + kwMax.ToString(CultureInfo.InvariantCulture) + Localize.GetLocalizedString("KW");
                        }
                        labelWatts.Text = Localize.GetLocalizedString("PowerInKW") + " (" + power + ")";
                    }
                    else
                    {
                        labelWatts.Text = Localize.GetLocalizedString("PowerInKW");
                    }
                }
            }
        }

        /// <summary>
        /// Called only after IsDataValid succeeds. A new model gets id -1 and isNew. An existing
        /// one is compared field by field, and each change sets isUpdate, which this method never
        /// resets to false. Plug metadata from the outlet is then copied on both paths.
        /// </summary>
        private Nortetec.Models.Station.Connector BuildConnector(Nortetec.Models.Mapping.PlugOutlet plugOutlet)
        {
            if (_connector == null)
            {
                _connector = new Nortetec.Models.Station.Connector();
                IsNewConnector = true;

                _connector.id = -1;
                _connector.isNew = IsNewConnector;

                _connector.lnmaPlugTypeClientId = plugOutlet.lnmaPlugTypeClientId;
                // An empty count falls back to 1.
                _connector.connectorCount = !string.IsNullOrWhiteSpace(entryCount.Text) ? int.Parse(entryCount.Text, CultureInfo.InvariantCulture) : 1;

                if (!string.IsNullOrWhiteSpace(entryAmps.Text))
                {
                    // The cast truncates, so "16.9" is stored as 16.
                    _connector.amps = (int)double.Parse(entryAmps.Text);
                }

                if (!string.IsNullOrWhiteSpace(entryVolts.Text))
                {
                    _connector.volts = (int)double.Parse(entryVolts.Text);
                }

                // For non-DC outlets with amps and volts, watts = amps * 230 * phase. The phase
                // count is the integer after the phase text's first two characters, and 400 volts
                // forces it to 3. Example: 16 A at 400 V gives 16*230*3 = 11040 W.
                if (_connector.amps != null && _connector.volts != null && !string.IsNullOrWhiteSpace(plugOutlet.phase) && !plugOutlet.phase.Equals("DC"))
                {
                    int phase = int.Parse(plugOutlet.phase.Substring(2));
                    if (_connector.volts == 400 && phase != 3)
                    {
                        phase = 3;
                    }

                    _connector.watts = (_connector.amps.Value * 230 * phase);
                }
                else
                {
                    // Otherwise watts comes from the kW field times 1000, parsed in the current
                    // culture: "7.4" gives 7400. An empty field leaves watts null.
                    if (!string.IsNullOrWhiteSpace(entryWatts.Text))
                    {
                        _connector.watts = (int)(double.Parse(entryWatts.Text) * 1000);
                    }
                }
            }
            else
            {
                IsNewConnector = false;

                // A changed plug type marks the model updated; unchanged fields leave isUpdate as
                // it was.
                if (_connector.lnmaPlugTypeClientId != plugOutlet.lnmaPlugTypeClientId)
                {
                    _connector.lnmaPlugTypeClientId = plugOutlet.lnmaPlugTypeClientId;
                    _connector.isUpdate = true;
                }

                int connectorCount = !string.IsNullOrWhiteSpace(entryCount.Text) ? int.Parse(entryCount.Text, CultureInfo.InvariantCulture) : 1;
                if (_connector.connectorCount != connectorCount)
                {
                    _connector.connectorCount = connectorCount;
                    _connector.isUpdate = true;
                }

                int? amps = null;
                if (!string.IsNullOrWhiteSpace(entryAmps.Text))
                {
                    amps = (int)double.Parse(entryAmps.Text);
                }

                // The nullable comparison treats null versus a value as a change, so clearing a
                // field stores null and flags an update.
                if (_connector.amps != amps)
                {
                    _connector.amps = amps;
                    _connector.isUpdate = true;
                }

                int? volts = null;
                if (!string.IsNullOrWhiteSpace(entryVolts.Text))
                {
                    volts = (int)double.Parse(entryVolts.Text);
                }

                if (_connector.volts != volts)
                {
                    _connector.volts = volts;
                    _connector.isUpdate = true;
                }

                int? watts = null;
                // Same formula as the new-connector branch, but the result is only stored, and
                // flagged, when it differs from the current watts.
                if (_connector.amps != null && _connector.volts != null && !string.IsNullOrWhiteSpace(plugOutlet.phase) && !plugOutlet.phase.Equals("DC"))
                {
                    int phase = int.Parse(plugOutlet.phase.Substring(2));
                    if (_connector.volts == 400 && phase != 3)
                    {
                        phase = 3;
                    }

                    watts = (_connector.amps.Value * 230 * phase);
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(entryWatts.Text))
                    {
                        watts = (int)(double.Parse(entryWatts.Text) * 1000);
                    }
                }

                if (_connector.watts != watts)
                {
                    _connector.watts = watts;
                    _connector.isUpdate = true;
                }
            }

            // These outlet fields are overwritten on both paths without setting isUpdate.
            _connector.lnmaPlugTypeKey = plugOutlet.lnmaPlugTypeKey;


            // Replaces any previous search key list with a single entry for the selected plug
            // type.
            _connector.lnmaPlugTypeSearchKeys = new List<int>() { plugOutlet.lnmaPlugTypeKey };
           
            _connector.plugType = plugOutlet.plugType;
            _connector.label = plugOutlet.displayLabel;
            _connector.phase = plugOutlet.phase;
            _connector.ranking = plugOutlet.ranking;

            return _connector;
        }

        /// <summary>
        /// Resets count to "1", empties the other fields and the drop-down, restores plain labels
        /// and makes volt/amp editable. Watts colours and the watts overlay are left untouched.
        /// </summary>
        public void ClearValues()
        {
            entryAmps.Text = null;
            entryCount.Text = "1";
            entryVolts.Text = null;
            entryWatts.Text = null;
            dropDown.Text = null;
            dropDown.Key = null;
            dropDown.ImageSource = null;
            labelAmps.Text = Localize.GetLocalizedString("AmperageInA");
            labelWatts.Text = Localize.GetLocalizedString("PowerInKW");

            entryVolts.TextColor = Config.Colors.TextColor;
            entryAmps.TextColor = Config.Colors.TextColor;
            labelAmps.TextColor = Config.Colors.TextColor;
            labelVolts.TextColor = Config.Colors.TextColor;

            if (gridAmps.Children.Contains(_readOnlyBoxViewAmps))
            {
                gridAmps.Children.Remove(_readOnlyBoxViewAmps);
            }
            if (gridVolts.Children.Contains(_readOnlyBoxViewVolts))
            {
                gridVolts.Children.Remove(_readOnlyBoxViewVolts);
            }
        }

        /// <summary>
        /// Resets labels to plain text, which drops the range suffixes UpdateInputFields added
        /// until the next selection or fill.
        /// </summary>
        public void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString(_connector == null ? "NewConnector" : "EditConnector");
            dropDown.Placeholder = Localize.GetLocalizedString("SelectConnectorType");
            labelVolts.Text = Localize.GetLocalizedString("VoltageInV");
            labelAmps.Text = Localize.GetLocalizedString("AmperageInA");
            labelCount.Text = Localize.GetLocalizedString("Count");
            labelWatts.Text = Localize.GetLocalizedString("PowerInKW");
            buttonOk.Text = Localize.GetLocalizedString("OK");
        }

        #endregion

        #region Eventhandler

        /// <summary>
        /// Exits if the surface or canvas is missing. SKPaint's default fill style makes DrawRect
        /// fill the whole clip bounds with the border colour at BorderAlpha.
        /// </summary>
        private void OnPaintBorder(object sender, SKPaintSurfaceEventArgs e)
        {
            if (e == null ||
                e.Surface == null ||
                e.Surface.Canvas == null)
            {
                return;
            }

            SKPaint paint = new SKPaint();

            e.Surface.Canvas.Clear();

            SKRect bounds = e.Surface.Canvas.LocalClipBounds;

            //border around view
            paint.IsAntialias = true;
            paint.Color = Config.Colors.ControlBorderColor.ToSKColor().WithAlpha(Config.Colors.BorderAlpha);
            e.Surface.Canvas.DrawRect(bounds, paint);

            e.Surface.Canvas.Flush();
            // The paint is disposed after Flush; an exception in between would skip disposal.
            paint.Dispose();
        }

        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            ShowDropDown?.Invoke(dropDown, e);
        }

        /// <summary>
        /// Async void, so a failed outlet lookup or key parse surfaces as an unhandled exception on
        /// the UI context.
        /// </summary>
        private async void OnDropDownKeyChanged(object sender, string key)
        {
            await UpdateInputFields(key);
        }

        /// <summary>
        /// Example: amps "16" with a phase count of 1 gives 16*230*1/1000 = 3.68 and "3.7". Amps
        /// "32" with 3 phases gives 22.08 and "22". Watts is cleared when amps is missing or
        /// invalid, no plug is selected, the outlet is missing, or it is DC.
        /// </summary>
        private async void OnAmpsVoltsChanged(object sender, EventArgs e)
        {
            // Decimal input is truncated to whole amps and volts before power is derived; text
            // that is not a number counts as empty.
            int? amps = double.TryParse(entryAmps.Text, out double ampsValue) ? (int?)ampsValue : null;
            int? volts = double.TryParse(entryVolts.Text, out double voltsValue) ? (int?)voltsValue : null;

            if (amps != null && dropDown.Key != null)
            {
                var plugOutlet = await Nortetec.Helper.ConnectorHelper.GetPlugOutlet(int.Parse(dropDown.Key.Substring(0, dropDown.Key.IndexOf("|"))));
                if (plugOutlet != null && !string.IsNullOrWhiteSpace(plugOutlet.phase) && !plugOutlet.phase.Equals("DC"))
                {
                    int phase = int.Parse(plugOutlet.phase.Substring(2));
                    // A null volts value compares unequal to 400, so the parsed phase count is
                    // used.
                    if (volts == 400 && phase != 3)
                    {
                        phase = 3;
                    }

                    double kw = ((double)amps * 230 * phase) / 1000;
                    if (kw < 10)
                    {
                        entryWatts.Text = Math.Round(kw, 1, MidpointRounding.ToEven).ToString("0.0");
                    }
                    else
                    {
                        entryWatts.Text = Math.Floor(kw).ToString("0");
                    }
                }
                else
                {
                    entryWatts.Text = null;
                }
            }
            else
            {
                entryWatts.Text = null;
            }

        }

        /// <summary>
        /// The null argument tells the host no connector was produced.
        /// </summary>
        private void OnPopUpClose(object sender, EventArgs e)
        {
            PopupClosed?.Invoke(this, null);
        }

        /// <summary>
        /// A missing selection shows an alert. If the outlet lookup returns null, nothing happens
        /// and the popup stays open. Invalid input shows the validation message and also keeps it
        /// open.
        /// </summary>
        private async void OnButtonOkClicked(object sender, EventArgs e)
        {
            if (dropDown.Key == null)
            {
                await this.DisplayAlert(null, Localize.GetLocalizedString("PleaseSelectConnectorType"), Localize.GetLocalizedString("OK"));
                return;
            }

            Nortetec.Models.Mapping.PlugOutlet plugOutlet = await Nortetec.Helper.ConnectorHelper.GetPlugOutlet(int.Parse(dropDown.Key.Substring(0, dropDown.Key.IndexOf("|"))));
            if (plugOutlet != null)
            {
                Tuple<bool, string> isValid = IsDataValid(plugOutlet);

                if (isValid.Item1)
                {
                    // BuildConnector changes _connector in place, so the host receives the same
                    // instance that Connector returns.
                    PopupClosed?.Invoke(this, BuildConnector(plugOutlet));
                }
                else
                {
                    await this.DisplayAlert(null, isValid.Item2, Localize.GetLocalizedString("OK"));
                    return;
                }
            }
        }

        #endregion
    }   
}
