// Stand-in for iOS's UserNotifications framework: the notification center keeps the pending requests and delivers
// each when its trigger fires (printed as the banner a person would see), then keeps it in the delivered list.
using System;
using System.Collections.Generic;
using System.Threading;
using Foundation;

namespace UserNotifications
{
	[Flags]
	public enum UNAuthorizationOptions : ulong
	{
		Sound = 2,
		Alert = 4,
	}

	public class UNNotificationContent : NSObject
	{
	}

	public class UNMutableNotificationContent : UNNotificationContent
	{
		public string Title { get; set; }
		public string Body { get; set; }
		public UNNotificationSound Sound { get; set; }
		public NSNumber Badge { get; set; }
	}

	public class UNNotificationSound : NSObject
	{
		UNNotificationSound ()
		{
		}

		public static UNNotificationSound Default { get; } = new UNNotificationSound ();
	}

	public class UNNotificationTrigger : NSObject
	{
	}

	public class UNTimeIntervalNotificationTrigger : UNNotificationTrigger
	{
		internal double TimeInterval;
		internal bool Repeats;

		/// <summary>
		/// Unlike iOS, where creating this trigger throws for an interval that is not above zero,
		/// or for a repeating one under 60 seconds, this stub accepts any interval.
		/// </summary>
		public static UNTimeIntervalNotificationTrigger CreateTrigger (double timeInterval, bool repeats)
		{
			return new UNTimeIntervalNotificationTrigger { TimeInterval = timeInterval, Repeats = repeats };
		}
	}

	public class UNNotificationRequest : NSObject
	{
		internal UNNotificationContent Content;
		internal UNNotificationTrigger Trigger;
		internal Timer Timer;

		public string Identifier { get; private set; }

		public static UNNotificationRequest FromIdentifier (string identifier, UNNotificationContent content, UNNotificationTrigger trigger)
		{
			return new UNNotificationRequest { Identifier = identifier, Content = content, Trigger = trigger };
		}
	}

	public class UNUserNotificationCenter : NSObject
	{
		readonly List<UNNotificationRequest> pending = new List<UNNotificationRequest> ();
		readonly List<UNNotificationRequest> delivered = new List<UNNotificationRequest> ();

		UNUserNotificationCenter ()
		{
		}

		public static UNUserNotificationCenter Current { get; } = new UNUserNotificationCenter ();

		/// <summary>iOS asks the user; the user here allows the notifications.</summary>
		public void RequestAuthorization (UNAuthorizationOptions options, Action<bool, NSError> completionHandler)
		{
			Console.WriteLine ("[iOS] notifications asked: allowed");
			// The options are ignored and the handler runs synchronously before this method
			// returns, while iOS calls it later and possibly on a background thread.
			completionHandler (true, null);
		}

		/// <summary>A request replaces the pending one with the same identifier; without a time trigger it is delivered at once.</summary>
		public void AddNotificationRequest (UNNotificationRequest request, Action<NSError> completionHandler)
		{
			var trigger = request.Trigger as UNTimeIntervalNotificationTrigger;
			lock (pending)
			{
				RemovePending (r => r.Identifier == request.Identifier);
				pending.Add (request);
				var due = TimeSpan.FromSeconds (trigger == null ? 0 : trigger.TimeInterval);
				request.Timer = new Timer (_ => Deliver (request), null, due, trigger != null && trigger.Repeats ? due : Timeout.InfiniteTimeSpan);
			}
			completionHandler?.Invoke (null);
		}

		public void GetPendingNotificationRequests (Action<UNNotificationRequest[]> completionHandler)
		{
			UNNotificationRequest[] requests;
			lock (pending)
				requests = pending.ToArray ();
			completionHandler (requests);
		}

		public void RemovePendingNotificationRequests (string[] identifiers)
		{
			lock (pending)
				RemovePending (r => Array.IndexOf (identifiers, r.Identifier) >= 0);
		}

		public void RemoveAllPendingNotificationRequests ()
		{
			lock (pending)
				RemovePending (r => true);
		}

		public void RemoveAllDeliveredNotifications ()
		{
			lock (pending)
			{
				if (delivered.Count > 0)
					Console.WriteLine ("[iOS] notifications cleared");
				delivered.Clear ();
			}
		}

		void RemovePending (Predicate<UNNotificationRequest> match)
		{
			foreach (var request in pending.FindAll (match))
				request.Timer.Dispose ();
			pending.RemoveAll (match);
		}

		// A repeating request stays pending; a delivered one replaces the delivered one with the same identifier.
		void Deliver (UNNotificationRequest request)
		{
			lock (pending)
			{
				if (!pending.Contains (request))
					return;
				var trigger = request.Trigger as UNTimeIntervalNotificationTrigger;
				if (trigger == null || !trigger.Repeats)
					RemovePending (r => r == request);
				delivered.RemoveAll (r => r.Identifier == request.Identifier);
				delivered.Add (request);
				var content = request.Content as UNMutableNotificationContent;
				Console.WriteLine ("[iOS] notification: " + content?.Title + ": " + content?.Body);
			}
		}
	}
}
