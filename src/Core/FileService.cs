using System;
using System.IO;

namespace VELSARA.Core
{
	public static class FileService
	{
		public static void WriteText(string path, string text)
		{
			File.WriteAllText(path, text);
		}
	}

	public static class DirectoryEx
	{
		/// <summary>
		/// Creates the folder that holds the path, with its parents, unless it exists.
		/// </summary>
		public static void TryCreateDirectory(string path)
		{
			var folder = Path.GetDirectoryName(path);
			if (!String.IsNullOrEmpty(folder) && !Directory.Exists(folder))
				Directory.CreateDirectory(folder);
		}
	}

	public static class UnixTimeStampUtility
	{
		public static double ConvertToTimestamp(DateTime value)
		{
			return Math.Floor((value.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds);
		}
	}
}
