namespace MobnathCore.DataClasses
{
	/// <summary>
	/// The stages of the mobile number registration: no number, a number that waits for its PIN, a number confirmed
	/// by its PIN.
	/// </summary>
	public enum Stage
	{
		NotRegistered,
		NotValidated,
		Validated
	}
}
