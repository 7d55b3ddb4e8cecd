using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TubeStorage.Xml;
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
		private readonly FileSystemWatcher watcher;

		/// <summary>
		/// Creates the folder when missing and raises FileWatcherEvent (the folder path's hash) on each change of an item file.
		/// </summary>
		public WatchingDirectoryQueue(string path)
		{
			Path = path;
			Directory.CreateDirectory(path);
			watcher = new FileSystemWatcher(path, "*.item");
			watcher.Created += OnChanged;
			watcher.Changed += OnChanged;
			watcher.Deleted += OnChanged;
			watcher.Renamed += OnChanged;
			watcher.EnableRaisingEvents = true;
		}

		private void OnChanged(object sender, FileSystemEventArgs e)
		{
			FileWatcherEvent?.Invoke(Path.GetHashCode());
		}

		private string ItemPath(string name)
		{
			return System.IO.Path.Combine(Path, name + ".item");
		}

		public void Enqueue(T item)
		{
			CustomXmlSerializer.SerializeToFile(item, ItemPath(item.RelativeDirectory), TubeXmlSerializeType.ToFile, "RollTicket", nqTubeScanVersion.TubeScanAssemblyVersion, FileOptions.WriteThrough);
		}

		public void Dequeue(T item)
		{
			File.Delete(ItemPath(item.RelativeDirectory));
		}

		/// <summary>
		/// The oldest item (by file write time, then name), or null when the queue is empty.
		/// </summary>
		public T Peek()
		{
			return Items.FirstOrDefault();
		}

		/// <summary>
		/// Every item, oldest first.
		/// </summary>
		public IEnumerable<T> Items => Directory.GetFiles(Path, "*.item").OrderBy(File.GetLastWriteTimeUtc).ThenBy(f => f, StringComparer.Ordinal)
			.Select(f => CustomXmlDeserializer.DeserializeTypeFile<T>(f, TubeXmlDeserializeType.FromItemFile));

		/// <summary>
		/// The item of that name, or null.
		/// </summary>
		public T this[string name]
		{
			get
			{
				string path = ItemPath(name);
				return File.Exists(path) ? CustomXmlDeserializer.DeserializeTypeFile<T>(path, TubeXmlDeserializeType.FromItemFile) : null;
			}
		}

		public QueueInfo GetQueueInfo()
		{
			return new QueueInfo { Enqueued = Directory.GetFiles(Path, "*.item").Length };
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
			string queues = Path.Combine(pathProcessData, "Queues");
			Input = new WatchingDirectoryQueue<RollTicket>(Path.Combine(queues, "Input"));
			Production = new WatchingDirectoryQueue<RollTicket>(Path.Combine(queues, "Production"));
			Sealed = new WatchingDirectoryQueue<RollTicket>(Path.Combine(queues, "Sealed"));
			Skipped = new WatchingDirectoryQueue<RollTicket>(Path.Combine(queues, "Skipped"));
			Deleted = new WatchingDirectoryQueue<RollTicket>(Path.Combine(queues, "Deleted"));
		}

		public RollTicket GetCurrentProductionRoll(string name)
		{
			return Production[name];
		}
	}
}
