using ObjCRuntime;

namespace VELSARA.Core
{
	/// <summary>
	/// The app's account at the position proxy (key and PIN, Info.plist settings), and the simulator's dummy data: on
	/// the simulator, the setting SimulatorDummyData runs the app on that account alone, without location services;
	/// else the simulator's location setting feeds them.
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
			return Runtime.Arch == Arch.SIMULATOR && TORDAVANConfig.BoolSetting("SimulatorDummyData");
		}
	}
}
