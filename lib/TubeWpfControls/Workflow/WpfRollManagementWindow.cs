using System;
using System.Windows;
using TubeSystem.Objects;
using TubeSystem.Workflow.DirectoryQueues;

namespace TubeWpfControls.Workflow
{
	/// <summary>
	/// Lists the roll tickets of the queues; its buttons load, seal, skip or discard a roll, or go online.
	/// </summary>
	public class WpfRollManagementWindow : Window
	{
		public event Action<RollTicket, bool> LoadRoll;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> SealRollEvent;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> SkipRollEvent;
		public event Action<WatchingDirectoryQueue<RollTicket>, RollTicket> GarbageRollEvent;

		public WpfRollManagementWindow(PressRollTicketQueues queues)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}
}
