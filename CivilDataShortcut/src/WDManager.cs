using System;
using System.IO;

namespace CivilDataShortcut
{
	public static class WDManager
	{
		/// <summary>The DMS connection, set by whoever starts the plug-in.</summary>
		public static IDms Dms { get; set; }

		private static readonly string LogFile = Path.Combine(Path.GetTempPath(), "CivilDataShortcut.log");

		public static void WriteLog(string message)
		{
			File.AppendAllText(LogFile, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
		}

		public static void WriteError(string message)
		{
			WriteLog("ERROR: " + message);
		}

		/// <summary>True when the path lies inside the DMS's working folder.</summary>
		public static bool LooksLikeDmsPath(string path)
		{
			if (Dms == null || String.IsNullOrEmpty(path)) return false;
			string workingFolder = Path.GetFullPath(Dms.WorkingFolder).TrimEnd('/', '\\') + Path.DirectorySeparatorChar;
			return (Path.GetFullPath(path) + Path.DirectorySeparatorChar).StartsWith(workingFolder, StringComparison.OrdinalIgnoreCase);
		}
	}
}
