using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Foundation;

namespace MobnathCore
{
	/// <summary>
	/// The app's texts by key, read from the strings resource that ships with the app (Localizable.strings,
	/// English, lines of the form "Key" = "Text";). Each property reads the text whose key is its own name.
	/// </summary>
	public static class I18n
	{
		static Dictionary<string, string> texts;

		/// <summary>
		/// The text under the key; a missing text gives the key itself when fallback is set, else null.
		/// </summary>
		public static string Get (string key, bool fallback)
		{
			if (texts == null)
				texts = Load (Path.Combine (NSBundle.MainBundle.ResourcePath, "Localizable.strings"));
			string text;
			return texts.TryGetValue (key, out text) ? text : (fallback ? key : null);
		}

		static Dictionary<string, string> Load (string path)
		{
			var table = new Dictionary<string, string> ();
			var pair = new Regex (@"^\s*""((?:[^""\\]|\\.)*)""\s*=\s*""((?:[^""\\]|\\.)*)""\s*;");
			foreach (string line in File.ReadAllLines (path)) {
				var match = pair.Match (line);
				if (match.Success)
					table[Regex.Unescape (match.Groups[1].Value)] = Regex.Unescape (match.Groups[2].Value);
			}
			return table;
		}

		static string Text ([CallerMemberName] string key = null)
		{
			return Get (key, true);
		}

		public static string MenuIntroLegalInfoTxtLinkDesc { get { return Text (); } }
		public static string MenuIntroLegalInfoBtnLinkDesc { get { return Text (); } }
		public static string MenuIntroLegalInfoWebURI { get { return Text (); } }
		public static string MenuRegisterMobileBtnLinkDesc { get { return Text (); } }
		public static string NavRegisterMobileDelete { get { return Text (); } }
		public static string NavRegisterMobileForm_NotRegisteredHeader { get { return Text (); } }
		public static string NavRegisterMobileInfo_NotRegisteredHeader { get { return Text (); } }
		public static string NavRegisterMobileFormAx_NotRegisteredHeader { get { return Text (); } }
		public static string NavRegisterMobileInfoAx_NotRegisteredHeader { get { return Text (); } }
		public static string NavRegisterMobileInfo_NotRegisteredText { get { return Text (); } }
		public static string NavRegisterMobileInfoAx_NotRegisteredText { get { return Text (); } }
		public static string NavRegisterMobileForm_NotValidatedHeader { get { return Text (); } }
		public static string NavRegisterMobileInfo_NotValidatedHeader { get { return Text (); } }
		public static string NavRegisterMobileForm_NotValidatedHeaderAx { get { return Text (); } }
		public static string NavRegisterMobileInfo_NotValidatedHeaderAx { get { return Text (); } }
		public static string NavRegisterMobileInfo_NotValidatedText { get { return Text (); } }
		public static string NavRegisterMobileForm_ValidatedHeader { get { return Text (); } }
	}
}
