using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TubeSystem.Objects;
using TubeSystem.Workflow.DirectoryQueues;

namespace TubeWpfControls.Workflow
{
	/// <summary>
	/// Lists the roll tickets of the queues; its buttons load, seal, skip or discard a roll, or go online.
	/// Closing only hides it, since the main window shows it again.
	/// </summary>
	public class WpfRollManagementWindow : Window
	{
		public event Action<RollTicket, bool> LoadRoll;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> SealRollEvent;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> SkipRollEvent;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> GarbageRollEvent;

		private readonly PressRollTicketQueues queues;
		private readonly WatchingDirectoryQueue<RollTicket>[] queueList;
		private readonly ComboBox queueBox = new ComboBox { ItemsSource = new[] { "Pending", "Production", "Sealed", "Skipped", "Deleted" }, SelectedIndex = 0, Margin = new Thickness(4) };
		private readonly ListBox ticketList = new ListBox { Margin = new Thickness(4) };

		public WpfRollManagementWindow(PressRollTicketQueues queues)
		{
			this.queues = queues;
			queueList = new[] { queues.Input, queues.Production, queues.Sealed, queues.Skipped, queues.Deleted };
			Title = "Roll management";
			Width = 700;
			Height = 500;
			StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			AddButton(buttons, "Load", () => Load(LoadRoll));
			AddButton(buttons, "Seal", () => Move(SealRollEvent));
			AddButton(buttons, "Skip", () => Move(SkipRollEvent));
			AddButton(buttons, "Discard", () => Move(GarbageRollEvent));
			AddButton(buttons, "Online", () => { Hide(); LoadRoll?.Invoke(null, false); });
			AddButton(buttons, "Close", Hide);
			DockPanel panel = new DockPanel();
			DockPanel.SetDock(queueBox, Dock.Top);
			DockPanel.SetDock(buttons, Dock.Bottom);
			panel.Children.Add(queueBox);
			panel.Children.Add(buttons);
			panel.Children.Add(ticketList);
			Content = panel;
			queueBox.SelectionChanged += (s, e) => Refresh();
			Activated += (s, e) => Refresh();
			foreach (WatchingDirectoryQueue<RollTicket> queue in queueList)
			{
				queue.FileWatcherEvent += hash => Dispatcher.BeginInvoke(new Action(Refresh));
			}
		}

		private WatchingDirectoryQueue<RollTicket> SelectedQueue => queueList[queueBox.SelectedIndex];

		private static void AddButton(Panel panel, string text, Action click)
		{
			Button button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(4) };
			button.Click += (s, e) => click();
			panel.Children.Add(button);
		}

		/// <summary>
		/// Loads the selected ticket (editable when it is pending) and hides the window.
		/// </summary>
		private void Load(Action<RollTicket, bool> load)
		{
			RollTicket ticket = ticketList.SelectedItem as RollTicket;
			if (ticket != null)
			{
				Hide();
				load?.Invoke(ticket, SelectedQueue == queues.Input);
			}
		}

		private void Move(Action<WatchingDirectoryQueue<RollTicket>, RollTicket> move)
		{
			RollTicket ticket = ticketList.SelectedItem as RollTicket;
			if (ticket != null)
			{
				move?.Invoke(SelectedQueue, ticket);
				Refresh();
			}
		}

		/// <summary>
		/// A ticket that the server is still writing cannot be read yet: the list stays as it was, and the
		/// watcher's next event refreshes again.
		/// </summary>
		private void Refresh()
		{
			try
			{
				ticketList.ItemsSource = SelectedQueue.Items.ToList();
			}
			catch (IOException)
			{
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			e.Cancel = true;
			Hide();
		}
	}
}
