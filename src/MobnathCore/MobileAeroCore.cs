using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Foundation;
using UIKit;
using MobnathCore.DataClasses;
using MobnathCore.Utilities;

namespace MobnathCore
{
	/// <summary>
	/// The mobile registration core: its service, its texts and the registration state, which is kept in the
	/// user defaults across launches.
	/// </summary>
	public static class MobileAeroCore
	{
		public static class Core
		{
			static IOSMobileService service;

			public static IOSMobileService IOSMobileService
			{
				get
				{
					if (service == null)
					{
						service = new IOSMobileService ();
						service.SetSecurePassphrase (Mobile.GetSdkPassphrase ());
					}
					return service;
				}
			}

			public static class Context
			{
				public static class Locals
				{
					public static string Get (string key)
					{
						return I18n.Get (key, false);
					}

					/// <summary>
					/// The text key for a service error. The server's errors read "&lt;status&gt;: {"error":"&lt;code&gt;"}";
					/// a code with a text of its own maps to NavRegisterMobileError_&lt;code&gt;, any other failure to
					/// NavRegisterMobileError.
					/// </summary>
					public static string GetErrorString (string message)
					{
						var code = Regex.Match (message ?? "", @"""error""\s*:\s*""(\w+)""");
						string key = "NavRegisterMobileError_" + code.Groups[1].Value;
						return code.Success && I18n.Get (key, false) != null ? key : "NavRegisterMobileError";
					}
				}
			}

			public static class Mobile
			{
				const string StageKey = "MobileRegisterStage";
				const string NumberKey = "MobileRegisterNumber";
				const string PassphraseKey = "MobileSdkPassphrase";

				static NSUserDefaults Defaults { get { return NSUserDefaults.StandardUserDefaults; } }

				public static Stage MobileRegisterStage
				{
					get
					{
						Stage stage;
						return Enum.TryParse (Defaults.StringForKey (StageKey), out stage) ? stage : Stage.NotRegistered;
					}
					set { Defaults.SetString (value.GetStringValue (), StageKey); }
				}

				/// <summary>
				/// The number that was sent to the registration server, null when there is none.
				/// </summary>
				public static string MobileNumber
				{
					get { return Defaults.StringForKey (NumberKey); }
					set { Defaults.SetString (value, NumberKey); }
				}

				public static MobileRegisterMode MobileRegisterMode
				{
					get { return (MobileRegisterMode)Enum.Parse (typeof (MobileRegisterMode), "" + NSBundle.MainBundle.InfoDictionary["MobileRegisterMode"]); }
				}

				/// <summary>
				/// This install's secret under which the server keeps the number: made once, then kept.
				/// </summary>
				public static string GetSdkPassphrase ()
				{
					string passphrase = Defaults.StringForKey (PassphraseKey);
					if (passphrase == null)
					{
						passphrase = Convert.ToBase64String (RandomNumberGenerator.GetBytes (32));
						Defaults.SetString (passphrase, PassphraseKey);
					}
					return passphrase;
				}

				public static void ShowRootController ()
				{
					var tabs = (UITabBarController)UIApplication.SharedApplication.Delegate.Window.RootViewController;
					((UINavigationController)tabs.SelectedViewController).PopToRootViewController (true);
				}

				/// <summary>
				/// Once the number is confirmed, the server stops sending the PIN by call or SMS.
				/// </summary>
				public static void UnregisterForCallAndSms ()
				{
					Core.IOSMobileService.StopPinDelivery ();
				}
			}
		}
	}
}
