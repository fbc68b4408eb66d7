// Stand-in for iOS's UIKit namespace (iOS does not run on Linux): the app's launch (UIApplication.Main), the
// storyboard, the view controllers' life cycle, and views and controls that keep their state. Nothing is drawn:
// what the phone would show is printed on the console, one "[iOS] ..." line each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace UIKit
{
	#region Application

	public class UIApplication : UIResponder
	{
		readonly List<UILocalNotification> notifications = new List<UILocalNotification> ();
		nint lastBackgroundTask;

		public static UIApplication SharedApplication { get; private set; }

		public static NSString OpenSettingsUrlString => new NSString ("app-settings:");

		public UIApplicationDelegate Delegate { get; set; }
		public UIWindow KeyWindow { get; internal set; }
		public UILocalNotification[] ScheduledLocalNotifications => notifications.ToArray ();

		/// <summary>Test hook: the URLs the app opened, in order.</summary>
		public List<string> OpenedUrls { get; } = new List<string> ();

		/// <summary>Launches the app as iOS does, then runs its main loop on this thread until StopMainLoop.</summary>
		public static void Main (string[] args, string principalClassName, string delegateClassName)
		{
			// A launch is a new process: the platform's state starts afresh, in the app's sandbox (HOME).
			NSNotificationCenter.defaultCenter = new NSNotificationCenter ();
			NSUserDefaults.standard = null;
			NSBundle.main = null;
			Runtime.registered = null;
			UIAlertView.Shown.Clear ();
			Directory.CreateDirectory (Environment.GetFolderPath (Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
			var loop = new MainLoop ();
			MainLoop.Running = loop;
			loop.Post (_ => Launch (delegateClassName), null);
			SharedApplication = new UIApplication ();
			try {
				loop.Run ();
			} finally {
				SharedApplication = null;
				MainLoop.Running = null;
			}
		}

		/// <summary>Test hook: ends the running main loop, so that UIApplication.Main returns and a test can launch again.</summary>
		public static void StopMainLoop () => MainLoop.Running?.Stop ();

		static void Launch (string delegateClassName)
		{
			var app = SharedApplication;
			var type = Runtime.RegisteredType (delegateClassName)
				?? throw new InvalidOperationException ("Unable to instantiate the UIApplication delegate instance. No class named " + delegateClassName + " is loaded.");
			var appDelegate = (UIApplicationDelegate)Activator.CreateInstance (type, true);
			app.Delegate = appDelegate;
			var window = new UIWindow (UIScreen.MainScreen.Bounds);
			var storyboard = NSBundle.MainBundle.InfoDictionary ["UIMainStoryboardFile"];
			if (storyboard != null)
				window.RootViewController = UIStoryboard.FromName (storyboard.ToString (), null).InstantiateInitialViewController ();
			appDelegate.Window = window;
			appDelegate.FinishedLaunching (app);
			if (appDelegate.Window.Hidden)
				appDelegate.Window.MakeKeyAndVisible ();
			appDelegate.OnActivated (app);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("UIApplicationDidBecomeActiveNotification", app);
		}

		/// <summary>Test hook: false makes the device one that cannot place calls (an iPad, an iPod), so it opens no tel: URL.</summary>
		public bool CanPlaceCalls { get; set; } = true;

		public bool CanOpenUrl (NSUrl url) => new [] { "tel", "http", "https", "mailto", "app-settings" }.Contains (url.Scheme?.ToLowerInvariant ())
			&& (CanPlaceCalls || url.Scheme.ToLowerInvariant () != "tel");

		/// <summary>Opens the URL (a tel: URL places a call); false if no app on the phone opens it.</summary>
		public bool OpenUrl (NSUrl url)
		{
			if (!CanOpenUrl (url))
				return false;
			Console.WriteLine ("[iOS] open URL " + url);
			OpenedUrls.Add (url.ToString ());
			return true;
		}

		/// <summary>Opens the URL as OpenUrl does; the completion gets the result on the main loop's next turn.</summary>
		public void OpenUrl (NSUrl url, NSDictionary options, Action<bool> completion)
		{
			var opened = OpenUrl (url);
			if (completion != null)
				MainLoop.BeginInvoke (() => completion (opened));
		}

		/// <summary>Test hook (on the main thread): the home button sends the app to the background, as iOS tells it.</summary>
		public void EnterBackground ()
		{
			Console.WriteLine ("[iOS] app goes to the background");
			Delegate.OnResignActivation (this);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("UIApplicationWillResignActiveNotification", this);
			Delegate.DidEnterBackground (this);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("UIApplicationDidEnterBackgroundNotification", this);
		}

		/// <summary>Test hook (on the main thread): the app's icon brings it back to the foreground, as iOS tells it.</summary>
		public void EnterForeground ()
		{
			Console.WriteLine ("[iOS] app comes to the foreground");
			Delegate.WillEnterForeground (this);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("UIApplicationWillEnterForegroundNotification", this);
			Delegate.OnActivated (this);
			NSNotificationCenter.DefaultCenter.PostNotificationName ("UIApplicationDidBecomeActiveNotification", this);
		}

		/// <summary>
		/// Scheduled notifications are only kept in the list; none is ever delivered at its
		/// FireDate and RepeatInterval has no effect, unlike iOS, which shows them when due.
		/// </summary>
		public void ScheduleLocalNotification (UILocalNotification notification) => notifications.Add (notification);

		public void CancelAllLocalNotifications () => notifications.Clear ();

		/// <summary>The app is never suspended here, so a background task's time never
		/// runs out, its expiration handler is not called, and ending it releases nothing.</summary>
		public nint BeginBackgroundTask (Action expirationHandler) => ++lastBackgroundTask;

		/// <summary>The identifier that is no background task (iOS's UIBackgroundTaskInvalid).</summary>
		public static nint BackgroundTaskInvalid => 0;

		public void EndBackgroundTask (nint taskId) { }

		/// <summary>iOS asks the user once and answers the delegate with the settings; the user here allows them.</summary>
		public void RegisterUserNotificationSettings (UIUserNotificationSettings notificationSettings) =>
			Delegate.DidRegisterUserNotificationSettings (this, notificationSettings);
	}

	public class UIApplicationDelegate : UIResponder
	{
		public virtual UIWindow Window { get; set; }

		public virtual void FinishedLaunching (UIApplication application) { }
		public virtual void OnActivated (UIApplication application) { }
		public virtual void OnResignActivation (UIApplication application) { }
		public virtual void DidEnterBackground (UIApplication application) { }
		public virtual void WillEnterForeground (UIApplication application) { }
		public virtual void WillTerminate (UIApplication application) { }
		public virtual void DidRegisterUserNotificationSettings (UIApplication application, UIUserNotificationSettings notificationSettings) { }
	}

	[Flags]
	public enum UIUserNotificationType : ulong
	{
		Badge = 1,
		Sound = 2,
		Alert = 4,
	}

	public class UIUserNotificationSettings : NSObject
	{
		public static UIUserNotificationSettings GetSettingsForTypes (UIUserNotificationType types, NSSet categories) =>
			new UIUserNotificationSettings ();
	}

	public class UILocalNotification : NSObject
	{
		public static string DefaultSoundName => "UILocalNotificationDefaultSoundName";

		public string AlertTitle { get; set; }
		public string AlertBody { get; set; }
		public string SoundName { get; set; }
		public bool HasAction { get; set; }
		public nint ApplicationIconBadgeNumber { get; set; }
		public NSDate FireDate { get; set; }
		public string Category { get; set; }
		public NSDictionary UserInfo { get; set; }
		public NSCalendarUnit RepeatInterval { get; set; }
	}

	public class UIResponder : NSObject
	{
		internal static UIResponder firstResponder;

		public virtual bool BecomeFirstResponder ()
		{
			// Any responder becomes first responder and true comes back, unlike UIKit, where a
			// plain responder's CanBecomeFirstResponder is false and the call returns false.
			firstResponder = this;
			return true;
		}

		public virtual bool ResignFirstResponder ()
		{
			if (firstResponder == this)
				firstResponder = null;
			return true;
		}
	}

	public class UIScreen : NSObject
	{
		public static UIScreen MainScreen { get; } = new UIScreen ();

		/// <summary>A 4.7-inch iPhone's screen, the size the storyboard's scenes are laid out for.</summary>
		public CGRect Bounds => new CGRect (0, 0, 375, 667);
	}

	public class UIDevice : NSObject
	{
		public static UIDevice CurrentDevice { get; } = new UIDevice ();

		/// <summary>
		/// A fixed version whatever the machine, unlike UIDevice, which reports the running iOS;
		/// CheckSystemVersion compares against it, so CheckSystemVersion (17, 0) is true and (18,
		/// 0) is false.
		/// </summary>
		public string SystemVersion => "17.0";

		public bool CheckSystemVersion (int major, int minor) => new Version (SystemVersion) >= new Version (major, minor);
	}

	#endregion

	#region View controllers

	public class UIViewController : UIResponder
	{
		UIView view;
		UINavigationItem navigationItem;
		UIPopoverPresentationController popover;
		UIViewController presenting;
		internal XElement Scene;
		internal UIViewController Parent;
		internal bool Appeared;

		/// <summary>The view, loaded on first use (from the storyboard's scene, else a plain view); ViewDidLoad follows.</summary>
		public UIView View
		{
			get
			{
				if (view == null) {
					view = Storyboard?.LoadView (this) ?? new UIView (UIScreen.MainScreen.Bounds);
					ViewDidLoad ();
				}
				return view;
			}
			set => view = value;
		}

		public UIStoryboard Storyboard { get; internal set; }
		public string Title { get; set; }
		public UINavigationItem NavigationItem => navigationItem ??= new UINavigationItem ();
		public UIModalPresentationStyle ModalPresentationStyle { get; set; }
		public UIPopoverPresentationController PopoverPresentationController =>
			ModalPresentationStyle == UIModalPresentationStyle.Popover ? popover ??= new UIPopoverPresentationController () : null;
		public UIViewController PresentedViewController { get; private set; }
		public UIViewController PresentingViewController => presenting ?? Parent?.PresentingViewController;
		public UINavigationController NavigationController => Ancestor<UINavigationController> ();

		public virtual void ViewDidLoad () { }
		public virtual void ViewWillAppear (bool animated) { }
		public virtual void ViewDidLayoutSubviews () { }
		public virtual void ViewDidAppear (bool animated) { }
		public virtual void ViewWillDisappear (bool animated) { }
		public virtual void ViewDidDisappear (bool animated) { }
		public virtual void WillMoveToParentViewController (UIViewController parent) { }
		public virtual void DidReceiveMemoryWarning () { }
		public virtual void PrepareForSegue (UIStoryboardSegue segue, NSObject sender) { }

		/// <summary>
		/// The presented controller appears and the completion runs before this returns, unlike
		/// UIKit, which calls the completion after the transition; presenting while already
		/// presenting replaces the presented controller here, where UIKit logs a warning and
		/// presents nothing.
		/// </summary>
		public void PresentViewController (UIViewController viewControllerToPresent, bool animated, Action completionHandler)
		{
			PresentedViewController = viewControllerToPresent;
			viewControllerToPresent.presenting = this;
			var alert = viewControllerToPresent as UIAlertController;
			Console.WriteLine (alert != null ? "[iOS] alert: " + alert.Title + " - " + alert.Message : "[iOS] shows " + viewControllerToPresent.Name);
			viewControllerToPresent.Appear (animated);
			completionHandler?.Invoke ();
		}

		/// <summary>Dismisses what this controller presented, or else this controller from its presenter.</summary>
		public void DismissViewController (bool animated, Action completionHandler)
		{
			var presenter = PresentedViewController != null ? this : PresentingViewController;
			var presented = presenter?.PresentedViewController;
			if (presented != null) {
				presented.Disappear (animated);
				presented.presenting = null;
				presenter.PresentedViewController = null;
			}
			completionHandler?.Invoke ();
		}

		public void PerformSegue (string identifier, NSObject sender)
		{
			var segue = Scene?.Descendants ("segue").FirstOrDefault (s => (string)s.Attribute ("identifier") == identifier)
				?? throw new InvalidOperationException ("Receiver (" + this + ") has no segue with identifier '" + identifier + "'");
			Storyboard.Perform (this, segue, sender);
		}

		/// <summary>The child that shows with this controller (a container's selected or top controller).</summary>
		internal virtual UIViewController ShownChild => null;

		internal string Name => ShownChild?.Name ?? GetType ().Name;

		internal void Appear (bool animated)
		{
			if (Appeared)
				return;
			Appeared = true;
			_ = View;
			ViewWillAppear (animated);
			ViewDidLayoutSubviews ();
			ShownChild?.Appear (animated);
			ViewDidAppear (animated);
		}

		internal void Disappear (bool animated)
		{
			if (!Appeared)
				return;
			ViewWillDisappear (animated);
			ShownChild?.Disappear (animated);
			Appeared = false;
			ViewDidDisappear (animated);
		}

		internal static void Show (UIViewController controller, bool animated)
		{
			Console.WriteLine ("[iOS] shows " + controller.Name);
			controller.Appear (animated);
		}

		T Ancestor<T> () where T : UIViewController
		{
			for (var parent = Parent; parent != null; parent = parent.Parent)
				if (parent is T found)
					return found;
			return null;
		}
	}

	public class UINavigationController : UIViewController
	{
		readonly List<UIViewController> stack = new List<UIViewController> ();

		public UINavigationController ()
		{
			NavigationBar = new UINavigationBar (this);
		}

		public UINavigationBar NavigationBar { get; }
		public UIViewController TopViewController => stack.LastOrDefault ();
		internal override UIViewController ShownChild => TopViewController;

		public UIViewController[] ViewControllers
		{
			get => stack.ToArray ();
			set
			{
				stack.Clear ();
				foreach (var controller in value) {
					controller.Parent = this;
					stack.Add (controller);
				}
			}
		}

		public void PushViewController (UIViewController viewController, bool animated)
		{
			var previous = TopViewController;
			viewController.WillMoveToParentViewController (this);
			viewController.Parent = this;
			stack.Add (viewController);
			if (Appeared) {
				previous?.Disappear (animated);
				Show (viewController, animated);
			}
		}

		public UIViewController PopViewController (bool animated) => stack.Count < 2 ? null : PopTo (stack.Count - 1, animated) [0];

		public UIViewController[] PopToRootViewController (bool animated) => PopTo (1, animated);

		/// <summary>
		/// A controller that is not in the stack gives IndexOf -1, so PopTo (0) pops every
		/// controller, the root too, where UIKit raises an exception instead.
		/// </summary>
		public UIViewController[] PopToViewController (UIViewController viewController, bool animated) => PopTo (stack.IndexOf (viewController) + 1, animated);

		public void SetNavigationBarHidden (bool hidden, bool animated) => NavigationBar.Hidden = hidden;

		UIViewController[] PopTo (int count, bool animated)
		{
			var popped = stack.Skip (count).ToArray ();
			if (popped.Length == 0)
				return popped;
			popped.Last ().Disappear (animated);
			foreach (var controller in popped) {
				controller.WillMoveToParentViewController (null);
				controller.Parent = null;
			}
			stack.RemoveRange (count, popped.Length);
			if (Appeared)
				Show (TopViewController, animated);
			return popped;
		}

		internal UINavigationItem BackItem => stack.Count > 1 ? stack [stack.Count - 2].NavigationItem : null;
	}

	public class UITabBarController : UIViewController
	{
		UIViewController[] controllers = new UIViewController [0];
		nint selectedIndex;

		public UIViewController[] ViewControllers
		{
			get => controllers;
			set
			{
				controllers = value;
				foreach (var controller in value)
					controller.Parent = this;
				selectedIndex = 0;
			}
		}

		public nint SelectedIndex
		{
			get => selectedIndex;
			set
			{
				if (value == selectedIndex || value < 0 || value >= controllers.Length)
					return;
				var previous = SelectedViewController;
				selectedIndex = value;
				if (Appeared) {
					previous.Disappear (false);
					Show (SelectedViewController, false);
				}
			}
		}

		public UIViewController SelectedViewController
		{
			get => controllers.Length > 0 ? controllers [selectedIndex] : null;
			set => SelectedIndex = Array.IndexOf (controllers, value);
		}

		internal override UIViewController ShownChild => SelectedViewController;
	}

	public class UIAlertController : UIViewController
	{
		readonly List<UIAlertAction> actions = new List<UIAlertAction> ();

		/// <summary>
		/// The preferred style is dropped, unlike UIAlertController, which keeps it as
		/// PreferredStyle; only the title and message are kept.
		/// </summary>
		public static UIAlertController Create (string title, string message, UIAlertControllerStyle preferredStyle) =>
			new UIAlertController { Title = title, Message = message };

		public string Message { get; set; }

		public void AddAction (UIAlertAction action) => actions.Add (action);

		/// <summary>Test hook: the user taps the action at that index: the alert goes away and the action's handler runs.</summary>
		public void Tap (int index)
		{
			DismissViewController (false, null);
			actions [index].Handler?.Invoke (actions [index]);
		}
	}

	public class UIAlertAction : NSObject
	{
		internal Action<UIAlertAction> Handler;

		/// <summary>
		/// The title and style are dropped, unlike UIAlertAction, which keeps them as Title and
		/// Style; only the handler is kept, for Tap.
		/// </summary>
		public static UIAlertAction Create (string title, UIAlertActionStyle style, Action<UIAlertAction> handler) =>
			new UIAlertAction { Handler = handler };
	}

	public enum UIAlertActionStyle : long
	{
		Default = 0,
	}

	public enum UIAlertControllerStyle : long
	{
		Alert = 1,
	}

	public enum UIModalPresentationStyle : long
	{
		Popover = 7,
	}

	public class UIPopoverPresentationController : NSObject
	{
		public UIBarButtonItem BarButtonItem { get; set; }
	}

	public class UINavigationItem : NSObject
	{
		public UIBarButtonItem LeftBarButtonItem { get; set; }
		public UIBarButtonItem RightBarButtonItem { get; set; }
		public UIBarButtonItem BackBarButtonItem { get; set; }
	}

	public class UIStoryboardSegue : NSObject
	{
		/// <summary>
		/// The source controller is not kept, unlike UIStoryboardSegue, which gives it as
		/// SourceViewController.
		/// </summary>
		public UIStoryboardSegue (string identifier, UIViewController source, UIViewController destination)
		{
			Identifier = identifier;
			DestinationViewController = destination;
		}

		public string Identifier { get; }
		public UIViewController DestinationViewController { get; }
	}

	#endregion

	#region Storyboard

	/// <summary>An Interface Builder storyboard (the XML file beside the program): its scenes become view controllers,
	/// with their views, outlets, actions and segues.</summary>
	public class UIStoryboard : NSObject
	{
		/// <summary>What makes the view of each Interface Builder element.
		/// An element that is not here becomes a plain UIView.</summary>
		internal static readonly Dictionary<string, Func<UIView>> Views = new Dictionary<string, Func<UIView>> {
			["button"] = () => new UIButton (),
			["label"] = () => new UILabel (),
			["textField"] = () => new UITextField (),
			["textView"] = () => new UITextView (),
			["switch"] = () => new UISwitch (),
			["imageView"] = () => new UIImageView (),
			["tableView"] = () => new UITableView (),
			["tableViewCell"] = () => new UITableViewCell (),
			["segmentedControl"] = () => new UISegmentedControl (),
			["activityIndicatorView"] = () => new UIActivityIndicatorView (),
		};

		readonly string name;
		readonly XElement document;

		UIStoryboard (string name)
		{
			this.name = name;
			document = XDocument.Load (Path.Combine (AppContext.BaseDirectory, name + ".storyboard")).Root;
		}

		/// <summary>
		/// The bundle argument is ignored and the storyboard's XML source beside the program is
		/// read, not a compiled storyboard in the bundle as on iOS; a missing file throws from
		/// XDocument.Load.
		/// </summary>
		public static UIStoryboard FromName (string name, NSBundle storyboardBundleOrNil) => new UIStoryboard (name);

		public UIViewController InstantiateInitialViewController () => Instantiate (Scene ((string)document.Attribute ("initialViewController")));

		public UIViewController InstantiateViewController (string identifier) =>
			Instantiate (document.Descendants ("objects").Elements ().FirstOrDefault (e => (string)e.Attribute ("storyboardIdentifier") == identifier)
				?? throw new ArgumentException ("Storyboard (" + name + ") doesn't contain a view controller with identifier '" + identifier + "'"));

		XElement Scene (string id) => document.Descendants ("objects").Elements ().First (e => (string)e.Attribute ("id") == id);

		/// <summary>The scene's controller (its customClass, else a plain one of the element's kind), with the controllers
		/// its relationship segues hold.</summary>
		UIViewController Instantiate (XElement scene)
		{
			var customClass = (string)scene.Attribute ("customClass");
			var type = Runtime.RegisteredType (customClass);
			if (customClass != null && type == null)
				Console.WriteLine ("[iOS] Unknown class " + customClass + " in Interface Builder file.");
			var controller = type != null ? (UIViewController)Activator.CreateInstance (type, true) : scene.Name.LocalName switch {
				"tabBarController" => new UITabBarController (),
				"navigationController" => new UINavigationController (),
				_ => new UIViewController (),
			};
			controller.Storyboard = this;
			controller.Scene = scene;
			var related = scene.Elements ("connections").Elements ("segue").Where (s => (string)s.Attribute ("kind") == "relationship")
				.Select (s => Instantiate (Scene ((string)s.Attribute ("destination")))).ToArray ();
			if (controller is UITabBarController tabs)
				tabs.ViewControllers = related;
			else if (controller is UINavigationController navigation)
				navigation.ViewControllers = related;
			return controller;
		}

		/// <summary>The scene's view, with the scene's outlets, actions and segues connected.</summary>
		internal UIView LoadView (UIViewController controller)
		{
			var scene = controller.Scene;
			var objects = new Dictionary<string, object> ();
			Keep (objects, scene, controller);
			var element = scene.Elements ().FirstOrDefault (e => (string)e.Attribute ("key") == "view");
			var view = element == null ? new UIView (UIScreen.MainScreen.Bounds) : Build (element, objects);
			foreach (var item in scene.Elements ("navigationItem").Elements ("barButtonItem"))
				typeof (UINavigationItem).GetProperty (char.ToUpper (((string)item.Attribute ("key")) [0]) + ((string)item.Attribute ("key")).Substring (1))
					.SetValue (controller.NavigationItem, BuildItem (item, objects));
			Connect (scene, objects);
			return view;
		}

		UIView Build (XElement e, Dictionary<string, object> objects)
		{
			var type = Runtime.RegisteredType ((string)e.Attribute ("customClass"));
			var view = type != null && typeof (UIView).IsAssignableFrom (type) ? (UIView)Activator.CreateInstance (type, true)
				: Views.TryGetValue (e.Name.LocalName, out var create) ? create () : new UIView ();
			Keep (objects, e, view);
			view.Frame = Frame (e);
			view.Hidden = Yes (e, "hidden");
			view.Alpha = Number (e, "alpha", 1);
			var text = (string)e.Attribute ("text");
			switch (view) {
			case UILabel label:
				label.Text = text;
				if (e.Element ("fontDescription") is XElement font)
					label.Font = UIFont.FromName ((string)font.Attribute ("name") ?? "System", Number (font, "pointSize", 17));
				break;
			case UITextField field:
				field.Placeholder = (string)e.Attribute ("placeholder");
				break;
			case UIButton button:
				foreach (var state in e.Elements ("state")) {
					var forState = Enum.Parse<UIControlState> ((string)state.Attribute ("key"), true);
					button.SetTitle ((string)state.Attribute ("title"), forState);
				}
				break;
			case UIImageView imageView when e.Attribute ("image") != null:
				imageView.Image = UIImage.FromBundle ((string)e.Attribute ("image"));
				break;
			case UITableView table:
				if (e.Elements ().FirstOrDefault (h => (string)h.Attribute ("key") == "tableHeaderView") is XElement header)
					table.TableHeaderView = Build (header, objects);
				foreach (var prototype in e.Elements ("prototypes").Elements ())
					table.Prototypes [(string)prototype.Attribute ("reuseIdentifier")] = () => BuildCell (prototype, objects);
				break;
			case UITableViewCell cell when e.Element ("tableViewCellContentView") is XElement content:
				Keep (objects, content, cell.ContentView);
				cell.ContentView.Frame = Frame (content);
				foreach (var subview in content.Elements ("subviews").Elements ())
					cell.ContentView.AddSubview (Build (subview, objects));
				break;
			}
			if (view is UIControl control) {
				control.Enabled = (string)e.Attribute ("enabled") != "NO";
			}
			foreach (var subview in e.Elements ("subviews").Elements ())
				view.AddSubview (Build (subview, objects));
			foreach (var constraint in e.Elements ("constraints").Elements ("constraint"))
				Keep (objects, constraint, new NSLayoutConstraint { Constant = Number (constraint, "constant", 0) });
			return view;
		}

		/// <summary>A fresh cell from the table's prototype, with its own outlets and actions.</summary>
		UITableViewCell BuildCell (XElement prototype, Dictionary<string, object> sceneObjects)
		{
			var objects = new Dictionary<string, object> (sceneObjects);
			var cell = (UITableViewCell)Build (prototype, objects);
			Connect (prototype, objects);
			return cell;
		}

		UIBarButtonItem BuildItem (XElement e, Dictionary<string, object> objects)
		{
			var item = new UIBarButtonItem { Title = (string)e.Attribute ("title") };
			Keep (objects, e, item);
			return item;
		}

		/// <summary>Connects the outlets, actions and segues of the elements in scope (a scene or a cell; the prototype
		/// cells of a scene are connected when dequeued).</summary>
		void Connect (XElement scope, Dictionary<string, object> objects)
		{
			var controller = (UIViewController)objects [(string)scope.AncestorsAndSelf ().First (a => a.Parent?.Name.LocalName == "objects").Attribute ("id")];
			var owners = scope.DescendantsAndSelf ().Where (e => e.Element ("connections") != null
				&& (e == scope || !e.Ancestors ().TakeWhile (a => a != scope).Any (a => a.Name.LocalName == "prototypes")));
			foreach (var owner in owners)
				foreach (var connection in owner.Element ("connections").Elements ()) {
					var source = objects.GetValueOrDefault ((string)owner.Attribute ("id") ?? "");
					var destination = objects.GetValueOrDefault ((string)connection.Attribute ("destination") ?? "");
					switch (connection.Name.LocalName) {
					case "outlet" when source != null:
						SetOutlet (source, (string)connection.Attribute ("property"), destination);
						break;
					case "action":
						var selector = (string)connection.Attribute ("selector");
						Trigger (source, (string)connection.Attribute ("eventType"), sender => Send (destination, selector, sender));
						break;
					case "segue" when source != controller:
						Trigger (source, null, sender => Perform (controller, connection, sender));
						break;
					}
				}
		}

		/// <summary>Runs the segue: PrepareForSegue, then the destination is pushed (show in a navigation controller)
		/// or presented.</summary>
		internal void Perform (UIViewController source, XElement segue, NSObject sender)
		{
			var destination = Instantiate (Scene ((string)segue.Attribute ("destination")));
			var kind = (string)segue.Attribute ("kind");
			if (kind == "popoverPresentation")
				destination.ModalPresentationStyle = UIModalPresentationStyle.Popover;
			source.PrepareForSegue (new UIStoryboardSegue ((string)segue.Attribute ("identifier"), source, destination), sender);
			if (kind == "show" && source.NavigationController != null)
				source.NavigationController.PushViewController (destination, true);
			else
				source.PresentViewController (destination, true, null);
		}

		static void SetOutlet (object owner, string property, object value)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (var type = owner.GetType (); type != null; type = type.BaseType) {
				if (type.GetProperty (property, flags) is PropertyInfo p) {
					p.SetValue (owner, value);
					return;
				}
				if (type.GetField (property, flags) is FieldInfo f) {
					f.SetValue (owner, value);
					return;
				}
			}
			throw new InvalidOperationException ("[" + owner.GetType ().Name + " setValue:forUndefinedKey:]: this class is not key value coding-compliant for the key " + property + ".");
		}

		/// <summary>Calls the target's [Action] method of that selector, with the sender if it takes one.</summary>
		static void Send (object target, string selector, NSObject sender)
		{
			var method = target?.GetType ().GetMethods (BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
				.FirstOrDefault (m => m.GetCustomAttribute<ActionAttribute> () is ActionAttribute a && a.Selector.TrimEnd (':') == selector.TrimEnd (':'))
				?? throw new InvalidOperationException ("-[" + target?.GetType ().Name + " " + selector + "]: unrecognized selector sent to instance");
			method.Invoke (target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters ().Length == 1 ? new object[] { sender } : null, null);
		}

		/// <summary>A control fires on its event (touchUpInside unless given), a bar item when tapped.</summary>
		static void Trigger (object source, string eventType, Action<NSObject> fire)
		{
			if (source is UIControl control)
				control.AddTarget ((s, e) => fire (control), eventType == null ? UIControlEvent.TouchUpInside : Enum.Parse<UIControlEvent> (eventType, true));
			else if (source is UIBarButtonItem item)
				item.Clicked += (s, e) => fire (item);
		}

		static void Keep (Dictionary<string, object> objects, XElement e, object value)
		{
			if (e.Attribute ("id") != null)
				objects [(string)e.Attribute ("id")] = value;
		}

		static CGRect Frame (XElement e) => e.Elements ("rect").FirstOrDefault (r => (string)r.Attribute ("key") == "frame") is XElement r
			? new CGRect (Number (r, "x", 0), Number (r, "y", 0), Number (r, "width", 0), Number (r, "height", 0)) : CGRect.Empty;

		static bool Yes (XElement e, string attribute) => (string)e.Attribute (attribute) == "YES";

		static nfloat Number (XElement e, string attribute, double absent) =>
			(nfloat)(e.Attribute (attribute) == null ? absent : double.Parse ((string)e.Attribute (attribute), CultureInfo.InvariantCulture));
	}

	#endregion

	#region Views

	public class UIView : UIResponder
	{
		readonly List<UIView> subviews = new List<UIView> ();
		CALayer layer;
		bool displayPending, layoutPending;

		public UIView ()
		{
		}

		public UIView (CGRect frame)
		{
			Frame = frame;
		}

		public CGRect Frame { get; set; }
		public CGRect Bounds => new CGRect (0, 0, Frame.Width, Frame.Height);
		public bool Hidden { get; set; }
		public nfloat Alpha { get; set; } = 1;
		public UIColor BackgroundColor { get; set; }
		public bool UserInteractionEnabled { get; set; } = true;
		public string AccessibilityValue { get; set; }
		public CGAffineTransform Transform { get; set; } = CGAffineTransform.MakeIdentity ();
		public bool TranslatesAutoresizingMaskIntoConstraints { get; set; } = true;
		public CALayer Layer => layer ??= new CALayer ();
		public UIView Superview { get; private set; }
		public UIView[] Subviews => subviews.ToArray ();

		public CGPoint Center
		{
			get => new CGPoint (Frame.X + Frame.Width / 2, Frame.Y + Frame.Height / 2);
			set => Frame = new CGRect (value.X - Frame.Width / 2, value.Y - Frame.Height / 2, Frame.Width, Frame.Height);
		}

		public void AddSubview (UIView view)
		{
			view.RemoveFromSuperview ();
			subviews.Add (view);
			view.Superview = this;
		}

		public void RemoveFromSuperview ()
		{
			if (Superview == null)
				return;
			Superview.WillRemoveSubview (this);
			Superview.subviews.Remove (this);
			Superview = null;
		}

		public virtual void WillRemoveSubview (UIView uiview) { }
		public virtual void Draw (CGRect rect) { }
		public virtual void LayoutSubviews () { }

		/// <summary>Draw runs on the main loop's next turn, once however often this is called before.</summary>
		public void SetNeedsDisplay ()
		{
			if (displayPending)
				return;
			displayPending = true;
			BeginInvokeOnMainThread (() => {
				displayPending = false;
				Draw (Bounds);
			});
		}

		/// <summary>LayoutSubviews runs on the main loop's next turn, once however often this is called before.</summary>
		public void SetNeedsLayout ()
		{
			if (layoutPending)
				return;
			layoutPending = true;
			BeginInvokeOnMainThread (() => {
				layoutPending = false;
				LayoutSubviews ();
			});
		}

		public void SizeToFit () => Frame = new CGRect (Frame.X, Frame.Y, Frame.Width, FittingHeight);

		internal virtual nfloat FittingHeight => Frame.Height;

		/// <summary>Makes the first responder resign if it is this view or inside it.</summary>
		public bool EndEditing (bool force)
		{
			for (var view = firstResponder as UIView; view != null; view = view.Superview)
				if (view == this)
					return firstResponder.ResignFirstResponder ();
			return false;
		}

		/// <summary>
		/// The delay and options are ignored, so the changes are made at once, unlike UIKit, which
		/// starts the animation after the delay.
		/// </summary>
		public static void Animate (double duration, double delay, UIViewAnimationOptions options, Action animation, Action completion) =>
			Animate (duration, animation, completion);

		/// <summary>The animation's changes are made at once; the completion runs on the main loop's next turn.</summary>
		public static void Animate (double duration, Action animation, Action completion)
		{
			animation ();
			if (completion != null)
				MainLoop.BeginInvoke (completion);
		}
	}

	public class UIWindow : UIView
	{
		public UIWindow (CGRect frame) : base (frame)
		{
			Hidden = true;
		}

		public UIViewController RootViewController { get; set; }

		public void MakeKeyAndVisible ()
		{
			if (UIApplication.SharedApplication != null)
				UIApplication.SharedApplication.KeyWindow = this;
			Hidden = false;
			Console.WriteLine ("[iOS] window shows " + RootViewController?.GetType ().Name);
			RootViewController?.Appear (false);
		}
	}

	public class UIScrollView : UIView
	{
		public CGPoint ContentOffset { get; set; }

		public void SetContentOffset (CGPoint contentOffset, bool animated) => ContentOffset = contentOffset;
	}

	public class UILabel : UIView
	{
		public string Text { get; set; }
		public UIColor TextColor { get; set; } = UIColor.Black;
		public UIFont Font { get; set; } = UIFont.FromName ("System", 17);
	}

	public class UITextView : UIScrollView
	{

		public string Text { get; set; } = "";
		public UIColor TextColor { get; set; } = UIColor.Black;
		public UIFont Font { get; set; } = UIFont.FromName ("System", 12);
		public NSLayoutManager LayoutManager { get; } = new NSLayoutManager ();
	}

	public class UIImageView : UIView
	{
		public UIImageView ()
		{
		}

		public UIImageView (UIImage image)
		{
			Image = image;
		}

		public UIImage Image { get; set; }
	}

	public class UIActivityIndicatorView : UIView
	{
	}

	public class UIToolbar : UIView
	{
		public UIToolbar (CGRect frame) : base (frame)
		{
		}

		public UIBarStyle BarStyle { get; set; }
		public UIBarButtonItem[] Items { get; set; }

		internal override nfloat FittingHeight => 44;
	}

	public class UINavigationBar : UIView
	{
		readonly UINavigationController controller;

		internal UINavigationBar (UINavigationController controller)
		{
			this.controller = controller;
		}

		/// <summary>The item of the controller below the top one.</summary>
		public UINavigationItem BackItem => controller.BackItem;
	}

	public class UIBarButtonItem : NSObject
	{
		public UIBarButtonItem ()
		{
		}

		/// <summary>
		/// The system item is ignored: the item gets no title and no look of its own.
		/// </summary>
		public UIBarButtonItem (UIBarButtonSystemItem systemItem)
		{
		}

		public UIBarButtonItem (UIBarButtonSystemItem systemItem, EventHandler handler) : this (systemItem)
		{
			Clicked += handler;
		}

		/// <summary>
		/// The custom view is not kept, unlike UIBarButtonItem, which keeps it as CustomView.
		/// </summary>
		public UIBarButtonItem (UIView customView)
		{
		}

		/// <summary>
		/// The image and style are not kept; only the handler is.
		/// </summary>
		public UIBarButtonItem (UIImage image, UIBarButtonItemStyle style, EventHandler handler)
		{
			Clicked += handler;
		}

		public UIBarButtonItem (string title, UIBarButtonItemStyle style, EventHandler handler)
		{
			Title = title;
			Clicked += handler;
		}

		public string Title { get; set; }

		public event EventHandler Clicked;

		/// <summary>Test hook: the user taps the item.</summary>
		public void Tap () => Clicked?.Invoke (this, EventArgs.Empty);
	}

	public enum UIBarButtonItemStyle : long
	{
		Plain = 0,
	}

	public enum UIBarButtonSystemItem : long
	{
		Done = 0,
		Cancel = 1,
		FlexibleSpace = 5,
	}

	public enum UIBarStyle : long
	{
		Default = 0,
	}

	[Flags]
	public enum UIViewAnimationOptions : ulong
	{
		CurveLinear = 3 << 16,
	}

	public class UIAlertView : UIView
	{
		/// <summary>Test hook: the alert views shown, oldest first.</summary>
		public static readonly List<UIAlertView> Shown = new List<UIAlertView> ();

		/// <summary>
		/// The delegate and the button titles are ignored and Clicked is never raised here, so no
		/// button of the alert can be tapped, unlike UIKit, which shows the buttons and raises
		/// Clicked with the tapped index.
		/// </summary>
		public UIAlertView (string title, string message, UIAlertViewDelegate del, string cancelButtonTitle, params string[] otherButtons)
		{
			Title = title;
			Message = message;
		}

		public string Title { get; set; }
		public string Message { get; set; }

		public event EventHandler<UIButtonEventArgs> Clicked;

		public void Show ()
		{
			Console.WriteLine ("[iOS] alert: " + Title + " - " + Message);
			Shown.Add (this);
		}
	}

	public class UIAlertViewDelegate : NSObject
	{
	}

	public class UIActionSheet : UIView
	{
		public nint CancelButtonIndex { get; set; }

		/// <summary>
		/// Nothing here shows the sheet or raises Clicked.
		/// </summary>
		public event EventHandler<UIButtonEventArgs> Clicked;
	}

	public class UIButtonEventArgs : EventArgs
	{
		/// <summary>
		/// Nothing sets it, so it is always 0, unlike UIKit, where it is the tapped button's index.
		/// </summary>
		public nint ButtonIndex { get; }
	}

	#endregion

	#region Controls

	public class UIControl : UIView
	{
		readonly List<(EventHandler handler, UIControlEvent events)> targets = new List<(EventHandler, UIControlEvent)> ();

		public bool Enabled { get; set; } = true;
		public bool Selected { get; set; }

		public event EventHandler TouchDown { add => AddTarget (value, UIControlEvent.TouchDown); remove => RemoveTarget (value, UIControlEvent.TouchDown); }
		public event EventHandler TouchUpInside { add => AddTarget (value, UIControlEvent.TouchUpInside); remove => RemoveTarget (value, UIControlEvent.TouchUpInside); }
		public event EventHandler ValueChanged { add => AddTarget (value, UIControlEvent.ValueChanged); remove => RemoveTarget (value, UIControlEvent.ValueChanged); }

		public void AddTarget (EventHandler notification, UIControlEvent events) => targets.Add ((notification, events));

		public void RemoveTarget (EventHandler notification, UIControlEvent events) => targets.Remove ((notification, events));

		/// <summary>Fires what is connected to those events: the storyboard's actions and segues, the C# events and AddTarget's handlers.</summary>
		public void SendActionForControlEvents (UIControlEvent events)
		{
			foreach (var target in targets.Where (t => (t.events & events) != 0).ToArray ())
				target.handler (this, EventArgs.Empty);
		}
	}

	[Flags]
	public enum UIControlEvent : ulong
	{
		TouchDown = 1 << 0,
		TouchUpInside = 1 << 6,
		ValueChanged = 1 << 12,
		EditingChanged = 1 << 17,
	}

	[Flags]
	public enum UIControlState : ulong
	{
		Normal = 0,
		Highlighted = 1,
		Selected = 4,
	}

	public class UIButton : UIControl
	{
		readonly Dictionary<UIControlState, string> titles = new Dictionary<UIControlState, string> ();
		readonly Dictionary<UIControlState, UIImage> images = new Dictionary<UIControlState, UIImage> ();
		readonly Dictionary<UIControlState, UIColor> titleColors = new Dictionary<UIControlState, UIColor> ();

		public void SetTitle (string title, UIControlState forState) => titles [forState] = title;

		public void SetTitleColor (UIColor color, UIControlState forState) => titleColors [forState] = color;

		/// <summary>
		/// A state with no color of its own gives null here, unlike UIButton, which falls back to
		/// the normal state's color as Title does.
		/// </summary>
		public UIColor TitleColor (UIControlState state) => titleColors.GetValueOrDefault (state);

		public void SetImage (UIImage image, UIControlState forState) => images [forState] = image;

		/// <summary>The title for the state; a state without its own shows the normal one.</summary>
		public string Title (UIControlState state) => titles.TryGetValue (state, out var title) ? title : titles.GetValueOrDefault (UIControlState.Normal);

		public UIImage ImageForState (UIControlState state) => images.TryGetValue (state, out var image) ? image : images.GetValueOrDefault (UIControlState.Normal);
	}


	public class UITextField : UIControl
	{
		public string Text { get; set; } = "";
		public string Placeholder { get; set; }
		public UIView LeftView { get; set; }
		public UITextFieldViewMode LeftViewMode { get; set; }
		public UIView InputAccessoryView { get; set; }
		public NSString TextContentType { get; set; }
	}

	public enum UITextFieldViewMode : long
	{
		Always = 3,
	}

	public static class UITextContentType
	{
		public static NSString EmailAddress { get; } = new NSString ("email");
		public static NSString TelephoneNumber { get; } = new NSString ("tel");
	}

	public class UISwitch : UIControl
	{
		public bool On { get; set; }

		public void SetState (bool newState, bool animated) => On = newState;
	}

	public class UISegmentedControl : UIControl
	{
	}

	#endregion

	#region Tables

	public class UITableView : UIScrollView
	{
		readonly List<UITableViewCell> cells = new List<UITableViewCell> ();
		internal readonly Dictionary<string, Func<UITableViewCell>> Prototypes = new Dictionary<string, Func<UITableViewCell>> ();
		UITableViewSource source;

		public static nfloat AutomaticDimension => -1;

		public nfloat RowHeight { get; set; } = 44;
		public nfloat EstimatedRowHeight { get; set; }
		public UIView TableHeaderView { get; set; }
		public UITableViewCell[] VisibleCells => cells.ToArray ();

		/// <summary>The rows of a new source are loaded on the main loop's next turn, as on the next layout pass.</summary>
		public UITableViewSource Source
		{
			get => source;
			set
			{
				source = value;
				BeginInvokeOnMainThread (ReloadData);
			}
		}

		/// <summary>Asks the source for its rows and a cell for each; every row counts as visible.</summary>
		public void ReloadData ()
		{
			cells.Clear ();
			if (source == null)
				return;
			for (nint section = 0; section < source.NumberOfSections (this); section++)
				for (nint row = 0; row < source.RowsInSection (this, section); row++) {
					cells.Add (source.GetCell (this, NSIndexPath.FromRowSection (row, section)));
				}
		}

		/// <summary>A new cell from the storyboard's prototype of that reuse identifier, or null.</summary>
		public UITableViewCell DequeueReusableCell (string identifier) => Prototypes.TryGetValue (identifier, out var create) ? create () : null;

		/// <summary>
		/// Does nothing: the table keeps no selection, unlike UIKit, where the row stops being
		/// selected.
		/// </summary>
		public void DeselectRow (NSIndexPath indexPath, bool animated)
		{
		}
	}

	public enum UITableViewCellStyle
	{
		Default,
	}

	public class UITableViewCell : UIView
	{
		public UITableViewCell ()
		{
			ContentView = new UIView ();
			AddSubview (ContentView);
		}

		/// <summary>A cell of a standard style (only the default, one text label, is needed).</summary>
		public UITableViewCell (UITableViewCellStyle style, string reuseIdentifier) : this ()
		{
			TextLabel = new UILabel ();
			ContentView.AddSubview (TextLabel);
		}

		public UIView ContentView { get; }
		public UILabel TextLabel { get; }
	}

	/// <summary>A table's data source and delegate; as on iOS, a source must give its rows and cells.</summary>
	public class UITableViewSource : NSObject
	{
		public virtual nint NumberOfSections (UITableView tableView) => 1;

		public virtual nint RowsInSection (UITableView tableview, nint section) =>
			throw new InvalidOperationException (GetType ().Name + " does not implement RowsInSection (tableView:numberOfRowsInSection:)");

		public virtual UITableViewCell GetCell (UITableView tableView, NSIndexPath indexPath) =>
			throw new InvalidOperationException (GetType ().Name + " does not implement GetCell (tableView:cellForRowAtIndexPath:)");

		public virtual void RowSelected (UITableView tableView, NSIndexPath indexPath) { }
	}

	#endregion

	#region Values

	public class UIColor : NSObject
	{
		UIColor (nfloat red, nfloat green, nfloat blue, nfloat alpha)
		{
			CGColor = new CGColor (red, green, blue, alpha);
		}

		public static UIColor Black { get; } = new UIColor (0, 0, 0, 1);
		public static UIColor White { get; } = new UIColor (1, 1, 1, 1);
		public static UIColor Red { get; } = new UIColor (1, 0, 0, 1);
		public static UIColor Clear { get; } = new UIColor (0, 0, 0, 0);

		public static UIColor FromRGB (int red, int green, int blue) => new UIColor (red / 255f, green / 255f, blue / 255f, 1);
		public static UIColor FromRGBA (int red, int green, int blue, int alpha) => new UIColor (red / 255f, green / 255f, blue / 255f, alpha / 255f);

		public CGColor CGColor { get; }
	}

	public class UIFont : NSObject
	{
		UIFont (string name, nfloat size)
		{
			PointSize = size;
		}

		/// <summary>
		/// Any name gives a font and the name is not kept, unlike UIFont.FromName, which returns
		/// null for a font that is not installed.
		/// </summary>
		public static UIFont FromName (string name, nfloat size) => new UIFont (name, size);

		public nfloat PointSize { get; }
	}

	/// <summary>An image as the app names it; nothing is drawn, so it keeps only its name.</summary>
	public class UIImage : NSObject
	{
		readonly string name;

		UIImage (string name)
		{
			this.name = name;
		}

		/// <summary>
		/// Any name gives an image even when no such file exists, unlike UIImage.FromBundle and
		/// FromFile, which return null then.
		/// </summary>
		public static UIImage FromBundle (string name) => new UIImage (name);
		public static UIImage FromFile (string filename) => new UIImage (filename);

		public override string Description => "UIImage " + name;
	}

	public static class UIStringDrawing
	{
		/// <summary>The size of the text in the font, wrapped at the width given: a glyph is taken as half the point size
		/// wide, a line as 1.2 times it high.</summary>
		public static CGSize StringSize (this string str, UIFont font, CGSize constrainedToSize)
		{
			var lines = (str ?? "").Split ('\n');
			var glyph = font.PointSize / 2;
			var perLine = Math.Max (1, (int)(constrainedToSize.Width / glyph));
			var height = lines.Sum (l => Math.Max (1, (l.Length + perLine - 1) / perLine)) * font.PointSize * 1.2f;
			return new CGSize (nfloat.Min (constrainedToSize.Width, lines.Max (l => l.Length) * glyph), nfloat.Min (constrainedToSize.Height, height));
		}
	}

	public class NSLayoutConstraint : NSObject
	{
		public nfloat Constant { get; set; }
	}

	public class NSLayoutManager : NSObject
	{
		public bool AllowsNonContiguousLayout { get; set; }
	}

	#endregion
}
