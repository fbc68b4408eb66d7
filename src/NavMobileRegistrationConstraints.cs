namespace VELSARA
{
	/// <summary>
	/// The register screen's layout (points), as Main.storyboard lays it out: the number row starts at 110, the
	/// button row under it at 164; with the PIN form the cancel button takes that row, the PIN field sits under it
	/// and the save button under the PIN field.
	/// </summary>
	public static class NavMobileRegistrationConstraints
	{
		public const float InputLabel_Height = 44f;
		public const float InputField_Height = 44f;
		public const float NotReg_AbortBtnTop_Constant = 164f;
		public const float NotReg_SaveBtnTop_Constant = 164f;
		public const float NotVal_AbortBtnTop_Constant = 164f;
		public const float NotVal_SaveBtnTop_Constant = 262f;
		public const float UI_Logo_Width = 16f;
		public const float UI_Logo_Height = 16f;
	}
}
