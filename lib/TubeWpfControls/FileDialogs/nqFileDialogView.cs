/*
 * A simple WPF open-file dialog. nqFileDialogView builds the window and creates its own
 * nqFileDialogViewModel as DataContext; the caller sets the model's options and filters, then
 * calls Show. Show picks the start folder through Root and Navigate. Each folder chosen from the
 * list calls Navigate again, which rebuilds the entry list. Choosing a file stores its path,
 * mapped back to the "$:" form, and closes the dialog. Paths under LocalTubeStorageMapPath are
 * shown as real folders but returned with the "$:" prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TubeWpfControls.FileDialogs
{
	/// <summary>
	/// Libraries and Network have no case in Root, so starting there opens the documents folder.
	/// </summary>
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
		private const string MapPrefix = "$:";
		/// <summary>
		/// Patterns from every AddFileFilterExtension call accumulate; an empty list means all
		/// files are listed.
		/// </summary>
		private readonly List<string> patterns = new List<string>();
		private readonly nqFileDialogView view;

		public nqFileDialogViewModel(nqFileDialogView view)
		{
			this.view = view;
		}

		public bool ShowFavorites { get; set; }
		public bool ShowLocalTubeStorage { get; set; }
		public string LocalTubeStorageMapPath { get; set; }
		public WindowStartupLocation StartupLocation { get; set; }
		public nqNavigationObject StartupRootObject { get; set; }
		public string StartupDirectory { get; set; }
		public string SelectedUnMappedFilePath { get; set; }
		public string CurrentDirectory { get; private set; }

		/// <summary>
		/// Adds the patterns of a filter "Name|*.ext" (or "Name|*.a;*.b").
		/// </summary>
		public void AddFileFilterExtension(string filter)
		{
			// "Images|*.png; *.jpg" yields "*.png" and "*.jpg" after trimming; empty pieces from a
			// trailing ";" are dropped. A filter without '|' is taken whole, since LastIndexOf
			// returns −1.
			patterns.AddRange(filter.Substring(filter.LastIndexOf('|') + 1).Split(';').Select(p => p.Trim()).Where(p => p.Length > 0));
		}

		/// <summary>
		/// Shows the view as a dialog; true when a file was chosen (SelectedUnMappedFilePath), else false or null.
		/// </summary>
		public bool? Show()
		{
			view.WindowStartupLocation = StartupLocation;
			view.FavoritesButton.Visibility = ShowFavorites ? Visibility.Visible : Visibility.Collapsed;
			// The local-storage button needs both the flag and a non-empty map path, since Root
			// would otherwise hand Navigate an empty folder.
			view.LocalStorageButton.Visibility = ShowLocalTubeStorage && !string.IsNullOrEmpty(LocalTubeStorageMapPath) ? Visibility.Visible : Visibility.Collapsed;
			// The list is filled before ShowDialog, so the window opens already showing the start
			// folder.
			Navigate(Root(StartupRootObject));
			return view.ShowDialog();
		}

		internal string Root(nqNavigationObject root)
		{
			switch (root)
			{
			case nqNavigationObject.Worklist:
				// Only the worklist root goes through Map, so only StartupDirectory may use the
				// "$:" prefix.
				return Map(StartupDirectory);
			case nqNavigationObject.Favorites:
				return Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
			case nqNavigationObject.LocalTubeStorage:
				return LocalTubeStorageMapPath;
			default:
				return Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}
		}

		private string Map(string path)
		{
			path = path ?? string.Empty;
			// With map path "D:\Store\" and "$:\Jobs", the trailing separator is trimmed, giving
			// "D:\Store\Jobs". A null path becomes empty, and any path without the prefix is
			// returned unchanged.
			return path.StartsWith(MapPrefix) ? (LocalTubeStorageMapPath ?? string.Empty).TrimEnd('\\', '/') + path.Substring(MapPrefix.Length) : path;
		}

		private string UnMap(string path)
		{
			string root = (LocalTubeStorageMapPath ?? string.Empty).TrimEnd('\\', '/');
			// The reverse of Map, matched without regard to case: with root "D:\Store",
			// "d:\store\Jobs\a.job" becomes "$:\Jobs\a.job". With no map path, nothing is
			// replaced.
			return root.Length > 0 && path.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? MapPrefix + path.Substring(root.Length) : path;
		}

		/// <summary>
		/// Lists the folder (or its nearest existing parent, else the documents folder): "..", sub-folders, matching files.
		/// </summary>
		internal void Navigate(string directory)
		{
			// Path.GetDirectoryName returns null at a drive root, which ends the climb. A folder
			// removed since it was listed therefore opens its nearest existing parent rather than
			// failing.
			while (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
			{
				directory = Path.GetDirectoryName(directory);
			}
			if (string.IsNullOrEmpty(directory))
			{
				directory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			}
			// GetFullPath normalizes the result, so CurrentDirectory and the ".." entry are
			// absolute even when the start folder was relative.
			CurrentDirectory = Path.GetFullPath(directory);
			List<nqFileDialogEntry> entries = new List<nqFileDialogEntry>();
			DirectoryInfo parent = Directory.GetParent(CurrentDirectory);
			if (parent != null)
			{
				// There is no ".." entry at a drive root, where GetParent returns null.
				entries.Add(new nqFileDialogEntry { Text = "..", Path = parent.FullName, IsFolder = true });
			}
			entries.AddRange(Directory.GetDirectories(CurrentDirectory).OrderBy(d => d).Select(d => new nqFileDialogEntry { Text = "[" + Path.GetFileName(d) + "]", Path = d, IsFolder = true }));
			// Distinct drops a file matched by two patterns, such as "*.txt" and "a*".
			IEnumerable<string> files = patterns.Count == 0 ? Directory.GetFiles(CurrentDirectory) : patterns.SelectMany(p => Directory.GetFiles(CurrentDirectory, p)).Distinct();
			entries.AddRange(files.OrderBy(f => f).Select(f => new nqFileDialogEntry { Text = Path.GetFileName(f), Path = f }));
			view.FolderText.Text = CurrentDirectory;
			view.EntryList.ItemsSource = entries;
		}

		/// <summary>
		/// Opens the chosen folder, or ends the dialog with the chosen file.
		/// </summary>
		internal void Choose(nqFileDialogEntry entry)
		{
			if (entry == null)
			{
				return;
			}
			if (entry.IsFolder)
			{
				Navigate(entry.Path);
				return;
			}
			SelectedUnMappedFilePath = UnMap(entry.Path);
			// Setting DialogResult on a window shown with ShowDialog closes it, and Show then
			// returns true. Cancel sets false the same way; closing the window by its frame yields
			// false too.
			view.DialogResult = true;
		}
	}

	internal class nqFileDialogEntry
	{
		public string Text;
		public string Path;
		public bool IsFolder;

		public override string ToString()
		{
			// The ListBox has no item template, so it shows each entry through ToString: folders
			// appear in brackets and files by name.
			return Text;
		}
	}

	public class nqFileDialogView : Window
	{
		internal readonly TextBlock FolderText = new TextBlock { Margin = new Thickness(4) };
		internal readonly ListBox EntryList = new ListBox { Margin = new Thickness(4) };
		internal readonly Button FavoritesButton, LocalStorageButton;

		/// <summary>
		/// The flags give the first values of the model's ShowFavorites and ShowLocalTubeStorage; libraries and
		/// network have no plain folder here and are not shown.
		/// </summary>
		public nqFileDialogView(bool favorites, bool libraries, bool network, bool localTubeStorage)
		{
			// The model exists only through DataContext, so callers reach it there to set options
			// before Show.
			nqFileDialogViewModel model = new nqFileDialogViewModel(this) { ShowFavorites = favorites, ShowLocalTubeStorage = localTubeStorage };
			DataContext = model;
			Title = "Open";
			Width = 900;
			Height = 700;
			StackPanel top = new StackPanel { Orientation = Orientation.Horizontal };
			FavoritesButton = AddButton(top, "Favorites", () => model.Navigate(model.Root(nqNavigationObject.Favorites)));
			LocalStorageButton = AddButton(top, "Local storage", () => model.Navigate(model.Root(nqNavigationObject.LocalTubeStorage)));
			top.Children.Add(FolderText);
			StackPanel bottom = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			AddButton(bottom, "OK", () => model.Choose(EntryList.SelectedItem as nqFileDialogEntry));
			AddButton(bottom, "Cancel", () => DialogResult = false);
			// A double-click and OK do the same thing; with nothing selected, Choose ignores the
			// call.
			EntryList.MouseDoubleClick += (s, e) => model.Choose(EntryList.SelectedItem as nqFileDialogEntry);
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(top, Dock.Top);
			DockPanel.SetDock(bottom, Dock.Bottom);
			panel.Children.Add(top);
			panel.Children.Add(bottom);
			panel.Children.Add(EntryList);
			Content = panel;
		}

		private static Button AddButton(Panel panel, string text, Action click)
		{
			Button button = new Button { Content = text, MinWidth = 100, Margin = new Thickness(4) };
			button.Click += (s, e) => click();
			panel.Children.Add(button);
			return button;
		}
	}
}
