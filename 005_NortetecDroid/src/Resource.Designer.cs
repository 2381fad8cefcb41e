#pragma warning disable 1591

namespace Nortetec.Droid
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute ("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{

		public partial class Drawable
		{
			
			// aapt resource value: 0x7F080000
			public const int AppIcon = 2131230720;
			
			// aapt resource value: 0x7F080001
			public const int CarTroubled = 2131230721;
			
			// aapt resource value: 0x7F080002
			public const int CarTroubled2 = 2131230722;
			
			// aapt resource value: 0x7F080003
			public const int ChargingStation = 2131230723;
			
			// aapt resource value: 0x7F080004
			public const int ChargingStation2 = 2131230724;
			
			// aapt resource value: 0x7F080005
			public const int Default = 2131230725;
			
			// aapt resource value: 0x7F080006
			public const int Favorit = 2131230726;
			
			// aapt resource value: 0x7F080007
			public const int Flag_English = 2131230727;
			
			// aapt resource value: 0x7F080008
			public const int Flag_French = 2131230728;
			
			// aapt resource value: 0x7F080009
			public const int Flag_German = 2131230729;
			
			// aapt resource value: 0x7F08000A
			public const int Flag_Spanish = 2131230730;
			
			// aapt resource value: 0x7F08000B
			public const int Location = 2131230731;
			
			// aapt resource value: 0x7F08000C
			public const int Location2 = 2131230732;
			
			// aapt resource value: 0x7F08000D
			public const int Number = 2131230733;
			
			// aapt resource value: 0x7F08000E
			public const int Number2 = 2131230734;
			
			// aapt resource value: 0x7F08000F
			public const int Pin_Refuel_Small = 2131230735;
			
			// aapt resource value: 0x7F080010
			public const int Pin_Troubled_Small = 2131230736;
			
			// aapt resource value: 0x7F080011
			public const int SearchLocation = 2131230737;
			
			// aapt resource value: 0x7F080012
			public const int SearchLocation2 = 2131230738;
			
			// aapt resource value: 0x7F080013
			public const int Splash = 2131230739;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable()
			{
			}
		}
		
		public partial class Style
		{
			
			// aapt resource value: 0x7F0F0000
			public const int MainTheme = 2131689472;
			
			// aapt resource value: 0x7F0F0001
			public const int Theme_Splash = 2131689473;
			
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style()
			{
			}
		}
		
		public partial class Styleable
		{

			private Styleable()
			{
			}

		}

		public partial class Xml
		{
			
			// aapt resource value: 0x7F100000
			public const int file_paths = 2131755008;
			
			// aapt resource value: 0x7F100001
			public const int image_share_filepaths = 2131755009;
			
			// aapt resource value: 0x7F100002
			public const int standalone_badge = 2131755010;
			
			// aapt resource value: 0x7F100003
			public const int standalone_badge_gravity_bottom_end = 2131755011;
			
			// aapt resource value: 0x7F100004
			public const int standalone_badge_gravity_bottom_start = 2131755012;
			
			// aapt resource value: 0x7F100005
			public const int standalone_badge_gravity_top_start = 2131755013;
			
			// aapt resource value: 0x7F100006
			public const int standalone_badge_offset = 2131755014;
			
			// aapt resource value: 0x7F100007
			public const int xamarin_essentials_fileprovider_file_paths = 2131755015;

			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
