// Stand-in for iOS's ObjCRuntime namespace (iOS does not run on Linux): object handles, and the classes that are
// registered under a name ([Register]), which the launch and the storyboards look up.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Foundation;

namespace ObjCRuntime
{
	public readonly struct NativeHandle
	{
		readonly IntPtr handle;

		public NativeHandle (IntPtr handle) { this.handle = handle; }

		public static implicit operator IntPtr (NativeHandle value) => value.handle;
	}

	public enum Arch
	{
		SIMULATOR,
	}

	public static class Runtime
	{
		/// <summary>This stand-in is a simulator: its positions, headings, calls and carrier are fed to it.</summary>
		public static Arch Arch => Arch.SIMULATOR;

		internal static Dictionary<string, Type> registered;

		public static NSObject GetNSObject (NativeHandle ptr) => ptr == IntPtr.Zero ? null : (NSObject)GCHandle.FromIntPtr (ptr).Target;

		/// <summary>The class registered under the name ([Register ("name")]) in the loaded assemblies, or null.</summary>
		internal static Type RegisteredType (string name)
		{
			if (registered == null) {
				registered = new Dictionary<string, Type> ();
				foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies ())
					if (!assembly.IsDynamic && assembly.GetReferencedAssemblies ().Any (a => a.Name == typeof (NSObject).Assembly.GetName ().Name))
						foreach (var type in assembly.GetTypes ())
							if (type.GetCustomAttribute<RegisterAttribute> (false) is RegisterAttribute r)
								registered [r.Name] = type;
			}
			return name != null && registered.TryGetValue (name, out var found) ? found : null;
		}
	}
}
