// Stand-in for iOS's Foundation namespace (iOS does not run on Linux): the base object, strings, numbers,
// dictionaries, the bundle's Info.plist, notifications, user defaults (a JSON file in the app's data folder) and
// the main thread's run loop.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;
using ObjCRuntime;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute (string name) { Name = name; }
		public string Name { get; }
	}

	[AttributeUsage (AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class OutletAttribute : Attribute
	{
	}

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class ActionAttribute : Attribute
	{
		public ActionAttribute (string selector) { Selector = selector; }
		public string Selector { get; }
	}

	public class NSObject : IDisposable
	{
		GCHandle handle;
		bool disposed;

		public NSObject ()
		{
		}

		/// <summary>The object's handle; Runtime.GetNSObject turns it back into the object. Zero once disposed.</summary>
		public NativeHandle Handle
		{
			get
			{
				if (!handle.IsAllocated && !disposed)
					handle = GCHandle.Alloc (this, GCHandleType.Weak);
				return new NativeHandle (handle.IsAllocated ? GCHandle.ToIntPtr (handle) : IntPtr.Zero);
			}
		}

		public virtual string Description => "<" + GetType ().Name + ": 0x" + RuntimeHelpers.GetHashCode (this).ToString ("x") + ">";

		public override string ToString () => Description;

		public static NSObject FromObject (object obj)
		{
			switch (obj) {
			case null: return null;
			case NSObject o: return o;
			case string s: return new NSString (s);
			case bool b: return new NSNumber (b);
			case double or float or decimal: return new NSNumber (Convert.ToDouble (obj, CultureInfo.InvariantCulture));
			case IConvertible c when c.GetTypeCode () >= TypeCode.SByte && c.GetTypeCode () <= TypeCode.UInt64:
				return new NSNumber (Convert.ToInt64 (obj, CultureInfo.InvariantCulture));
			case nint n: return new NSNumber ((long)n);
			default: throw new ArgumentException ("Can't convert an object of type " + obj.GetType () + " to an NSObject");
			}
		}

		/// <summary>Key-value coding: a plain object has no keys, so any key fails as on iOS (the dictionaries override these).</summary>
		public virtual void SetValueForKey (NSObject value, NSString key) => throw UndefinedKey ("setValue:forUndefinedKey:", key);

		public virtual NSObject ValueForKey (NSString key) => throw UndefinedKey ("valueForUndefinedKey:", key);

		Exception UndefinedKey (string selector, NSString key) =>
			new InvalidOperationException ("[" + GetType ().Name + " " + selector + "]: this class is not key value coding-compliant for the key " + key + ".");

		/// <summary>Runs the action on the main thread and waits for it (at once when called on the main thread).</summary>
		public void InvokeOnMainThread (Action action) => MainLoop.Invoke (action);

		public void BeginInvokeOnMainThread (Action action) => MainLoop.BeginInvoke (action);

		public void Dispose ()
		{
			Dispose (true);
			GC.SuppressFinalize (this);
		}

		protected virtual void Dispose (bool disposing)
		{
			if (handle.IsAllocated)
				handle.Free ();
			disposed = true;
		}
	}

	public class NSString : NSObject
	{
		readonly string value;

		public NSString (string str) { value = str; }

		public static explicit operator NSString (string str) => str == null ? null : new NSString (str);
		public static implicit operator string (NSString str) => str?.value;

		public override string Description => value;
		public override bool Equals (object obj) => obj is NSString s && s.value == value;
		public override int GetHashCode () => value.GetHashCode ();
	}

	public class NSNumber : NSObject
	{
		internal readonly object Value;

		internal NSNumber (object value) { Value = value; }

		public static implicit operator NSNumber (int value) => new NSNumber ((long)value);
		public static NSNumber FromFloat (float value) => new NSNumber ((double)value);

		public override string Description => Value is bool b ? (b ? "1" : "0") : Convert.ToString (Value, CultureInfo.InvariantCulture);
	}

	public class NSArray : NSObject
	{
		internal readonly NSObject[] Items;

		internal NSArray (NSObject[] items) { Items = items; }
	}

	public class NSSet : NSObject
	{
	}

	public class NSDictionary : NSObject
	{
		internal readonly Dictionary<string, NSObject> Items = new Dictionary<string, NSObject> ();

		/// <summary>
		/// Keys are matched by their text (ToString), so an NSNumber key 1 and an NSString key "1"
		/// are one entry here, unlike Foundation, where keys compare with isEqual: and those two
		/// differ.
		/// </summary>
		public NSObject this [string key] => key != null && Items.TryGetValue (key, out var value) ? value : null;

		public NSObject ObjectForKey (NSObject key) => this [key?.ToString ()];

		public static NSDictionary FromObjectAndKey (NSObject obj, NSObject key)
		{
			var dictionary = new NSDictionary ();
			dictionary.Items [key.ToString ()] = obj;
			return dictionary;
		}

		public override NSObject ValueForKey (NSString key) => this [key];
	}

	public class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary ()
		{
		}

		public NSMutableDictionary (NSDictionary other)
		{
			foreach (var item in other.Items)
				Items [item.Key] = item.Value;
		}

		public override void SetValueForKey (NSObject value, NSString key)
		{
			if (value == null)
				Items.Remove (key);
			else
				Items [key] = value;
		}
	}

	[Flags]
	public enum NSCalendarUnit : ulong
	{
		Minute = 64,
	}

	public class NSDate : NSObject
	{
		/// <summary>
		/// The DateTime is ignored: the NSDate made here holds no moment at all, unlike
		/// Xamarin.iOS, where the conversion gives a date at that point in time.
		/// </summary>
		public static explicit operator NSDate (DateTime dt) => new NSDate ();
		/// <summary>
		/// The interval is ignored as well, unlike Foundation, where the date lies that many
		/// seconds from now.
		/// </summary>
		public static NSDate FromTimeIntervalSinceNow (double secs) => new NSDate ();
	}

	public class NSError : NSObject
	{
		/// <summary>
		/// The userInfo is dropped and no UserInfo is kept, unlike NSError, which keeps the
		/// dictionary.
		/// </summary>
		public NSError (NSString domain, nint code, NSDictionary userInfo)
		{
			Domain = domain;
			Code = code;
		}

		public string Domain { get; }
		public nint Code { get; }

		public override string Description => "The operation couldn't be completed. (" + Domain + " error " + Code + ".)";
	}

	public class NSIndexPath : NSObject
	{
		/// <summary>
		/// The section is dropped and only Row is kept, unlike NSIndexPath, which keeps both, so
		/// rows of different sections are not told apart by section here.
		/// </summary>
		public static NSIndexPath FromRowSection (nint row, nint section) => new NSIndexPath { Row = row };

		public nint Row { get; private set; }
	}

	public class NSUrl : NSObject
	{
		readonly string url;

		public NSUrl (string urlString) { url = urlString; }

		public string Scheme => url.Contains (':') ? url.Substring (0, url.IndexOf (':')) : null;

		public override string Description => url;
	}

	public class NSBundle : NSObject
	{
		internal static NSBundle main;

		/// <summary>Test hook: values that replace Info.plist's after it is read (e.g. "ServerURL" for a test's own server).</summary>
		public static readonly Dictionary<string, string> InfoOverrides = new Dictionary<string, string> ();

		/// <summary>The app's bundle: the program's folder, with the Info.plist beside it.</summary>
		public static NSBundle MainBundle => main ??= new NSBundle ();

		NSBundle ()
		{
			var plist = XDocument.Load (Path.Combine (AppContext.BaseDirectory, "Info.plist"));
			var info = (NSDictionary)PlistValue (plist.Root.Element ("dict"));
			foreach (var item in InfoOverrides)
				info.Items [item.Key] = new NSString (item.Value);
			InfoDictionary = info;
		}

		public NSDictionary InfoDictionary { get; }

		public string ResourcePath => AppContext.BaseDirectory;

		static NSObject PlistValue (XElement e)
		{
			var text = e.Value;
			switch (e.Name.LocalName) {
			case "string": return new NSString (text);
			case "integer": return new NSNumber (long.Parse (text, CultureInfo.InvariantCulture));
			case "real": return new NSNumber (double.Parse (text, CultureInfo.InvariantCulture));
			case "true": return new NSNumber (true);
			case "false": return new NSNumber (false);
			case "array": return new NSArray (e.Elements ().Select (PlistValue).ToArray ());
			case "dict":
				var dictionary = new NSMutableDictionary ();
				foreach (var key in e.Elements ("key"))
					dictionary.Items [key.Value] = PlistValue (key.ElementsAfterSelf ().First ());
				return dictionary;
			// Plist <date> and <data> values, which an Info.plist may hold and iOS reads, throw
			// here.
			default: throw new FormatException ("Info.plist: unknown value <" + e.Name + ">");
			}
		}
	}

	public class NSNotification : NSObject
	{
		/// <summary>
		/// The object argument is dropped, so a notification here has no Object, unlike
		/// NSNotification.
		/// </summary>
		internal NSNotification (string name, NSObject obj, NSDictionary userInfo)
		{
			Name = name;
			UserInfo = userInfo;
		}

		public static NSNotification FromName (string name, NSObject obj, NSDictionary userInfo) => new NSNotification (name, obj, userInfo);

		public string Name { get; }
		public NSDictionary UserInfo { get; }
	}

	/// <summary>Delivers posted notifications, at once and on the posting thread, to the observers of their name.</summary>
	public class NSNotificationCenter : NSObject
	{
		internal static NSNotificationCenter defaultCenter = new NSNotificationCenter ();

		readonly List<(NSObject token, string name, Action<NSNotification> notify)> observers = new List<(NSObject, string, Action<NSNotification>)> ();

		public static NSNotificationCenter DefaultCenter => defaultCenter;

		/// <summary>Observes the name (null: every name); the returned token is the observer to remove.</summary>
		public NSObject AddObserver (NSString name, Action<NSNotification> notify)
		{
			var token = new NSObject ();
			lock (observers)
				observers.Add ((token, name, notify));
			return token;
		}

		/// <summary>
		/// The object argument is ignored: a token's entries go by name alone, unlike
		/// NSNotificationCenter, which also matches the observed object.
		/// </summary>
		public void RemoveObserver (NSObject observer, string name = null, NSObject obj = null)
		{
			lock (observers)
				observers.RemoveAll (o => o.token == observer && (name == null || o.name == name));
		}

		public void PostNotificationName (string name, NSObject obj) => PostNotificationName (name, obj, null);

		public void PostNotificationName (string name, NSObject obj, NSDictionary userInfo) => PostNotification (new NSNotification (name, obj, userInfo));

		public void PostNotification (NSNotification notification)
		{
			Action<NSNotification>[] targets;
			lock (observers)
				targets = observers.Where (o => o.name == null || o.name == notification.Name).Select (o => o.notify).ToArray ();
			foreach (var notify in targets)
				notify (notification);
		}
	}

	/// <summary>The app's preferences, kept in memory and written to a JSON file in the app's Library/Preferences on every change.</summary>
	public class NSUserDefaults : NSObject
	{
		internal static NSUserDefaults standard;

		readonly string path = Path.Combine (Environment.GetFolderPath (Environment.SpecialFolder.Personal), "Library", "Preferences", "NSUserDefaults.json");
		readonly Dictionary<string, NSObject> values = new Dictionary<string, NSObject> ();

		public static NSUserDefaults StandardUserDefaults => standard ??= new NSUserDefaults ();

		NSUserDefaults ()
		{
			if (File.Exists (path))
				foreach (var item in JsonNode.Parse (File.ReadAllText (path)).AsObject ())
					values [item.Key] = FromJson (item.Value);
		}

		public void SetString (string value, string defaultName) => Set (defaultName, NSObject.FromObject (value));
		public void SetBool (bool value, string defaultName) => Set (defaultName, new NSNumber (value));
		public void SetInt (nint value, string defaultName) => Set (defaultName, new NSNumber ((long)value));
		public override void SetValueForKey (NSObject value, NSString key) => Set (key, value);
		public void RemoveObject (string defaultName) => Set (defaultName, null);

		public string StringForKey (string defaultName) => Get (defaultName) is NSObject v && (v is NSString || v is NSNumber) ? v.ToString () : null;
		public bool BoolForKey (string defaultName) => Get (defaultName) is NSString s ? s == "YES" || s == "true" || Number (s) != 0 : Number (Get (defaultName)) != 0;
		public NSDictionary DictionaryForKey (string defaultName) => Get (defaultName) as NSDictionary;
		public override NSObject ValueForKey (NSString key) => Get (key);

		/// <summary>Writes the file (it is also written on every change).</summary>
		public bool Synchronize ()
		{
			lock (values) {
				Directory.CreateDirectory (Path.GetDirectoryName (path));
				File.WriteAllText (path, new JsonObject (values.Select (v => KeyValuePair.Create (v.Key, ToJson (v.Value)))).ToJsonString ());
			}
			return true;
		}

		NSObject Get (string key)
		{
			lock (values)
				return values.TryGetValue (key, out var value) ? value : null;
		}

		void Set (string key, NSObject value)
		{
			lock (values) {
				if (value == null) {
					values.Remove (key);
				} else {
					ToJson (value);
					values [key] = value;
				}
				Synchronize ();
			}
		}

		static double Number (NSObject value) => value is NSNumber n ? Convert.ToDouble (n.Value, CultureInfo.InvariantCulture)
			: value is NSString s && double.TryParse (s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

		static JsonNode ToJson (NSObject value)
		{
			switch (value) {
			case NSString s: return JsonValue.Create ((string)s);
			case NSNumber n when n.Value is bool b: return JsonValue.Create (b);
			case NSNumber n when n.Value is double d: return JsonValue.Create (d);
			case NSNumber n: return JsonValue.Create (Convert.ToInt64 (n.Value));
			case NSArray a: return new JsonArray (a.Items.Select (ToJson).ToArray ());
			case NSDictionary d: return new JsonObject (d.Items.Select (i => KeyValuePair.Create (i.Key, ToJson (i.Value))));
			default: throw new ArgumentException ("Attempt to insert non-property list object " + value);
			}
		}

		static NSObject FromJson (JsonNode json)
		{
			switch (json) {
			case JsonObject o:
				var dictionary = new NSMutableDictionary ();
				foreach (var item in o)
					dictionary.Items [item.Key] = FromJson (item.Value);
				return dictionary;
			case JsonArray a: return new NSArray (a.Select (FromJson).ToArray ());
			case JsonValue v when v.TryGetValue (out string s): return new NSString (s);
			case JsonValue v when v.TryGetValue (out bool b): return new NSNumber (b);
			case JsonValue v when v.TryGetValue (out long l): return new NSNumber (l);
			default: return new NSNumber (json.GetValue<double> ());
			}
		}
	}

	/// <summary>A repeating timer on the main loop that schedules it; it ends with that loop's run.</summary>
	public class NSTimer : NSObject
	{
		readonly Timer timer;

		NSTimer (double seconds, Action<NSTimer> action)
		{
			var loop = MainLoop.Running;
			var period = TimeSpan.FromSeconds (seconds);
			timer = new Timer (_ => {
				if (loop == null || loop != MainLoop.Running)
					timer.Dispose ();
				else
					loop.Post (__ => action (this), null);
			}, null, period, period);
		}

		public static NSTimer CreateRepeatingScheduledTimer (double seconds, Action<NSTimer> action) => new NSTimer (seconds, action);
	}

	/// <summary>The app's main thread: one thread working off a queue, with its own SynchronizationContext, so that
	/// InvokeOnMainThread, TaskScheduler.FromCurrentSynchronizationContext () and awaits come back to it.</summary>
	internal class MainLoop : SynchronizationContext
	{
		internal static MainLoop Running;

		readonly Queue<Action> work = new Queue<Action> ();
		readonly Thread thread = Thread.CurrentThread;
		bool stopped;

		internal static void Invoke (Action action)
		{
			var loop = Running;
			if (loop == null)
				action ();
			else
				loop.Send (_ => action (), null);
		}

		internal static void BeginInvoke (Action action)
		{
			var loop = Running;
			if (loop == null)
				action ();
			else
				loop.Post (_ => action (), null);
		}

		public override void Post (SendOrPostCallback d, object state) => Enqueue (() => d (state));

		public override void Send (SendOrPostCallback d, object state)
		{
			if (Thread.CurrentThread == thread || stopped) {
				d (state);
				return;
			}
			var done = false;
			Enqueue (() => {
				try {
					d (state);
				} finally {
					lock (work) {
						done = true;
						Monitor.PulseAll (work);
					}
				}
			});
			lock (work)
				while (!done && !stopped)
					Monitor.Wait (work);
		}

		public override SynchronizationContext CreateCopy () => this;

		void Enqueue (Action action)
		{
			lock (work) {
				work.Enqueue (action);
				Monitor.PulseAll (work);
			}
		}

		internal void Stop ()
		{
			lock (work) {
				stopped = true;
				Monitor.PulseAll (work);
			}
		}

		/// <summary>Works off the queue until stopped; an exception in the work ends the app, as a crash does.</summary>
		internal void Run ()
		{
			SetSynchronizationContext (this);
			try {
				while (true) {
					Action next;
					lock (work) {
						while (work.Count == 0 && !stopped)
							Monitor.Wait (work);
						if (stopped)
							return;
						next = work.Dequeue ();
					}
					next ();
				}
			} finally {
				Stop ();
			}
		}
	}
}
