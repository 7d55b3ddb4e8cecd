using System;
using System.IO;

namespace TubeSystem
{
	/// <summary>
	/// The data root comes from the setting TUBE_BASE_PATH, else TubeData in the common application data folder.
	/// </summary>
	public static class nqDirectory
	{
		public static string BasePath
		{
			get
			{
				string basePath = Environment.GetEnvironmentVariable("TUBE_BASE_PATH");
				return Path.GetFullPath(string.IsNullOrEmpty(basePath) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TubeData") : basePath);
			}
		}

		public static string PathProcessData => Path.Combine(BasePath, "ProcessData");
	}

	public static class nqTubeScanVersion
	{
		public static Version TubeScanAssemblyVersion => typeof(nqTubeScanVersion).Assembly.GetName().Version;

		public static string TubeScanVersion => TubeScanAssemblyVersion.ToString();
	}
}
