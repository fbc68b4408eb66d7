using ObjCRuntime;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's account at the position proxy (key and PIN, Info.plist settings), and the simulator check: the
	/// simulator has no GPS, so there the app runs on dummy data and starts no location services.
	/// </summary>
	public static class DummyDataIfSimulator
	{
		public static string TORDAVANProxyKey
		{
			get { return TORDAVANConfig.Setting("TORDAVANProxyKey"); }
		}

		public static string TORDAVANProxyPIN
		{
			get { return TORDAVANConfig.Setting("TORDAVANProxyPIN"); }
		}

		public static bool SetupSimulatorDummyData()
		{
			return Runtime.Arch == Arch.SIMULATOR;
		}
	}
}
