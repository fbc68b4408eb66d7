// TEMPORARY placeholders for the parts of Foundation, CoreGraphics and UIKit that the device files use,
// until those stand-ins are merged. Removed before the branch is handed back.
using System;

namespace Foundation
{
	public class NSObject
	{
		public NSObject () { }
		public void InvokeOnMainThread (Action action) { action (); }
	}

	public class NSString : NSObject
	{
		readonly string value;
		public NSString (string str) { value = str; }
		public static explicit operator NSString (string str) { return new NSString (str); }
		public static implicit operator string (NSString str) { return str?.value; }
		public override string ToString () { return value; }
	}

	public class NSDictionary : NSObject { }

	public class NSDate : NSObject
	{
		public static explicit operator NSDate (DateTime dt) { return new NSDate (); }
	}

	public class NSNumber : NSObject
	{
		public static implicit operator NSNumber (int value) { return new NSNumber (); }
	}

	public class NSError : NSObject
	{
		public NSError (NSString domain, nint code, NSDictionary userInfo) { }
	}
}

namespace CoreGraphics
{
	public struct CGRect
	{
		public CGRect (nfloat x, nfloat y, nfloat width, nfloat height) { }
	}
}

namespace UIKit
{
	public class UIResponder : Foundation.NSObject { }

	public class UIView : UIResponder
	{
		public UIView () { }
		public UIView (CoreGraphics.CGRect frame) { }
	}
}
