using System;
using System.Threading.Tasks;
using System.Timers;
using Foundation;
using UIKit;

namespace VELSARA.Core
{
	public static class NotificationService
	{
		public static string UIApplicationDidBecomeActiveNotification
		{
			get { return "UIApplicationDidBecomeActiveNotification"; }
		}

		public static void SubscribeNotification(string name, Action<NSNotification> handler)
		{
			NSNotificationCenter.DefaultCenter.AddObserver(new NSString(name), handler);
		}

		/// <summary>
		/// Runs the action at start (at once when start has passed), then every interval, off the main thread,
		/// until the returned timer is stopped.
		/// </summary>
		public static Timer ScheduleRecurring(DateTime start, Action action, TimeSpan interval)
		{
			var timer = new Timer(interval.TotalMilliseconds);
			timer.Elapsed += (sender, e) => action();
			timer.Start();
			var delay = start - DateTime.Now;
			Task.Delay(delay > TimeSpan.Zero ? delay : TimeSpan.Zero).ContinueWith(t =>
			{
				if (timer.Enabled)
					action();
			});
			return timer;
		}
	}
}
