/*
 * A filter settings page that shows an "active stations" switch and three sections of removable
 * dropdowns (connector, authentication, country), loads them from the saved filters and writes
 * them back when the page closes. InitPage builds one dropdown per stored filter and then one add
 * button at the end of each section. Clicking an add button swaps it for an empty dropdown and
 * opens the shared mapping popup. Picking an entry fills that dropdown and puts the add button
 * back. Closing collects the current values, saves them and clears the sections; MapUpdateNeeded
 * then compares the loaded values with the saved ones.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Nortetec.Controls;
using Nortetec.Controls.Popups;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Constraint = Xamarin.Forms.Constraint;

namespace Nortetec.Pages.Menu
{
    public partial class FilterPage : AppPage
    {
        /// <summary>
        /// The dropdown the shared popup is currently filling. OnShowDropDown sets it, and
        /// OnDropDownDataSelected reads it once the popup's closing animation ends.
        /// </summary>
        private DropDown _selectedControl;
        private MappingPopup _mappingPopup;

        /// <summary>
        /// One flag per section, true while that section holds an add button. AddAddButton adds a
        /// button only while its flag is false, so a section never gets two.
        /// </summary>
        private bool _authenticationAddShown;
        private bool _connectorAddShown;
        private bool _countryAddShown;

        /// <summary>
        /// (filter type, filter value) pairs: the first list is recorded in InitPage, the second in
        /// OnCloseButtonClicked. MapUpdateNeeded compares the two.
        /// </summary>
        private List<Tuple<int, string>> _oldFilterValues = new List<Tuple<int, string>>();
        private List<Tuple<int, string>> _newFilterValues = new List<Tuple<int, string>>();

        public FilterPage(IAppController appController) : base(appController)
        {
            InitializeComponent();

            // The popup starts at scale 0 so that ScaleTo(1) in OnShowDropDown grows it into view.
            _mappingPopup = new MappingPopup { Scale = 0 };
            _mappingPopup.MappingDataSelected += OnDropDownDataSelected;
        }


        #region Public properties
        /// <summary>
        /// Compares the two lists as sets, in both directions, ignoring order and duplicates.
        /// Example: old {(Connector,"A")} and new {(Connector,"A"),(Country,"B")}: the first loop
        /// finds A, the second loop fails to find B, so the result is true. Reading the property
        /// empties both lists, so a second read returns false until InitPage and close fill them
        /// again.
        /// </summary>
        public bool MapUpdateNeeded
        {
            get
            {
                bool isUpdateNeeded = false;
                foreach (Tuple<int, string> oldTuple in _oldFilterValues)
                {
                    // Find returns null for these reference tuples when no pair has both an equal
                    // type and an equal value.
                    if (_newFilterValues.Find(t => t.Item1.Equals(oldTuple.Item1) && t.Item2.Equals(oldTuple.Item2)) == null)
                    {
                        isUpdateNeeded = true;
                        break;
                    }
                }
                if (!isUpdateNeeded)
                {
                    foreach (Tuple<int, string> newTuple in _newFilterValues)
                    {
                        if (_oldFilterValues.Find(t => t.Item1.Equals(newTuple.Item1) && t.Item2.Equals(newTuple.Item2)) == null)
                        {
                            isUpdateNeeded = true;
                            break;
                        }
                    }
                }
                _oldFilterValues = new List<Tuple<int, string>>();
                _newFilterValues = new List<Tuple<int, string>>();
                return isUpdateNeeded;
            }
        }
        #endregion



        #region Overridden methods
        /// <summary>
        /// Rebuilds the page from the stored filters each time it is called. OnCloseButtonClicked
        /// clears the sections and flags so this starts from empty layouts.
        /// </summary>
        public override void InitPage()
        {
            _oldFilterValues = new List<Tuple<int, string>>();
            List<Filter> filterCollection = Database.GetInstance().GetFilters(true);
            // Result blocks the calling thread until the helper's task finishes loading all
            // dropdown entries.
            ObservableCollection<DropDownData> dropDownData = DropDownDataHelper.GetDropDownData().Result;
            if (filterCollection != null)
            {
                foreach (Filter filter in filterCollection)
                {
                    // Every loaded filter, including the IsActive one, goes into the old values so
                    // MapUpdateNeeded can detect a switch change.
                    _oldFilterValues.Add(Tuple.Create(filter.type, filter.filter));
                    if (filter.type == (int)FilterType.IsActive)
                    {
                        // Only the exact value "1", which is what closing writes, turns the switch
                        // on.
                        activeStationsSwitch.IsToggled = "1".Equals(filter.filter);
                    }
                    else
                    {
                        DropDown dropDown = new DropDown();
                        dropDown.ShowDropDown += OnShowDropDown;
                        dropDown.RemoveDropDown += OnRemoveDropDown;
                        dropDown.IsRemoveable = true;
                        switch (filter.type)
                        {
                            case (int)FilterType.Authentication:
                                dropDown.DropDownDataType = DropDownDataType.Authentication;
                                authenticationLayout.Children.Add(dropDown);
                                // If no entry matches the stored key, SetDropDownData gets null
                                // and removes the dropdown again when its text is blank.
                                SetDropDownData(dropDown, DropDownDataHelper.FindDropDownMappingDataByKey(filter.filter, dropDownData, DropDownDataType.Authentication, true));
                                break;
                            case (int)FilterType.Connector:
                                dropDown.DropDownDataType = DropDownDataType.Connector;
                                connectorLayout.Children.Add(dropDown);
                                SetDropDownData(dropDown, DropDownDataHelper.FindDropDownMappingDataByKey(filter.filter, dropDownData, DropDownDataType.Connector, true));
                                break;
                            case (int)FilterType.Country:
                                dropDown.DropDownDataType = DropDownDataType.Country;
                                countryLayout.Children.Add(dropDown);
                                SetDropDownData(dropDown, DropDownDataHelper.FindDropDownMappingDataByKey(filter.filter, dropDownData, DropDownDataType.Country, true));
                                break;
                        }
                    }
                }
            }
            // Added after the loaded dropdowns so each add button sits at the end of its section.
            AddAddButton(DropDownDataType.Connector);
            AddAddButton(DropDownDataType.Authentication);
            AddAddButton(DropDownDataType.Country);
        }

        public override void UpdateLanguage()
        {
            labelTitle.Text = Localize.GetLocalizedString("Filter");

            labelFilterActive.Text = Localize.GetLocalizedString("FilterActive");
            labelTextFilterActive.Text = Localize.GetLocalizedString("TextFilterActive");
            activeStationsSwitch.UpdateLanguage();
            labelFilterConnector.Text = Localize.GetLocalizedString("FilterConnector");
            labelFilterAuthentication.Text = Localize.GetLocalizedString("FilterAuthentication");
            labelFilterCountry.Text = Localize.GetLocalizedString("FilterCountry");

            _mappingPopup.UpdateLanguage();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Builds a round cross button inside a small fixed-size grid, with sizes that differ on
        /// iOS. The Tag holds the enum name, which OnAddButtonClicked switches on. The grid is
        /// built even when the section's flag is already set, in which case it is simply dropped.
        /// </summary>
        private void AddAddButton(DropDownDataType type)
        {
            CustomButton button = new CustomButton
            {
                Tag = type.ToString(),
                IsRound = true,
                ControlImageType = ControlImageType.Cross,
                ControlWidth = Device.RuntimePlatform == Device.iOS ? 12 : 14,
            };
            button.Clicked += OnAddButtonClicked;
            Grid grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = new GridLength((Device.RuntimePlatform == Device.iOS ? 3 : 5), GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength((Device.RuntimePlatform == Device.iOS ? 22 : 24), GridUnitType.Absolute) },
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions =
                {
                    new RowDefinition{ Height = new GridLength((Device.RuntimePlatform == Device.iOS ? 7 : 8), GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength((Device.RuntimePlatform == Device.iOS ? 22 : 24), GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength((Device.RuntimePlatform == Device.iOS ? 7 : 8), GridUnitType.Absolute) },
                }
            };
            // The button sits in the centre cell (column 1, row 1), so the outer rows and the
            // first column act as padding.
            grid.Children.Add(button, 1, 1);
            switch (type)
            {
                case DropDownDataType.Authentication:
                    if (!_authenticationAddShown)
                    {
                        authenticationLayout.Children.Add(grid);
                        _authenticationAddShown = true;
                    }
                    break;
                case DropDownDataType.Connector:
                    if (!_connectorAddShown)
                    {
                        connectorLayout.Children.Add(grid);
                        _connectorAddShown = true;
                    }
                    break;
                case DropDownDataType.Country:
                    if (!_countryAddShown)
                    {
                        countryLayout.Children.Add(grid);
                        _countryAddShown = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Appends an empty removable dropdown to its section and opens the popup for it right
        /// away, just as if the user had tapped it.
        /// </summary>
        private void AddDropDown(DropDownDataType type)
        {
            DropDown dropDown = new DropDown
            {
                DropDownDataType = type,
                IsRemoveable = true
            };
            dropDown.ShowDropDown += OnShowDropDown;
            dropDown.RemoveDropDown += OnRemoveDropDown;
            switch (type)
            {
                case DropDownDataType.Authentication:
                    authenticationLayout.Children.Add(dropDown);
                    break;
                case DropDownDataType.Connector:
                    connectorLayout.Children.Add(dropDown);
                    break;
                case DropDownDataType.Country:
                    countryLayout.Children.Add(dropDown);
                    break;
            }
            OnShowDropDown(dropDown, new DropDownEventArgs { Type = dropDown.DropDownDataType });
        }

        /// <summary>
        /// A null entry means the popup was left without a choice, which is what the back button
        /// passes. A dropdown that never got text is removed; one that already holds a value keeps
        /// it and is only marked closed.
        /// </summary>
        private void SetDropDownData(DropDown dropDown, DropDownData dropDownData)
        {
            if (dropDown != null)
            {
                if (dropDownData != null)
                {
                    dropDown.Key = dropDownData.Key;
                    dropDown.Text = dropDownData.Text;
                    dropDown.ImageSource = dropDownData.Image;
                }
                else
                {
                    if (String.IsNullOrWhiteSpace(dropDown.Text))
                    {
                        OnRemoveDropDown(dropDown, null);
                    }
                    else
                    {
                        dropDown.IsPopUpOpen = false;
                    }
                }
            }
        }
        #endregion

        #region Button events
        /// <summary>
        /// Scrolls to the top and closes the page first, then collects and saves the values. The
        /// children are copied into a separate list before the layouts are cleared at the end.
        /// </summary>
        private async void OnCloseButtonClicked(object sender, EventArgs e)
        {
            await scrollViewContent.ScrollToAsync(0, 0, false);
            await AppController.ClosePage();
            List<Filter> saveFilterValues = new List<Filter>();
            List<View> children = new List<View>();
            _newFilterValues = new List<Tuple<int, string>>();
            children.AddRange(connectorLayout.Children);
            children.AddRange(authenticationLayout.Children);
            children.AddRange(countryLayout.Children);
            // An IsActive filter is written only when the switch is on; off is stored as the
            // absence of that filter.
            if (activeStationsSwitch.IsToggled)
            {
                Filter filter = new Filter { type = (int)FilterType.IsActive, filter = "1" };
                saveFilterValues.Add(filter);
                _newFilterValues.Add(Tuple.Create(filter.type, filter.filter));
            }

            foreach (var view in children)
            {
                if (view is DropDown)
                {
                    DropDown dropDown = view as DropDown;
	                // Dropdowns whose Text is null are not saved.
	                if (dropDown.Text != null)
	                {
		                // For connectors only the part after the first "|" is stored; "X|Y"
		                // becomes "Y". A key without "|" gives IndexOf -1, so Substring(0) keeps
		                // the whole key.
		                Filter filter = new Filter
		                {
			                filter = dropDown.DropDownDataType == DropDownDataType.Connector ? dropDown.Key.Substring(dropDown.Key.IndexOf("|") + 1) : dropDown.Key,
		                };
		                switch (dropDown.DropDownDataType)
		                {
			                case DropDownDataType.Authentication:
				                filter.type = (int)FilterType.Authentication;
				                break;
			                case DropDownDataType.Connector:
				                filter.type = (int)FilterType.Connector;
				                break;
			                case DropDownDataType.Country:
				                filter.type = (int)FilterType.Country;
				                break;
		                }
		                saveFilterValues.Add(filter);
		                _newFilterValues.Add(Tuple.Create(filter.type, filter.filter));
	                }
                }
            }

            // Saves the collected list; _newFilterValues holds the same pairs for MapUpdateNeeded.
            Database.GetInstance().SaveFilters(saveFilterValues);
            // Resetting the flags and clearing the sections lets the next InitPage rebuild them
            // without duplicate dropdowns or buttons.
            _authenticationAddShown = false;
            _connectorAddShown = false;
            _countryAddShown = false;
            connectorLayout.Children.Clear();
            authenticationLayout.Children.Clear();
            countryLayout.Children.Clear();
        }
        #endregion
        #region DropDown events
        /// <summary>
        /// The sender is stored before the UI work is queued, so the selection handler knows which
        /// dropdown to fill. The popup is placed over the whole layout through parent-relative
        /// constraints, raised above its siblings, given the dropdown's type and grown over 250 ms.
        /// </summary>
        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            _selectedControl = sender as DropDown;
            Device.BeginInvokeOnMainThread(() =>
            {
                layout.Children.Add(_mappingPopup,
                    Constraint.RelativeToParent(parent => parent.X),
                    Constraint.RelativeToParent(parent => parent.Y),
                    Constraint.RelativeToParent(parent => parent.Width),
                    Constraint.RelativeToParent(parent => parent.Height));
                layout.RaiseChild(_mappingPopup);
                _mappingPopup.MappingDataType = _selectedControl.DropDownDataType;
                _mappingPopup.IsShown = true;
                _mappingPopup.ScaleTo(1, 250, Easing.Linear);
            });
        }

        /// <summary>
        /// When no dropdown is selected this does nothing and the popup stays. Otherwise the popup
        /// shrinks over 100 ms, and after that, on the main thread, it is hidden and removed, the
        /// entry is applied and the add button is restored.
        /// </summary>
        private void OnDropDownDataSelected(object sender, DropDownData dropDownData)
        {
            if (_selectedControl != null)
            {
                _mappingPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith(t => Device.BeginInvokeOnMainThread(() =>
                {
                    _mappingPopup.IsShown = false;
                    // The Contains check keeps the removal harmless if the popup was never added.
                    if (layout.Children.Contains(_mappingPopup))
                    {
                        layout.Children.Remove(_mappingPopup);
                    }
                    SetDropDownData(_selectedControl, dropDownData);
                    // After an add-button click the flag is false, so the button returns at the
                    // end of the section. When an existing dropdown is re-picked the flag is still
                    // true and nothing is added.
                    AddAddButton(_selectedControl.DropDownDataType);
                }));
            }
        }

        /// <summary>
        /// Removes the dropdown from the section matching its type. The add-button flags are left
        /// as they are because the button stays in place.
        /// </summary>
        private void OnRemoveDropDown(object sender, EventArgs e)
        {
            DropDown dropDown = sender as DropDown;
            switch (dropDown.DropDownDataType)
            {
                case DropDownDataType.Connector:
                    connectorLayout.Children.Remove(dropDown);
                    break;
                case DropDownDataType.Authentication:
                    authenticationLayout.Children.Remove(dropDown);
                    break;
                case DropDownDataType.Country:
                    countryLayout.Children.Remove(dropDown);
                    break;
            }
        }

        /// <summary>
        /// Removes the button's parent grid, appends a new dropdown and clears the section's flag,
        /// so that AddAddButton after the next selection puts a button back. The "Payment" tag does
        /// nothing.
        /// </summary>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            CustomButton button = sender as CustomButton;
            switch (button.Tag)
            {
                case "Connector":
                    connectorLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Connector);
                    _connectorAddShown = false;
                    break;
                case "Authentication":
                    authenticationLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Authentication);
                    _authenticationAddShown = false;
                    break;
                case "Country":
                    countryLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Country);
                    _countryAddShown = false;
                    break;
                case "Payment":
                    break;
            }
        }

        #endregion

        /// <summary>
        /// With the popup open, back dismisses it as if nothing were chosen; otherwise it runs the
        /// full close-and-save path. Returning true stops the platform's default back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_mappingPopup.IsShown)
            {
                OnDropDownDataSelected(null, null);
            }
            else
            {
                OnCloseButtonClicked(null, null);
            }
            return true;
        }
    }
}
