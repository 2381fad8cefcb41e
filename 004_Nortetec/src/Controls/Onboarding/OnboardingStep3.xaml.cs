/*
 * Builds the onboarding filter step, where the user picks connector, authentication and country
 * criteria. Each category's layout starts with a small round add button. Pressing it swaps the
 * button for a removable DropDown and at once raises ShowDropDown so the host can open a selection
 * list. The host writes the choice back through SetDropDownData, which also removes a new
 * drop-down left without a value. Continue turns every drop-down that has text into a Filter
 * record, saves them together with the use-filters flag, and then raises StepFinished.
 */
using System;
using System.Collections.Generic;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models.Database;
using Nortetec.Models.Gui;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace Nortetec.Controls.Onboarding
{
    public partial class OnboardingStep3 : ContentView, IOnboarding
    {
        public event EventHandler StepFinished;
        public event EventHandler<DropDownEventArgs> ShowDropDown;

        /// <summary>
        /// One flag per category records whether that category's layout currently holds an add
        /// button, so AddAddButton never places a second one there.
        /// </summary>
        private bool _authenticationAddShown;
        private bool _connectorAddShown;
        private bool _countryAddShown;

        public OnboardingStep3()
        {
            InitializeComponent();
            AddAddButton(DropDownDataType.Connector);
            AddAddButton(DropDownDataType.Authentication);
            AddAddButton(DropDownDataType.Country);
            AddAddButton(DropDownDataType.Payment);
        }

        public void AddAddButton(DropDownDataType type)
        {
            // The tag is the enum name, and OnAddButtonClicked matches it against string cases, so
            // the enum names and those strings must stay identical.
            var button = new CustomButton
            {
                Tag = type.ToString(),
                IsRound = true,
                ControlImageType = ControlImageType.Cross,
                ControlWidth = Device.RuntimePlatform == Device.iOS ? 12 : 14
            };
            button.Clicked += OnAddButtonClicked;
            // The outer cells of this three-by-three grid act as padding around the button in the
            // centre cell. On iOS the rows are 7, 22 and 7, so the grid is 36 units tall.
            // Elsewhere they are 8, 24 and 8, giving 40.
            var grid = new Grid
            {
                ColumnSpacing = 0,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition {
                        Width = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5)
                    },
                    new ColumnDefinition {
                        Width = new GridLength(Device.RuntimePlatform == Device.iOS ? 22 : 24)
                    },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 7 : 8)},
                    new RowDefinition {Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 22 : 24)},
                    new RowDefinition {Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 7 : 8)}
                }
            };
            grid.Children.Add(button, 1, 1);

            switch(type)
            {
                case DropDownDataType.Authentication:
                {
                    if(!_authenticationAddShown)
                    {
                        authenticationLayout.Children.Add(grid);
                        _authenticationAddShown = true;
                    }
                    break;
                }
                case DropDownDataType.Connector:
                {
                    if(!_connectorAddShown)
                    {
                        connectorLayout.Children.Add(grid);
                        _connectorAddShown = true;
                    }
                    break;
                }
                case DropDownDataType.Country:
                {
                    if(!_countryAddShown)
                    {
                        countryLayout.Children.Add(grid);
                        _countryAddShown = true;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// A null dropDown is ignored. Null data on an empty drop-down means picking was cancelled
        /// for a freshly added one, so it is removed. Null data on a drop-down that already has
        /// text just closes its popup and keeps the earlier choice.
        /// </summary>
        public void SetDropDownData(DropDown dropDown, DropDownData dropDownData)
        {
            if(dropDown != null)
            {
                if(dropDownData != null)
                {
                    dropDown.Key = dropDownData.Key;
                    dropDown.Text = dropDownData.Text;
                    dropDown.ImageSource = dropDownData.Image;
                }
                else if(string.IsNullOrWhiteSpace(dropDown.Text))
                    OnRemoveDropDown(dropDown, null);
                else
                    dropDown.IsPopUpOpen = false;
            }
        }

        /// <summary>
        /// New drop-downs are removable and report both open and remove requests back to this view.
        /// The trailing OnShowDropDown call opens the list right away, so the user picks a value
        /// without a second tap.
        /// </summary>
        private void AddDropDown(DropDownDataType type)
        {
            var dropDown = new DropDown {DropDownDataType = type};
            dropDown.ShowDropDown += OnShowDropDown;
            dropDown.RemoveDropDown += OnRemoveDropDown;
            dropDown.IsRemoveable = true;
            switch (type)
            {
                case DropDownDataType.Authentication:
                {
                    authenticationLayout.Children.Add(dropDown);
                    break;
                }
                case DropDownDataType.Connector:
                {
                    connectorLayout.Children.Add(dropDown);
                    break;
                }
                case DropDownDataType.Country:
                {
                    countryLayout.Children.Add(dropDown);
                    break;                    
                }
            }
            OnShowDropDown(dropDown, new DropDownEventArgs {Type = dropDown.DropDownDataType});
        }

        /// <summary>
        /// The layouts are read in connector, authentication, country order, so filters are saved
        /// in that order. Only DropDown children count; the grids holding add buttons are skipped.
        /// </summary>
        private void OnContinueClicked(object sender, EventArgs e)
        {
            List<Filter> filters = new List<Filter>();
            var children = new List<View>();
            children.AddRange(connectorLayout.Children);
            children.AddRange(authenticationLayout.Children);
            children.AddRange(countryLayout.Children);
            foreach (var item in children)
            {
                if(item is DropDown)
                {
                    var dropDown = item as DropDown;
                    // A drop-down whose Text is null adds no filter, but an empty string still
                    // passes this test.
                    if(dropDown.Text != null)
                    {
                        var filter = new Filter();
                        // Connector keys keep only the part after the first "|", so "x|y" becomes
                        // "y". A key with no "|" gives IndexOf -1, so Substring(0) keeps it whole.
                        // Other types use the key unchanged.
                        filter.filter = dropDown.DropDownDataType == DropDownDataType.Connector? dropDown.Key.Substring(dropDown.Key.IndexOf("|") + 1) : dropDown.Key;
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
                            case DropDownDataType.Payment:
                                filter.type = (int)FilterType.Payment;
                                break;
                        }
                        filters.Add(filter);
                    }
                }
            }
            // When no filter was built nothing is written, so any previously saved filters and the
            // use-filters flag stay as they were.
            if(filters.Count > 0)
            {
                Database.GetInstance().SaveFilters(filters);
                Database.GetInstance().SaveUseFilters(true);
            }
            StepFinished?.Invoke(this, null);
        }

        private void OnRemoveDropDown(object sender, EventArgs e)
        {
            var dropDown = sender as DropDown;

            switch (dropDown.DropDownDataType)
            {
                case DropDownDataType.Connector:
                {
                    connectorLayout.Children.Remove(dropDown);
                    break;
                }
                case DropDownDataType.Authentication:
                {
                    authenticationLayout.Children.Remove(dropDown);
                    break;
                }
                case DropDownDataType.Country:
                {
                    countryLayout.Children.Remove(dropDown);
                    break;
                }
            }
        }

        /// <summary>
        /// The drop-down itself is forwarded as sender, so the host knows which one to hand back to
        /// SetDropDownData.
        /// </summary>
        private void OnShowDropDown(object sender, DropDownEventArgs e)
        {
            ShowDropDown?.Invoke(sender, e);            
        }

        /// <summary>
        /// Removing the button's parent grid and clearing the flag lets a later AddAddButton call
        /// for that category show a fresh button after the new drop-down. The Payment tag does
        /// nothing here.
        /// </summary>
        private void OnAddButtonClicked(object sender, EventArgs e)
        {
            var button = sender as CustomButton;

            switch(button.Tag)
            {
                case "Authentication":
                {
                    authenticationLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Authentication);
                    _authenticationAddShown = false;
                    break;
                }
                case "Connector":
                {
                    connectorLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Connector);
                    _connectorAddShown = false;
                    break;
                }
                case "Country":
                {
                    countryLayout.Children.Remove(button.Parent as Grid);
                    AddDropDown(DropDownDataType.Country);
                    _countryAddShown = false;
                    break;
                }
                case "Payment":
                {
                    break;
                }
            }
        }
    }
}
