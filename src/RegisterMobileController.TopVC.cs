namespace VELSARA
{
	public partial class RegisterMobileController
	{
		/// <summary>The main screen that opened the register screen.</summary>
		public MainViewController TopVC { get; set; }
	}
}
