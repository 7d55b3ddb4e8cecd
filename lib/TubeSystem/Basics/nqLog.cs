using System;
using System.Diagnostics;
using System.IO;
using TubeSystem;

namespace TubeLog
{
	/// <summary>
	/// Lets the program name its own log file instead of the process name.
	/// </summary>
	public static class nqLogNameProvider
	{
		public static event Func<string> ReplaceLogFileName;

		internal static string LogFileName
		{
			get
			{
				Func<string> replaceLogFileName = ReplaceLogFileName;
				return replaceLogFileName != null ? replaceLogFileName() : Process.GetCurrentProcess().ProcessName + ".log";
			}
		}
	}

	/// <summary>
	/// Appends timestamped lines to the log file in the Log folder under the data root.
	/// </summary>
	public static class nqLog
	{
		private static readonly object logLock = new object();

		public static void LogInfo(string format, params object[] args)
		{
			Write("INFO", args != null && args.Length > 0 ? string.Format(format, args) : format);
		}

		public static void LogWarning(string text)
		{
			Write("WARNING", text);
		}

		public static void LogException(Exception ex)
		{
			Write("EXCEPTION", ex.ToString());
		}

		private static void Write(string level, string text)
		{
			string directory = Path.Combine(nqDirectory.BasePath, "Log");
			lock (logLock)
			{
				Directory.CreateDirectory(directory);
				File.AppendAllText(Path.Combine(directory, nqLogNameProvider.LogFileName), string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, text, Environment.NewLine));
			}
		}
	}
}
