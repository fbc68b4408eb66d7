using System;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Foundation;
using UIKit;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace VELSARA.Tests
{
	/// <summary>Starts the app as the phone does (Application.Main on its own main thread) and runs test code there.</summary>
	public static class AppHost
	{
		static Thread main;
		static Exception crash;

		/// <summary>Stops a running app and launches it again: with a fresh data folder unless keepData, and with
		/// Info.plist's ServerURL pointing at serverUrl when given, and the other Info.plist settings given. Returns once
		/// the launch is complete.</summary>
		public static AppDelegate Launch (bool keepData = false, string serverUrl = null, params (string Key, string Value)[] info)
		{
			UIApplication.StopMainLoop ();
			main?.Join ();
			if (!keepData) {
				var home = Path.Combine (Path.GetTempPath (), "velsara-test-" + Guid.NewGuid ().ToString ("N"));
				Directory.CreateDirectory (home);
				Environment.SetEnvironmentVariable ("HOME", home);
				Environment.SetEnvironmentVariable ("XDG_DATA_HOME", null);
				Environment.SetEnvironmentVariable ("XDG_CONFIG_HOME", null);
			}
			NSBundle.InfoOverrides.Clear ();
			if (serverUrl != null)
				NSBundle.InfoOverrides ["ServerURL"] = serverUrl;
			foreach (var setting in info)
				NSBundle.InfoOverrides [setting.Key] = setting.Value;
			crash = null;
			var entry = typeof (Application).GetMethod ("Main", BindingFlags.NonPublic | BindingFlags.Static);
			main = new Thread (() => {
				try {
					entry.Invoke (null, BindingFlags.DoNotWrapExceptions, null, new object[] { new string[0] }, null);
				} catch (Exception e) {
					crash = e;
				}
			}) { IsBackground = true };
			main.Start ();
			var until = DateTime.UtcNow.AddSeconds (10);
			while (UIApplication.SharedApplication == null && main.IsAlive && DateTime.UtcNow < until)
				Thread.Sleep (10);
			// The launch was queued first on the main loop, so this runs after it.
			OnMain (() => { });
			if (UIApplication.SharedApplication == null) {
				main.Join ();
				throw new InvalidOperationException ("The app did not launch", crash);
			}
			return AppDelegate.current;
		}

		public static T OnMain<T> (Func<T> f)
		{
			T result = default;
			Exception error = null;
			new NSObject ().InvokeOnMainThread (() => {
				try {
					result = f ();
				} catch (Exception e) {
					error = e;
				}
			});
			if (error != null)
				ExceptionDispatchInfo.Capture (error).Throw ();
			return result;
		}

		public static void OnMain (Action a) => OnMain (() => { a (); return 0; });

		/// <summary>Polls the condition on the main thread until it holds; fails the test after the timeout.</summary>
		public static void WaitFor (Func<bool> condition, int timeoutMs = 5000)
		{
			var until = DateTime.UtcNow.AddMilliseconds (timeoutMs);
			while (!OnMain (condition)) {
				Assert.True (DateTime.UtcNow < until, "Timed out waiting for the app");
				Thread.Sleep (20);
			}
		}
	}
}
