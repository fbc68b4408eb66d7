using System;

namespace MobnathCore
{
	/// <summary>
	/// Confirms the registered number with the PIN that the server sent to it.
	/// </summary>
	public interface IWindMobileService
	{
		void IsCodeMatching (string pin, Action<Exception> callback);
	}
}
