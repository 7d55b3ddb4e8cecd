using System;
using TubeSystem.Objects;

namespace TubeSystem.Workflow.DirectoryQueues
{
	public class QueueInfo
	{
		public int Enqueued;
	}

	/// <summary>
	/// A folder of &lt;RelativeDirectory&gt;.item files, oldest first, watched for changes.
	/// </summary>
	public class WatchingDirectoryQueue<T> where T : RollTicket
	{
		public event Action<int> FileWatcherEvent;

		public readonly string Path;

		public WatchingDirectoryQueue(string path)
		{
			Path = path;
		}

		public void Enqueue(T item)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public void Dequeue(T item)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public T Peek()
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public T this[string name]
		{
			get
			{
				throw new NotImplementedException("Workflow files, defect file and roll queues");
			}
		}

		public QueueInfo GetQueueInfo()
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}

	/// <summary>
	/// The roll ticket queues under Queues in the process data folder.
	/// </summary>
	public class PressRollTicketQueues
	{
		public readonly WatchingDirectoryQueue<RollTicket> Input;
		public readonly WatchingDirectoryQueue<RollTicket> Production;
		public readonly WatchingDirectoryQueue<RollTicket> Sealed;
		public readonly WatchingDirectoryQueue<RollTicket> Skipped;
		public readonly WatchingDirectoryQueue<RollTicket> Deleted;

		public PressRollTicketQueues(string pathProcessData)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public RollTicket GetCurrentProductionRoll(string name)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}
