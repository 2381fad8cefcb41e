using Microsoft.Office.Core;
using Microsoft.Office.Tools.Ribbon;

namespace Zallenia
{
	/// <summary>
	/// The add-in's group on the ribbon: Ask (voice), Dialog and Help
	/// </summary>
	public class RibbonUI
	{
		public static RibbonUI SharedInstance { get; private set; }

		private readonly RibbonButton askButton;
		private readonly RibbonButton dialogButton;
		private readonly RibbonButton helpButton;

		/// <summary>
		/// Builds the group with the host's factory and puts it on the given tab
		/// </summary>
		public RibbonUI(RibbonFactory factory, RibbonTab tab)
		{
			RibbonGroup group = factory.CreateRibbonGroup();
			group.Name = "ZalleniaGroup";
			askButton = createButton(factory, group, "AskButton");
			askButton.Click += (sender, e) => Globals.UIManager.CallAskButtonClick();
			dialogButton = createButton(factory, group, "DialogButton");
			dialogButton.Click += (sender, e) => Globals.UIManager.CallDialogButtonClick();
			helpButton = createButton(factory, group, "HelpButton");
			helpButton.Click += (sender, e) => Globals.UIManager.CallHelpButtonClick();
			tab.Groups.Add(group);
			SharedInstance = this;
		}

		private static RibbonButton createButton(RibbonFactory factory, RibbonGroup group, string name)
		{
			RibbonButton button = factory.CreateRibbonButton();
			button.Name = name;
			button.Label = name;
			button.ControlSize = RibbonControlSize.RibbonControlSizeLarge;
			group.Items.Add(button);
			return button;
		}

		/// <summary>
		/// Labels and tips in the add-in's language
		/// </summary>
		public void Localize()
		{
			Localization localization = Localization.GetInstance();
			askButton.Label = localization.GetString("askButton");
			askButton.ScreenTip = localization.GetString("askButtonTip");
			dialogButton.Label = localization.GetString("dialogButton");
			dialogButton.ScreenTip = localization.GetString("dialogButtonTip");
			helpButton.Label = localization.GetString("helpButton");
			helpButton.ScreenTip = localization.GetString("helpButtonTip");
		}
	}
}
