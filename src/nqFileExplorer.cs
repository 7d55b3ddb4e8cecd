/*
 * Wraps file dialogs: a custom WPF dialog for picking workflow files with fixed startup settings,
 * and the standard Win32 open and save dialogs. Each method shows its dialog modally and returns
 * the chosen path, or null when the dialog does not end with an explicit true result.
 */
using System;
using Microsoft.Win32;
using System.Windows;
using TubeWpfControls.FileDialogs;

namespace TubeWorkflowEditor
{
	public static class nqFileExplorer
	{
		static string FileWorkflowDefaultExt = ".tswf"; // Default file extension
        /// <summary>
        /// The filter alternates display text and pattern, separated by '|', here giving a workflow
        /// entry and an all-files entry.
        /// </summary>
        static string FileWorkflowFilter = "Workflow Files (*.tswf)|*.tswf|" +
                                        "All Files (*.*)|*.*";

        public static string WpfStyleGetOpenFileName(bool favorites,bool libraries,bool network,bool localtubestorage)
        {
            nqFileDialogView lOpenFileDialog = new nqFileDialogView(favorites, libraries, network, false);
            nqFileDialogViewModel lModel = (nqFileDialogViewModel)lOpenFileDialog.DataContext;


            lModel.ShowFavorites = favorites;
            lModel.ShowLocalTubeStorage = true;
            lModel.LocalTubeStorageMapPath = @"C:\RENLATIXStorage";
            lModel.AddFileFilterExtension("Workflow Files (*.tswf)|*.tswf");
            lOpenFileDialog.FontSize = 28;
            lOpenFileDialog.FontWeight = System.Windows.FontWeights.Bold;
            lModel.StartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            lModel.StartupRootObject = nqNavigationObject.Worklist;
            lModel.StartupDirectory =  @"$:\S2\S22\S221";

            // Show returns a nullable bool, and only true counts as a choice, so both false and
            // null lead to a null return.
            bool? lResult = lModel.Show();

            // The unmapped form of the selected path is returned rather than the path as shown in
            // the dialog.
            return (lResult == true) ? lModel.SelectedUnMappedFilePath : null;
        }


        public static string GetFileName(string initialDirectory, string defaultExt, string filter)
		{
			// Create OpenFileDialog
			Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();


			dlg.InitialDirectory = initialDirectory;
			dlg.DefaultExt = defaultExt;
			dlg.Filter = filter;

			Nullable<bool> result = dlg.ShowDialog();
			// A null result, where the dialog closed without a decision, is handled the same as a
			// cancel.
			if (result == true)
			{
				return dlg.FileName;
			}

			return null;
		}

		public static string GetSaveFileName(string defaultExt, string filter)
		{
			// Create SaveFileDialog
			Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
			dlg.DefaultExt = defaultExt;
			dlg.Filter = filter;
			// When the chosen file already exists, the user must confirm before the name is
			// returned.
			dlg.OverwritePrompt = true;

			Nullable<bool> result = dlg.ShowDialog();
			if (result == true)
			{
				return dlg.FileName;
			}
			return null;
		}
	}
}
