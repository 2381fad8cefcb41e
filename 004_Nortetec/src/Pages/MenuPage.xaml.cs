/*
 * Shows the app menu: localized buttons for profile, filter, adding a station, language, addresses
 * and about, plus a switch whose state is read from and saved to the database singleton. When the
 * page gets a new size, OnSizeAllocated stores it and calls UpdateButtons, which moves the buttons
 * around contentGrid. Wider than tall uses two columns in rows 0–2; otherwise one column in rows
 * 0–5. Whether a user token is stored decides where the add-station button goes or whether its row
 * collapses. SetButtonColors then colours the visible buttons in reading order, and each click
 * handler awaits a navigation call on the app controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nortetec.Enums;
using Xamarin.Forms;

namespace Nortetec.Pages
{
    public partial class MenuPage : AppPage
    {
        /// <summary>
        /// Last allocated size, compared in OnSizeAllocated so the layout is rebuilt only when the
        /// size changes; both start at 0.
        /// </summary>
        private double _width;
        private double _height;

        public MenuPage (Interfaces.IAppController appController) : base(appController)
        {
            InitializeComponent ();
        }

        public override void InitPage ()
        {
            // Loads the stored filter setting into the switch.
            filterSwitch.IsToggled = Data.Database.GetInstance().GetUseFilters();
        }

        public override void UpdateLanguage ()
        {
            labelTitle.Text = Localize.GetLocalizedString("Menu");
            buttonAbout.Text = Localize.GetLocalizedString("About");
            buttonAddresses.Text = Localize.GetLocalizedString("Addresses");
            buttonAddStation.Text = Localize.GetLocalizedString("AddStation");
            buttonFilter.Text = Localize.GetLocalizedString("Filter");
            buttonLanguage.Text = Localize.GetLocalizedString("Language");
            buttonMyProfile.Text = Localize.GetLocalizedString("MyProfile");
            filterSwitch.UpdateLanguage();
        }

        public void UpdateButtons ()
        {
            // A null token picks the layout variant in both orientations.
            string token = Data.Database.GetInstance().GetUserToken();

            // Strictly wider than tall counts as landscape, so an 800x480 page takes this branch
            // while a square page takes the portrait branch.
            if (_width > _height)
            {
                contentGrid.ColumnDefinitions[1].Width = GridLength.Star;
                contentGrid.RowDefinitions[0].Height = GridLength.Star;
                contentGrid.RowDefinitions[1].Height = GridLength.Star;
                contentGrid.RowDefinitions[2].Height = GridLength.Star;
                // Rows 3–5 collapse to zero height, so anything left there is invisible. With no
                // token, the add-station button is parked in row 3 to hide it.
                contentGrid.RowDefinitions[3].Height = 0;
                contentGrid.RowDefinitions[4].Height = 0;
                contentGrid.RowDefinitions[5].Height = 0;

                buttonFilter.SetValue(Grid.ColumnProperty, 1);
                buttonFilter.SetValue(Grid.RowProperty, 0);
                gridFilter.SetValue(Grid.ColumnProperty, 1);
                gridFilter.SetValue(Grid.RowProperty, 0);

                // With no token, about spans both columns of row 2 and is centred. With a token,
                // it shares row 2 with addresses and is left aligned.
                if (token == null)
                {
                    buttonAddStation.SetValue(Grid.ColumnProperty, 0);
                    buttonAddStation.SetValue(Grid.RowProperty, 3);
                    buttonLanguage.SetValue(Grid.ColumnProperty, 0);
                    buttonLanguage.SetValue(Grid.RowProperty, 1);
                    buttonAddresses.SetValue(Grid.ColumnProperty, 1);
                    buttonAddresses.SetValue(Grid.RowProperty, 1);
                    buttonAbout.SetValue(Grid.ColumnProperty, 0);
                    buttonAbout.SetValue(Grid.RowProperty, 2);
                    buttonAbout.SetValue(Grid.ColumnSpanProperty, 2);
                    buttonAbout.ContentAlignment = Enums.ContentAlignment.Center;
                }
                else
                {
                    buttonAddStation.SetValue(Grid.ColumnProperty, 0);
                    buttonAddStation.SetValue(Grid.RowProperty, 1);
                    buttonLanguage.SetValue(Grid.ColumnProperty, 1);
                    buttonLanguage.SetValue(Grid.RowProperty, 1);
                    buttonAddresses.SetValue(Grid.ColumnProperty, 0);
                    buttonAddresses.SetValue(Grid.RowProperty, 2);
                    buttonAbout.SetValue(Grid.ColumnProperty, 1);
                    buttonAbout.SetValue(Grid.RowProperty, 2);
                    buttonAbout.SetValue(Grid.ColumnSpanProperty, 1);
                    buttonAbout.ContentAlignment = Enums.ContentAlignment.Left;
                }
            }
            else
            {
                // Column 1 collapses and every button moves to column 0, one per row.
                contentGrid.ColumnDefinitions[1].Width = 0;
                // Row 2 is left out here because its height depends on the token check below. In
                // landscape it is always a star row.
                contentGrid.RowDefinitions[0].Height = GridLength.Star;
                contentGrid.RowDefinitions[1].Height = GridLength.Star;
                contentGrid.RowDefinitions[3].Height = GridLength.Star;
                contentGrid.RowDefinitions[4].Height = GridLength.Star;
                contentGrid.RowDefinitions[5].Height = GridLength.Star;

                buttonFilter.SetValue(Grid.ColumnProperty, 0);
                buttonFilter.SetValue(Grid.RowProperty, 1);
                gridFilter.SetValue(Grid.ColumnProperty, 0);
                gridFilter.SetValue(Grid.RowProperty, 1);
                buttonAddStation.SetValue(Grid.ColumnProperty, 0);
                buttonAddStation.SetValue(Grid.RowProperty, 2);
                buttonLanguage.SetValue(Grid.ColumnProperty, 0);
                buttonLanguage.SetValue(Grid.RowProperty, 3);
                buttonAddresses.SetValue(Grid.ColumnProperty, 0);
                buttonAddresses.SetValue(Grid.RowProperty, 4);
                buttonAbout.SetValue(Grid.ColumnProperty, 0);
                buttonAbout.SetValue(Grid.RowProperty, 5);
                buttonAbout.SetValue(Grid.ColumnSpanProperty, 1);
                buttonAbout.ContentAlignment = Enums.ContentAlignment.Left;

                if (token == null)
                {
                    contentGrid.RowDefinitions[2].Height = 0;
                }
                else
                {
                    contentGrid.RowDefinitions[2].Height = GridLength.Star;
                }
            }

            // Colours follow the new positions, so they must be reassigned after every
            // rearrangement.
            SetButtonColors ();
        }

        private void SetButtonColors()
        {
            // Advances once per coloured button, so Config.Colors.MenuButtonColors needs an entry
            // for every index reached across all visible rows.
            int colorIndex = 0;

            for (int i = 0; i < contentGrid.RowDefinitions.Count; i++)
            {
                // Zero-height rows are skipped, so hidden buttons take no colour. For example, a
                // portrait page without a token skips row 2, and the buttons in row 3 get the next
                // colour after row 1's.
                if (contentGrid.RowDefinitions[i].Height.IsStar)
                {
                    // Reads each child's current row attached property, so buttons moved by
                    // UpdateButtons are found in their new rows. ToList evaluates at once, while i
                    // still holds this row.
                    List<View> rowChildren = contentGrid.Children.Where (b => Grid.GetRow(b) == i).ToList();

                    // Orders a row's children by column, so in landscape the left button gets the
                    // lower colour index.
                    rowChildren.Sort ((c1, c2) =>
                        ((int)c1.GetValue(Grid.ColumnProperty)).CompareTo((int)c2.GetValue(Grid.ColumnProperty)));

                    foreach (View child in rowChildren)
                    {
                        if (child != null)
                        {
                            // Only CustomButton children and Grid wrappers consume a colour; other
                            // views in the row are left as they are.
                            if (child is Controls.CustomButton)
                            {
                                (child as Controls.CustomButton).BackColor = Config.Colors.MenuButtonColors[colorIndex];
                                colorIndex++;
                            }
                            // For a nested Grid, only the child at its row 0, column 0 is
                            // coloured, and it uses the same shared index.
                            if (child is Grid)
                            {
                                // Filter view
                                View innerButton = (child as Grid).Children.Where(c => Grid.GetRow(c) == 0
                                    && Grid.GetColumn(c) == 0).FirstOrDefault();
                                if (innerButton != null && innerButton is Controls.CustomButton)
                                {
                                    (innerButton as Controls.CustomButton).BackColor = Config.Colors.MenuButtonColors[colorIndex];
                                    colorIndex++;
                                }
                            }
                        }
                    }
                }
            }
        }

        private async void OnCloseButtonClicked (object sender, EventArgs e)
        {
            // Awaits the controller closing this page.
            await AppController.ClosePage();
        }

        private async void OnSwitchToggled (object sender, ToggledEventArgs e)
        {
            // Runs the database save in a task started by Task.Factory.StartNew and awaits it;
            // e.Value is the switch's new state.
            await System.Threading.Tasks.Task.Factory.StartNew(() => 
                Data.Database.GetInstance().SaveUseFilters(e.Value)
            );
        }

        private async void OnProfileButtonClicked (object sender, EventArgs e)
        {
            await AppController.OpenProfilePage ();
        }

        private async void OnFilterButtonClicked (object sender, EventArgs e)
        {
            // Simulate clicking filter button when grid is clicked
            if (sender is Grid)
            {
                // A tap on the surrounding grid first replays the filter button's click, then
                // opens the filter page exactly as a direct button tap does.
                await buttonFilter.SimulateClick();
            }

            await AppController.OpenFilterPage ();
        }

        private async void OnAddStationButtonClicked (object sender, EventArgs e)
        {
            // Opens the station editor in New mode with no existing station passed.
            await AppController.OpenEditStationPage (EditStationType.New, null);
        }

        private async void OnLanguageButtonClicked (object sender, EventArgs e)
        {
            await AppController.OpenLanguagePage ();
        }

        private async void OnAddressesButtonClicked (object sender, EventArgs e)
        {
            await AppController.OpenAddressesPage ();
        }

        private async void OnAboutButtonClicked (object sender, EventArgs e)
        {
            await AppController.OpenAboutPage ();
        }

        protected override bool OnBackButtonPressed()
        {
            // The close handler is async void, so it starts here without being awaited. Returning
            // true tells Xamarin.Forms the press is handled, so its default back navigation does
            // not run.
            OnCloseButtonClicked (null, null);
            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Xamarin.Forms may report the same size more than once. The comparison avoids
            // rebuilding the grid and recolouring when nothing changed.
            if (_width != width || _height != height)
            {
                _width = width;
                _height = height;

                // Layout is skipped while contentGrid is null; the stored size is still updated,
                // so the next differing size triggers the rebuild.
                if (contentGrid != null)
                {
                    UpdateButtons ();
                }
            }
        }
    }
}
