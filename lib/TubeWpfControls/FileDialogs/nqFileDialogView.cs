using System;
using System.Windows;

namespace TubeWpfControls.FileDialogs
{
	public enum nqNavigationObject
	{
		Worklist,
		Favorites,
		Libraries,
		Network,
		LocalTubeStorage
	}

	/// <summary>
	/// A plain folder-and-file list; "$:" in StartupDirectory stands for LocalTubeStorageMapPath.
	/// </summary>
	public class nqFileDialogViewModel
	{
		public bool ShowFavorites { get; set; }
		public bool ShowLocalTubeStorage { get; set; }
		public string LocalTubeStorageMapPath { get; set; }
		public WindowStartupLocation StartupLocation { get; set; }
		public nqNavigationObject StartupRootObject { get; set; }
		public string StartupDirectory { get; set; }
		public string SelectedUnMappedFilePath { get; set; }

		public void AddFileFilterExtension(string filter)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public bool? Show()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}

	public class nqFileDialogView : Window
	{
		public nqFileDialogView(bool favorites, bool libraries, bool network, bool localTubeStorage)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}
}
