/*
 * Shows one charging station's details in a Xamarin.Forms page. Setting ChargingStation builds a
 * fresh image carousel and starts AddDetails, which first shows the given station and then fetches
 * the full record from the backend. From that record it fills the operator contacts, the 24-hour
 * and access labels, the connectors and the more-information panel, and resizes the grid rows.
 * InitPage resets the rows and labels between stations and hides the login-only rows when no user
 * token is stored. The camera and status popups send notes to the server and then reload the
 * images or the whole station. Scrolling fades the title bar in over the image header.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using Nortetec.BackendApi;
using Nortetec.Controls;
using Nortetec.Controls.Popups;
using Nortetec.Data;
using Nortetec.Enums;
using Nortetec.Extensions;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.Station;
using Plugin.Media.Abstractions;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;
using Image = Nortetec.Models.Station.Image;

namespace Nortetec.Pages
{
	public partial class StationDetailsPage : AppPage
	{
		#region attributes
		/// <summary>
		/// Station handed in through the ChargingStation setter; its nortetec_id is the key for
		/// every backend fetch on this page.
		/// </summary>
		private ChargingStation _chargingStation;
		/// <summary>
		/// Record returned by GetChargingStationById; it is null until the first fetch succeeds.
		/// </summary>
		private ChargingStation _fullStation;
		private ImageCarousel _imageCarousel;
		private MappingPopup _mappingPopup;
		private StatusPopup _statusPopup;
		/// <summary>
		/// True once row 0 has been enlarged for images. Only then does OnScrollViewPropertyChanged
		/// fade the title bar.
		/// </summary>
		private bool _imagesExist;

		/// <summary>
		/// Toggled by OnMoreInformationClicked; InitPage collapses the panel again and clears this
		/// flag.
		/// </summary>
		private bool _moreInformationShown;
		#endregion
		
		/// <summary>
		/// Constructor
		/// </summary>
		public StationDetailsPage (IAppController appController) : base (appController)
		{
			InitializeComponent ();
			// The more-information control gets the same controller the page uses.
			moreInformation.AppController = appController;

			// Both popups are built once and start at scale 0. They are added to the layout only
			// while shown, then scaled up.
			_mappingPopup = new MappingPopup () {
				Scale = 0
			};
			// A selection in the mapping popup is passed back to the status popup (see
			// OnMappingDataSelected).
			_mappingPopup.MappingDataSelected += OnMappingDataSelected;
			_statusPopup = new StatusPopup () {
				Scale = 0
			};
			// The status popup asks this page to open the mapping popup as its drop-down.
			_statusPopup.ShowDropDown += OnShowDropDown;
			_statusPopup.StatusPopupClosed += OnStatusPopupClosed;
		}

		public ChargingStation ChargingStation
		{
			get
			{
				return _chargingStation;
			}
			set
			{
				_chargingStation = value;
				// The carousel is built before AddDetails runs, because AddDetails assigns its
				// Images and adds it to the layout.
				InitImageCarousel();
				// The setter does not wait for the load. The fault-only continuation observes any
				// exception from AddDetails.
				AddDetails().ContinueWith(t => { }, TaskContinuationOptions.OnlyOnFaulted);
			}
		}

		public override void InitPage()
		{
			// initialize the layout elements
			if (Device.Idiom == TargetIdiom.Phone)
			{
				// Row 0 is the header area, reset to its height without images: for example 195 on
				// an iOS phone or 265 on an Android tablet.
				contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 195 : 210);
			}
			else
			{
				contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 241 : 265);
			}

			// Detaches the carousel left by the previous station before a new one is shown.
			if (_imageCarousel != null && layoutImage.Children.Contains(_imageCarousel))
			{
				layoutImage.Children.Remove(_imageCarousel);
			}
			
			pageControl.BackgroundColor = Config.Colors.BackgroundColor;
			pageControlLabel.TextColor = Config.Colors.TitleColor;
			// Rows 1 and 2 stay collapsed unless AddDetails finds note data on the full station.
			contentGrid.RowDefinitions[1].Height = new GridLength(0);
			contentGrid.RowDefinitions[2].Height = new GridLength(0);
			
			if (_moreInformationShown)
			{
				buttonMoreInformation.RotateControl(0, 100);
				buttonMoreInformation.Text = Localize.GetLocalizedString("MoreInformation");
				// Row 17 holds the more-information panel. It is collapsed so every station opens
				// with the panel closed.
				contentGrid.RowDefinitions[17].Height = new GridLength(0);
				_moreInformationShown = false;
			}
			
			// check if the user is logged in 
			if (Database.GetInstance().GetUserToken() == null)
			{
				// With no stored user token, the camera button and rows 3 to 5 are hidden; with a
				// token they get platform-specific heights.
				cameraButton.IsVisible = false;
				contentGrid.RowDefinitions[3].Height = new GridLength(0);
				contentGrid.RowDefinitions[4].Height = new GridLength(0);
				contentGrid.RowDefinitions[5].Height = new GridLength(0);
			}
			else
			{
				cameraButton.IsVisible = true;
				contentGrid.RowDefinitions[3].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5);
				if (Device.Idiom == TargetIdiom.Phone)
				{
					contentGrid.RowDefinitions[4].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 48 : 60);
				}
				else
				{
					contentGrid.RowDefinitions[4].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 60 : 72);
				}
				contentGrid.RowDefinitions[5].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 3 : 5);
			}

			
			// The operator, contact, 24-hour and access values are cleared here because AddDetails
			// sets them only when the full station carries data.
			operatorPhoneLabel.IsVisible = false;
			operatorEmailLabel.IsVisible = false;
			operatorUrlLabel.IsVisible = false;
			operatorLabel.Text = null;
			open24Label.Text = null;
			accessLabel.Text = null;
			
			moreInformation.ClearValues();
			connectorLayout.Connectors = null;
		}

		public override void UpdateLanguage()
		{
			pageControlLabel.Text = Localize.GetLocalizedString("StationDetails");
			buttonCorrections.Text = Localize.GetLocalizedString("ShowCorrections");
			editButton.Text = Localize.GetLocalizedString("Edit");
			statusButton.Text = Localize.GetLocalizedString("SubmitStatus");
			labelOperatorTitle.Text = Localize.GetLocalizedString("Operator");
			labelOpen24Title.Text = Localize.GetLocalizedString("Open24Hours");
			labelAccessTitle.Text = Localize.GetLocalizedString("Access");
			// The button text follows the current toggle state, so a language change keeps "less"
			// while the panel is open.
			buttonMoreInformation.Text = Localize.GetLocalizedString(_moreInformationShown ? "LessInformation" : "MoreInformation");
			labelConnectorsTitle.Text = Localize.GetLocalizedString("Connectors");
			buttonBookNow.Text = Localize.GetLocalizedString("BookNow");
			
			moreInformation.UpdateLanguage();
			_statusPopup.UpdateLanguage();
			_mappingPopup.UpdateLanguage();
		}

		/// <summary>
		/// Reloads the data of the current station from the server.
		/// </summary>
		public async Task Refresh()
		{
			// Refresh mode updates the short details, the note rows, the image reset and the map
			// marker. The contact, access and connector labels are left as they are.
			await AddDetails(true);
		}
		
		#region private methods

		/// <summary>
		/// Inits the image carousel based on a charging station
		/// </summary>
		private void InitImageCarousel()
		{
			// A new carousel per station. It holds this station, and its images are set later from
			// the full record.
			_imageCarousel = new ImageCarousel
			{
				AppController = AppController,
				ChargingStation = _chargingStation,
				BackgroundColor = Config.Colors.BackgroundColor
			};
		}
		
		/// <summary>
		/// isRefresh selects between the first full load and a reload after a note was sent.
		/// Returns at once when no station is set.
		/// </summary>
		private async Task AddDetails(bool isRefresh = false)
		{
			if (_chargingStation == null)
			{
				return;
			}
			
			// The loading indicator stays up until the end of this method, covering the backend
			// fetch.
			this.ShowLoading();

			var client = BackendClient.GetInstance();
			var sb = new StringBuilder();
				
			// check if the details get reloaded after a carousel operations (add/comment)
			if (isRefresh)
			{
				// give the server a break :)
				await Task.Delay(750);
				// A failed fetch keeps the station loaded before.
				_fullStation = await client.GetChargingStationById(_chargingStation.nortetec_id) ?? _fullStation;

				// the station has no images (anymore), so the image area is reset
				if (_fullStation?.images?.Count == 0)
				{
					// reset all changes
					if (Device.Idiom == TargetIdiom.Phone)
					{
						// Same header reset as in InitPage, used when a reload shows that the last
						// image was removed.
						contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 195 : 210);
					}
					else
					{
						contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 241 : 265);
					}
					
					if (_imageCarousel != null && layoutImage.Children.Contains(_imageCarousel))
					{
						layoutImage.Children.Remove(_imageCarousel);  
					}
					
					// reset the set flags
					_imagesExist = false;
					pageControl.BackgroundColor = Config.Colors.BackgroundColor;
					pageControl.InputTransparent = false;
					pageControlLabel.TextColor = Config.Colors.TitleColor;
					pageControlLabel.InputTransparent = false;
				}
				
				// The short details are rebuilt from the reloaded record, which the ?? above keeps
				// on the previous one when the fetch returns null.
				stationDetailsShort.ChargingStation = _fullStation;
				if (_fullStation.noteData != null && _fullStation.noteData.hasNoteData)
				{
					contentGrid.RowDefinitions[1].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 32 : 40);
					contentGrid.RowDefinitions[2].Height = new GridLength(1);
				}
				// Pushes the reloaded station to the map so its marker matches the new data.
				AppController.UpdateChargingStationOnMap(_fullStation);
			}
			else
			{
				// The short details are shown from the given station before the slower full fetch
				// finishes.
				stationDetailsShort.ChargingStation = _chargingStation;
				
				// When the given station already lists images, row 0 is enlarged now (for example
				// 380 on an Android phone). _imagesExist then keeps the later check from resizing
				// it again.
				if (!_chargingStation.images.IsNullOrEmpty())
				{
					if (Device.Idiom == TargetIdiom.Phone)
					{
						contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 340 : 380);
					}
					else
					{
						contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 510 : 560);
					}
					_imagesExist = true;
				}
				
				// The full record; on null, none of the detail sections below are filled.
				_fullStation = await client.GetChargingStationById(_chargingStation.nortetec_id);

				if (_fullStation != null)
				{
					if (_fullStation.noteData != null && _fullStation.noteData.hasNoteData)
					{
						contentGrid.RowDefinitions[1].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 32 : 40);
						contentGrid.RowDefinitions[2].Height = new GridLength(1);
					}

					// The carousel is attached only when the full record has images, even if the
					// header was enlarged from the given station.
					if (!_fullStation.images.IsNullOrEmpty())
					{
						if (!_imagesExist)
						{
							if (Device.Idiom == TargetIdiom.Phone)
							{
								contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 340 : 380);
							}
							else
							{
								contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 510 : 560);
							}
							_imagesExist = true;
						}
						_imageCarousel.Images = _fullStation.images;
						// The carousel fills the parent's width at a fixed height, for example 250
						// on an Android phone inside a 380 row 0.
						layoutImage.Children.Add(_imageCarousel,
							Constraint.RelativeToParent(parent => { return parent.X;}),
							Constraint.RelativeToParent(parent => { return parent.Y; }),
							Constraint.RelativeToParent(parent => { return parent.Width; }),
							Constraint.RelativeToParent(parent =>
							{
								if (Device.Idiom == TargetIdiom.Phone)
								{
									return Device.RuntimePlatform == Device.iOS ? 225 : 250;
								}
								return Device.RuntimePlatform == Device.iOS ? 365 : 400;
							}));
						// Keeps the navigation button above the carousel that was just added.
						layoutImage.RaiseChild(navigationButton);
						// The title bar turns transparent over the images;
						// OnScrollViewPropertyChanged fades it back in as the user scrolls.
						pageControl.BackgroundColor = Color.Transparent;
						pageControlLabel.TextColor = Color.Transparent;						
					}
				
					// operator
					operatorLabel.Text = _fullStation.cs_operator == null || string.IsNullOrWhiteSpace(_fullStation.cs_operator.name) ? _fullStation.details?.name : _fullStation.cs_operator.name;

					// Only the first phone entry of type "provider" is shown; the rest are
					// ignored. The email and URL loops below follow the same rule.
					if (!_fullStation.phones.IsNullOrEmpty())
					{
						foreach (var p in _fullStation.phones)
						{
							if (p != null && "provider".Equals(p.type))
							{
								operatorPhoneLabel.IsVisible = true;
								operatorPhoneLabel.Text = p.value;
								break;
							}
						}
					}
				
					// email
					if (!_fullStation.emails.IsNullOrEmpty())
					{
						foreach (var email in _fullStation.emails)
						{
							if (email != null && "provider".Equals(email.type))
							{
								operatorEmailLabel.IsVisible = true;
								operatorEmailLabel.Text = email.value;
								break;
							}
						}
					}
				
					// url
					if (!_fullStation.urls.IsNullOrEmpty())
					{
						foreach (var website in _fullStation.urls)
						{
							if (website != null && "provider".Equals(website.type))
							{
								operatorUrlLabel.IsVisible = true;
								var url = website.value;
								// Quotes are removed and the value is trimmed, then one leading
								// dash is dropped: a value of quote, space, "-abc", quote becomes
								// "abc".
								url = url.Replace("\"", string.Empty).Trim();
								if (url.StartsWith("-")) url = url.Substring(1);
								operatorUrlLabel.Text = url;
								
								break;
							}
						}
					}
					
					// open 24h
					if ("YES".Equals(_fullStation.nortetec_data?.open24h?.ToUpper()))
					{
						open24Label.Text = Localize.GetLocalizedString("Yes");
					}
					else if("NO".Equals(_fullStation.nortetec_data?.open24h?.ToUpper()))
					{
						open24Label.Text = Localize.GetLocalizedString("No");
					}
					else
					{
						open24Label.Text = Localize.GetLocalizedString("Unknown");
					}
				
					// access
					if (!_fullStation.auth_labels.IsNullOrEmpty())
					{
						// The values are joined one per line; the builder is cleared afterwards so
						// it holds nothing from this pass.
						foreach (var authLabel in _fullStation.auth_labels.Values)
						{
							if (sb.Length > 0) sb.Append("\n");
							sb.Append(authLabel);
						}
						accessLabel.Text = sb.ToString();
						sb.Clear();
					}

					// more information
					moreInformation.ChargingStation = _fullStation;
					
					connectorLayout.Connectors = _fullStation.connectors;
				}
			}
			
			this.HideLoading();
		}

		/// <summary>
		/// Sends an image to the server.
		/// </summary>
		private async void SendImage(MediaFile file)
		{
			// Does nothing without a photo or a current station. The short delay comes before the
			// loading indicator appears.
			if (file != null && _chargingStation != null)
			{
				await Task.Delay(250);
				this.ShowLoading();
				bool? result = null;
				// The image conversion and the upload run off the main thread. result stays null
				// unless SendCsNote returns, and only true counts as success.
				await Task.Run(async () =>
				{
					var client = BackendClient.GetInstance();
					var csNote = new CsNote(_chargingStation, Database.GetInstance().GetUserToken(), "");
					var image64String = AppController.ConvertToBase64(file.GetStream(), 800, 800, 80);
					csNote.addImage(image64String);
					result = await client.SendCsNote(csNote);
				});
				if (result == true)
				{
					// On success, the carousel is reloaded before the confirmation alert is shown.
					await UpdateImages();
					await DisplayAlert(null, Localize.GetLocalizedString("ImageUploadSuccessful"),Localize.GetLocalizedString("OK"));
				}
				else
				{
					await DisplayAlert(null, Localize.GetLocalizedString("ImageUploadFailed"),Localize.GetLocalizedString("OK"));
				}
				this.HideLoading();
			}
		}

		/// <summary>
		/// Sends a given status to the server.
		/// </summary>
		/// <param name="isActive"></param>
		private async void SendStatusInformation(IsActive isActive)
		{
			// A null status, as passed when the back button closes the status popup, sends
			// nothing.
			if (isActive != null)
			{
				await Task.Delay(250);
				this.ShowLoading();
				bool? result = null;
				await Task.Run(async () =>
				{
					var client = BackendClient.GetInstance();
					// The note wraps the given station and the stored user token, like the image
					// note in SendImage.
					var csNote = new CsNote(_chargingStation, Database.GetInstance().GetUserToken(), "");
					csNote.addIsActive(isActive);
					result = await client.SendCsNote(csNote);
				});
				if (result == true)
				{
					// A full refresh follows, so the map and short details reflect the new status.
					await Refresh();
					await DisplayAlert(null, Localize.GetLocalizedString("StatusSuccessfullyTransmitted"),Localize.GetLocalizedString("OK"));
				}
				else
				{
					await DisplayAlert(null, Localize.GetLocalizedString("StatusTransmitFailed"),Localize.GetLocalizedString("OK"));
				}
				this.HideLoading();
			}
		}

		/// <summary>
		/// Updates the carousel images
		/// </summary>
		private async Task UpdateImages()
		{
			// Task.Run waits for the async lambda, so the images are fetched and their update is
			// queued before this returns.
			await Task.Run(async () =>
			{
				// Fetches the station again. Nothing changes when the fetch fails or the station
				// has no images.
				var station = await BackendClient.GetInstance().GetChargingStationById(_chargingStation.nortetec_id);

				if (station != null && !station.images.IsNullOrEmpty())
				{
					// UI changes are queued to the main thread because this code runs on a pool
					// thread.
					Device.BeginInvokeOnMainThread(() =>
					{
						// The header is enlarged and the carousel attached only the first time.
						// Later calls just replace the images.
						if (!_imagesExist)
						{
							_imagesExist = true;
							if (Device.Idiom == TargetIdiom.Phone)
							{
								contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 340 : 380);
							}
							else
							{
								contentGrid.RowDefinitions[0].Height = new GridLength(Device.RuntimePlatform == Device.iOS ? 510 : 560);
							}
							layoutImage.Children.Add(_imageCarousel,
								Constraint.RelativeToParent(parent => { return parent.X;}),
								Constraint.RelativeToParent(parent => { return parent.Y; }),
								Constraint.RelativeToParent(parent => { return parent.Width; }),
								Constraint.RelativeToParent(parent =>
								{
									if (Device.Idiom == TargetIdiom.Phone)
									{
										return Device.RuntimePlatform == Device.iOS ? 225 : 250;
									}
									return Device.RuntimePlatform == Device.iOS ? 365 : 400;
								}));
							layoutImage.RaiseChild(navigationButton);
							// Runs the scroll handler once so the title bar takes the fade that
							// matches the current scroll position.
							OnScrollViewPropertyChanged(this, new PropertyChangedEventArgs(ScrollView.ScrollYProperty.PropertyName));	
						}
						_imageCarousel.Images = station.images;
					});
				}
			});
		}
		#endregion

		#region UI EVENTS
		private async void OnCloseButtonClicked(object sender, EventArgs e)
		{
			// The page is scrolled back to the top so the next station opens there. The state is
			// cleared only after ClosePage completes.
			await scrollViewContent.ScrollToAsync(0, 0, false);
			await AppController.ClosePage();
			_chargingStation = null;
			_fullStation = null;
			_imagesExist = false;
		}
		
		private void OnNavigationButtonClicked(object sender, EventArgs e)
		{
			if (ChargingStation != null)
			{
				AppController.ShowNavigation(ChargingStation);
			}
		}
		
		private async void OnCameraClicked(object sender, EventArgs e)
		{
			var photo = await AppController.GetPhoto();
			if (photo != null)
			{
				// SendImage is async void, so this handler returns before the upload finishes.
				SendImage(photo);	
			}
		}

		private async void OnCorrectionClicked(object sender, EventArgs e)
		{
			await AppController.OpenCorrectionsPage(_fullStation);
		}

		private async void OnEditClicked(object sender, EventArgs e)
		{
			await AppController.OpenEditStationPage(EditStationType.Edit, _fullStation);
		}
		
		private void OnStatusInformationClicked(object sender, EventArgs e)
		{
			// Opens only after the full record has loaded, because the popup is seeded with its
			// is_Active value.
			if (_fullStation != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					// The popup covers the whole layout and is raised above the other children
					// before it scales in over 250 ms.
					layout.Children.Add(_statusPopup,
						Constraint.RelativeToParent(parent => {return parent.X; }),
						Constraint.RelativeToParent(parent => { return parent.Y; }),
						Constraint.RelativeToParent(parent => {return parent.Width; }),
						Constraint.RelativeToParent(parent => {return parent.Height; }));
					layout.RaiseChild(_statusPopup);
					_statusPopup.setIsActive(_fullStation.is_Active);
					_statusPopup.IsShown = true;
					_statusPopup.ScaleTo(1, 250, Easing.Linear);
				});
			}
		}

		private void OnMoreInformationClicked(object sender, EventArgs e)
		{
			if (!_moreInformationShown)
			{
				buttonMoreInformation.RotateControl(180, 100);
				buttonMoreInformation.Text = Localize.GetLocalizedString("LessInformation");
				// Auto height lets row 17 size to its content; the arrow icon rotates 180 degrees
				// to match.
				contentGrid.RowDefinitions[17].Height = new GridLength(1, GridUnitType.Auto);
			}
			else
			{
				buttonMoreInformation.RotateControl(0, 100);
				buttonMoreInformation.Text = Localize.GetLocalizedString("MoreInformation");
				contentGrid.RowDefinitions[17].Height = new GridLength(0);
			}

			_moreInformationShown = !_moreInformationShown;
		}

		private void OnBookNowClicked(object sender, EventArgs e)
		{
			DisplayAlert("Not implemented", "Not implemented yet", "OK");
		}
		
		private void OnStatusPopupClosed(object sender, IsActive isActive)
		{
			// Scales the popup down first. The continuation may run off the main thread, so the
			// removal and the send are queued back onto it.
			_statusPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith((t) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_statusPopup.IsShown = false;
					if (layout.Children.Contains(_statusPopup))
					{
						layout.Children.Remove(_statusPopup);
					}
					SendStatusInformation(isActive);
				});
			});
		}

		private void OnShowDropDown(object sender, DropDownEventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				// Added after the status popup and raised, so the mapping popup sits on top as its
				// drop-down.
				layout.Children.Add(_mappingPopup,
					Constraint.RelativeToParent(parent => { return parent.X; }),
					Constraint.RelativeToParent(parent => { return parent.Y; }),
					Constraint.RelativeToParent(parent => { return parent.Width; }),
					Constraint.RelativeToParent(parent => { return parent.Height; }));
				layout.RaiseChild(_mappingPopup);
				// The drop-down is filled with active-state choices.
				_mappingPopup.MappingDataType = DropDownDataType.ActiveState;
				_mappingPopup.IsShown = true;
				_mappingPopup.ScaleTo(1, 250, Easing.Linear);
			});
		}
		
		private void OnMappingDataSelected(object sender, DropDownData dropDownData)
		{
			// Closes like the status popup. The selection, or null from the back button, is handed
			// back to the status popup.
			_mappingPopup.ScaleTo(0, 100, Easing.Linear).ContinueWith((t) =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_mappingPopup.IsShown = false;
					if (layout.Children.Contains(_mappingPopup))
					{
						layout.Children.Remove(_mappingPopup);
					}
					
					_statusPopup.SetDropDownData(dropDownData);
				});
			});
		}

		private void OnUrlClicked(object sender, EventArgs e)
		{
			// The sender is the tapped control, passed on for the controller to open.
			AppController.OpenUrl(sender);	
		}

		private void OnEmailClicked(object sender, EventArgs e)
		{
			AppController.OpenEmail(sender);
		}
		
		private void OnTelClicked(object sender, EventArgs e)
		{
			AppController.OpenPhone(sender);
		}
		#endregion

		#region ANIMATIONS
		private void OnScrollViewPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Reacts only to vertical scrolling and only while images enlarge the header.
			// Otherwise the title bar keeps the colors InitPage set.
			if (e.PropertyName.Equals(ScrollView.ScrollYProperty.PropertyName) && _imagesExist)
			{
				var backgroundColor = Config.Colors.BackgroundColor;
				var titleColor = Config.Colors.TitleColor;
				// Fraction of the image-header height scrolled so far. The denominator is the
				// header height less the space kept visible below it, so scrollFraction reaches 1 once the
				// carousel has scrolled under the title bar. Example: a 380 header minus a 100
				// remainder gives 280; ScrollY 140 yields 0.5, a half-opaque title bar.
				var scrollFraction = scrollViewContent.ScrollY / (contentGrid.RowDefinitions[0].Height.Value - 
				                                        Config.Sizes.DetailsHeight - 
				                                        (Config.Sizes.NavButtonWidth / 2) - Config.Sizes.NavBarSize - (Device.RuntimePlatform == Device.iOS ? 16 : 0));
				// Below 1 the title bar fades in with scrollFraction as its alpha. Above 1 it stays fully
				// opaque, which also caps values past the end of the header.
				if (scrollFraction <= 1)
				{
					// scrollFraction is the alpha here, so 0 is fully transparent and 1 is opaque.
					pageControl.BackgroundColor = new Color(backgroundColor.R, backgroundColor.G, backgroundColor.B, scrollFraction);
					pageControlLabel.TextColor = new Color(titleColor.R, titleColor.G, titleColor.B, scrollFraction);
				}
				else
				{
					pageControl.BackgroundColor = backgroundColor;
					pageControlLabel.TextColor = titleColor;
				}

				// While nearly transparent (scrollFraction at or below 0.2), the title bar lets touches pass
				// through to the carousel beneath it. Past 0.2 it takes input again.
				if (scrollFraction > 0.2)
				{
					pageControl.InputTransparent = false;
					pageControlLabel.InputTransparent = false;
				}
				else
				{
					pageControl.InputTransparent = true;
					pageControlLabel.InputTransparent = true;
				}				
			}
		}

		#endregion

		protected override bool OnBackButtonPressed()
		{
			// The mapping popup is checked first because it sits above the status popup. Each call
			// passes null, so nothing is selected or sent.
			if (_mappingPopup.IsShown)
			{
				OnMappingDataSelected(null, null);
			}
			else if (_statusPopup.IsShown)
			{
				OnStatusPopupClosed(null, null);
			}
			else
			{
				OnCloseButtonClicked(null, null);
			}
			// Returning true means the system does not handle the back press; the page closes
			// itself through OnCloseButtonClicked.
			return true;
		}
	}
}
