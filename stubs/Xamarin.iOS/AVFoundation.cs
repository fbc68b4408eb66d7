// Stand-in for iOS's AVFoundation framework: the phone's back camera with its torch, whose state is kept; the torch
// going on or off is printed.
using System;
using Foundation;

namespace AVFoundation
{
	public enum AVCaptureFlashMode
	{
		Off = 0,
		On = 1,
	}

	public enum AVCaptureTorchMode
	{
		Off = 0,
		On = 1,
	}

	public static class AVMediaType
	{
		public static NSString Video { get; } = new NSString ("vide");
	}

	public delegate void AVRequestAccessStatus (bool accessGranted);

	public class AVCaptureDevice : NSObject
	{
		static readonly AVCaptureDevice backCamera = new AVCaptureDevice ();
		static bool accessAsked;

		bool locked;
		AVCaptureFlashMode flashMode;
		AVCaptureTorchMode torchMode;

		AVCaptureDevice ()
		{
		}

		/// <summary>The back camera for video; the phone has no device for other media.</summary>
		public static AVCaptureDevice DefaultDeviceWithMediaType (string mediaType)
		{
			return mediaType == (string)AVMediaType.Video ? backCamera : null;
		}

		/// <summary>The user is asked once and allows it; the answer is kept.</summary>
		public static void RequestAccessForMediaType (NSString avMediaTypeToken, AVRequestAccessStatus completion)
		{
			if (!accessAsked)
				Console.WriteLine ("[iOS] camera access asked: allowed");
			accessAsked = true;
			completion (true);
		}

		public bool HasTorch { get { return true; } }
		public bool TorchAvailable { get { return true; } }
		public bool TorchActive { get { return torchMode == AVCaptureTorchMode.On; } }

		public AVCaptureFlashMode FlashMode
		{
			get { return flashMode; }
			set
			{
				RequireLock ();
				flashMode = value;
			}
		}

		public AVCaptureTorchMode TorchMode
		{
			get { return torchMode; }
			set
			{
				RequireLock ();
				if (value != torchMode)
					Console.WriteLine ("[iOS] torch " + (value == AVCaptureTorchMode.On ? "on" : "off"));
				torchMode = value;
			}
		}

		public bool LockForConfiguration (out NSError error)
		{
			error = null;
			locked = true;
			return true;
		}

		public void UnlockForConfiguration ()
		{
			locked = false;
		}

		// As on iOS, the device is configured only while it is locked for configuration.
		void RequireLock ()
		{
			if (!locked)
				throw new InvalidOperationException ("The device must be locked for configuration first.");
		}
	}
}
