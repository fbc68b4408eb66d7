using System;
using System.Runtime.CompilerServices;

namespace VELSARA.Core
{
	/// <summary>The app's log, on the console, one line a message with its level.</summary>
	public static class MyLog
	{
		public static void Write(string message)
		{
			Print("LOG", message);
		}

		public static void Info(string message)
		{
			Print("INFO", message);
		}

		public static void Debug(string message)
		{
			Print("DEBUG", message);
		}

		public static void Error(object sender, string message)
		{
			Print("ERROR", sender.GetType().Name + ": " + message);
		}

		/// <summary>Marks that the calling method ran.</summary>
		public static void Test([CallerMemberName] string caller = "")
		{
			Print("TEST", caller);
		}

		static void Print(string level, string message)
		{
			Console.WriteLine(DateTime.Now.ToString("HH:mm:ss.fff") + " " + level + " " + message);
		}
	}

	public static class StringUtils
	{
		public static bool StringIsNullOrEmpty(string s)
		{
			return string.IsNullOrEmpty(s);
		}
	}
}
