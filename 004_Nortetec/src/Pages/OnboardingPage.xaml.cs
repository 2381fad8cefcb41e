/*
 * Runs a four-step onboarding flow. The page shows one step view at a time in a relative layout,
 * and four indicator dots mark the position. Each step raises StepFinished to move forward. Step 3
 * can open a mapping popup for one of its dropdowns, step 4 can open a login popup, and the page
 * hands each popup's result back to that step. Finishing step 4 or skipping saves the
 * onboarding-finished flag and opens the main page. The back button first closes an open popup,
 * then goes back one step, and on the first step asks whether to exit the app.
 */
using System;
using System.Collections.Generic;
using Nortetec.Controls;
using Nortetec.Controls.Onboarding;
using Nortetec.Controls.Popups;
using Nortetec.Data;
using Nortetec.Helper;
using Nortetec.Interfaces;
using Nortetec.Models;
using Nortetec.Models.Gui;
using Nortetec.Models.NortetecLogin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Nortetec.Pages
{
	public partial class OnboardingPage : AppPage
	{
		/// <summary>
		/// The page's own step views, released with it. Keys 0 to 3 must match the four indicator
		/// dots.
		/// </summary>
		private readonly Dictionary<int, IOnboarding> _onboardingSteps = new Dictionary<int, IOnboarding>
		{
			{ 0, new OnboardingStep1() },
			{ 1, new OnboardingStep2() },
			{ 2, new OnboardingStep3() },
			{ 3, new OnboardingStep4() },
		};

		/// <summary>
		/// The dropdown that opened the mapping popup, kept so the data chosen in the popup can be
		/// written back to it.
		/// </summary>
		private DropDown _selectedControl;
		/// <summary>
		/// Both popups are created once and reused: each open adds one to the layout and each close
		/// removes it.
		/// </summary>
		private MappingPopup _mappingPopup;
		private LoginPopup _loginPopup;
		private IOnboarding _currentStep;

		public OnboardingPage(IAppController appController) : base(appController)
		{
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();

			// Starting at scale 0 lets ScaleTo(1, 250) animate the popup open from nothing.
			_mappingPopup = new MappingPopup
			{
				Scale = 0
			};
			_mappingPopup.MappingDataSelected += OnMappingDataSelected;
			_loginPopup = new LoginPopup
			{
				Scale = 0
			};
			_loginPopup.LoginPopupClosed += OnLoginPopupClosed;

			// This first SetContent finds _currentStep null, so it has no handlers to detach.
			SetIndicators(0);
			SetContent(0);
		}

		public override void InitPage()
		{
		}

		public override void UpdateLanguage()
		{
		}

		/// <summary>
		/// The first call creates four 16x16 images; later calls only swap their sources, so the
		/// layout must then hold exactly these four children. The dot at index gets the circle with
		/// false as its last argument and the others get true, so index 2 marks the third dot.
		/// </summary>
		private void SetIndicators(int index)
		{
			indicatorLayout.BeginUpdate();

			if (indicatorLayout.Children.Count > 0)
			{
				for (var i = 0; i < 4; i++)
				{
					(indicatorLayout.Children[i] as Image).Source = i == index
						? ImageHelper.GetCircle(32, 32, Config.Colors.TextColor, false)
						: ImageHelper.GetCircle(32, 32, Config.Colors.TextColor, true);
				}
			}
			else
			{
				for (var i = 0; i < 4; i++)
				{
					Image image = new Image
					{
						WidthRequest = 16,
						HeightRequest = 16,
						Source = i == index
							? ImageHelper.GetCircle(32, 32, Config.Colors.TextColor, false)
							: ImageHelper.GetCircle(32, 32, Config.Colors.TextColor, true)
					};

					indicatorLayout.Children.Add(image);
				}
			}

			indicatorLayout.UpdateFinished();
		}

		private void SetContent(int index)
		{
			// Step instances are reused, so handlers must be detached before swapping.
			// Otherwise revisiting a step would stack duplicate handlers.
			if (_currentStep != null)
			{
				_currentStep.StepFinished -= OnStepFinished;
				if (_currentStep is OnboardingStep3 previousStep3)
				{
					previousStep3.ShowDropDown -= OnShowDropDown;
				}

				if (_currentStep is OnboardingStep4 previousStep4)
				{
					previousStep4.ShowLogin -= OnShowLoginPopup;
				}

				layout.Children.Remove(_currentStep as View);
			}

			_currentStep = _onboardingSteps[index];
			_currentStep.StepFinished += OnStepFinished;
			if (_currentStep is OnboardingStep3 onboarding3)
			{
				onboarding3.ShowDropDown += OnShowDropDown;
			}

			if (_currentStep is OnboardingStep4 onboarding4)
			{
				onboarding4.ShowLogin += OnShowLoginPopup;
			}

			// The step fills the parent's width, and its height leaves room for the navigation bar
			// plus 8 on iOS or 10 elsewhere. For a parent 600 high on iOS, the step is 592 minus
			// OnboardingNavHeight.
			layout.Children.Add(_currentStep as View,
				Constraint.RelativeToParent(parent => parent.X),
				Constraint.RelativeToParent(parent => 0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height - Config.Sizes.OnboardingNavHeight - ((Device.RuntimePlatform == Device.iOS) ? 8 : 10)));
		}

		/// <summary>
		/// The sender is one step type, so exactly one branch runs, and each forward move is one
		/// index further.
		/// </summary>
		private async void OnStepFinished(object sender, EventArgs e)
		{
			if (sender is OnboardingStep1)
			{
				SetIndicators(1);
				SetContent(1);
			}

			if (sender is OnboardingStep2)
			{
				SetIndicators(2);
				SetContent(2);
			}

			if (sender is OnboardingStep3)
			{
				SetIndicators(3);
				SetContent(3);
			}

			if (sender is OnboardingStep4)
			{
				// The flag is saved before navigating, so the onboarding is marked done even if
				// opening the main page does not complete.
				Database.GetInstance().SaveOnboardingFinished(true);
				await AppController.OpenMainPage(true);
			}
		}

		private async void OnSkipClicked(object sender, EventArgs e)
		{
			Database.GetInstance().SaveOnboardingFinished(true);
			await AppController.OpenMainPage(true);
		}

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

				// RaiseChild draws the popup above the step view that was added before it.
				layout.RaiseChild(_mappingPopup);

				_mappingPopup.MappingDataType = _selectedControl.DropDownDataType;
				_mappingPopup.IsShown = true;

				_mappingPopup.ScaleTo(1, 250);
			});
		}

		private void OnMappingDataSelected(object sender, DropDownData mappingData)
		{
			if (_selectedControl != null)
			{
				// The work after ScaleTo finishes can run off the UI thread, so the layout changes
				// are sent back through BeginInvokeOnMainThread. With no selected dropdown, the
				// popup stays open.
				_mappingPopup.ScaleTo(0, 100).ContinueWith(t =>
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						_mappingPopup.IsShown = false;
						if (layout.Children.Contains(_mappingPopup))
						{
							layout.Children.Remove(_mappingPopup);
						}

						// The result is applied only while step 3 is still the current step.
						if (_currentStep != null && _currentStep is OnboardingStep3 onboardingStep3)
						{
							onboardingStep3.SetDropDownData(_selectedControl, mappingData);
							onboardingStep3.AddAddButton(_selectedControl.DropDownDataType);
						}
					});
				});
			}
		}

		private void OnShowLoginPopup(object sender, EventArgs e)
		{
			Device.BeginInvokeOnMainThread(() =>
			{
				layout.Children.Add(_loginPopup,
					Constraint.RelativeToParent(parent => parent.X),
					Constraint.RelativeToParent(parent => parent.Y),
					Constraint.RelativeToParent(parent => parent.Width),
					Constraint.RelativeToParent(parent => parent.Height));

				layout.RaiseChild(_loginPopup);

				// Item1 of the stored login data pre-fills the email field.
				_loginPopup.SetEmailText(Database.GetInstance().GetLoginData().Item1);
				_loginPopup.IsShown = true;
				_loginPopup.IsVisible = true;

				_loginPopup.ScaleTo(1, 250);
			});
		}

		private void OnLoginPopupClosed(object sender, Login login)
		{
			_loginPopup.ScaleTo(0, 100).ContinueWith(t =>
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					_loginPopup.IsShown = false;
					if (layout.Children.Contains(_loginPopup))
					{
						layout.Children.Remove(_loginPopup);
					}

					if (_currentStep != null && _currentStep is OnboardingStep4 onboarding4)
					{
						onboarding4.SetLoginData(login);
					}
				});
			});
		}

		protected override bool OnBackButtonPressed()
		{
			if (_mappingPopup.IsShown)
			{
				// Back with the mapping popup open closes it through the selection path and passes
				// null as the data.
				OnMappingDataSelected(null, null);
			}
			else if (_loginPopup.IsShown)
			{
				// Closing with a Failed login lets step 4 treat the back press like a cancelled
				// login.
				OnLoginPopupClosed(null, new Login { status = LoginStatus.Failed });
			}
			else if (_currentStep != null && !(_currentStep is OnboardingStep1))
			{
				// These checks must stay in ascending order. Because SetContent replaces
				// _currentStep, checking step 4 before step 3 would move back two steps in one
				// press.
				if (_currentStep is OnboardingStep2)
				{
					SetIndicators(0);
					SetContent(0);
				}

				if (_currentStep is OnboardingStep3)
				{
					SetIndicators(1);
					SetContent(1);
				}

				if (_currentStep is OnboardingStep4)
				{
					SetIndicators(2);
					SetContent(2);
				}
			}
			else
			{
				// DisplayAlert returns true for the Yes button, and only that answer closes the
				// application.
				DisplayAlert(null, Localize.GetLocalizedString("ExitQuestion"), Localize.GetLocalizedString("Yes"), Localize.GetLocalizedString("No")).ContinueWith(t =>
				{
					if (t.Result)
					{
						AppController.CloseApplication();
					}
				});
			}

			// Returning true means the platform's own back handling never runs.
			return true;
		}
	}
}
