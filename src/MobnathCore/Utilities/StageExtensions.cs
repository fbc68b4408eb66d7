using MobnathCore.DataClasses;

namespace MobnathCore.Utilities
{
	public static class StageExtensions
	{
		/// <summary>
		/// The stage's name, the form in which it is kept in the user defaults.
		/// </summary>
		public static string GetStringValue (this Stage value)
		{
			return value.ToString ();
		}
	}
}
