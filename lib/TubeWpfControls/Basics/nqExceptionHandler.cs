using System;
using System.Windows;
using TubeLog;

namespace TubeSystem
{
	public static class nqExceptionHandler
	{
		/// <summary>
		/// Logs the exception and shows it in a message box captioned with its source.
		/// </summary>
		public static void HandleException(string source, Exception ex)
		{
			nqLog.LogException(ex);
			MessageBox.Show(ex.Message, source, MessageBoxButton.OK, MessageBoxImage.Error);
		}
	}
}

namespace TubeWpfControls
{
	public static class nqTopMostMessageBox
	{
		/// <summary>
		/// A message box owned by a hidden topmost window, so that it stays on top.
		/// </summary>
		public static MessageBoxResult Show(string text)
		{
			Window owner = new Window { Topmost = true, ShowInTaskbar = false, WindowStyle = WindowStyle.None, Width = 0, Height = 0, Left = -100, Top = -100 };
			owner.Show();
			try
			{
				return MessageBox.Show(owner, text);
			}
			finally
			{
				owner.Close();
			}
		}
	}
}
