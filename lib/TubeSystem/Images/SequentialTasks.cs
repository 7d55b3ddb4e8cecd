using System;
using System.Collections.Concurrent;
using System.Threading;
using Native;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;

namespace TubeBase
{
	public static class SequentialTasks
	{
		public static readonly BlockingCollection<SequentialTask> ConcurrentTasksQLink = new BlockingCollection<SequentialTask>();
	}

	public enum SequentialTaskType
	{
		Break,
		ShowDefectImage
	}

	public abstract class SequentialTask
	{
		public abstract SequentialTaskType TaskType { get; }
	}

	/// <summary>
	/// Wakes the consumer of the task queue.
	/// </summary>
	public class BreakTask : SequentialTask
	{
		public override SequentialTaskType TaskType => SequentialTaskType.Break;
	}

	public class ShowDefectImageTask : SequentialTask
	{
		public uint WasteMask;
		public RollTicket RollTicket;

		public override SequentialTaskType TaskType => SequentialTaskType.ShowDefectImage;
	}

	/// <summary>
	/// The lanes covered by waste at a defect, and the lanes across a repeat, to shade the image.
	/// </summary>
	public class WasteInfo
	{
		public uint WasteMask;
		public int? RepeatConfig;
	}

	public class DefectImageBuffers
	{
		public readonly ExclusiveNativeBuffer Mask;
		public readonly ExclusiveNativeBuffer Defect;
		public readonly ExclusiveNativeBuffer Reference;

		public DefectImageBuffers(ExclusiveNativeBuffer mask, ExclusiveNativeBuffer defect, ExclusiveNativeBuffer reference)
		{
			Mask = mask;
			Defect = defect;
			Reference = reference;
		}
	}

	/// <summary>
	/// A worker thread that reads the selected entry of the defect file and queues it for display.
	/// </summary>
	public class nQLinkDynamicRollMapProcessingClass : IDisposable
	{
		private readonly object sync = new object();
		private readonly DefectImageBuffers buffers;
		private bool convertMaskToBgra;
		private readonly Thread thread;
		private nqDefectFile defectFile;
		private RollTicket ticket;
		private int? selectedDefectIndex;
		private uint selectedWasteMask;
		private bool finish;

		/// <summary>
		/// convertMaskToBgra is true online, where the window copies the current entry into the
		/// buffers itself; otherwise the worker copies it.
		/// </summary>
		public nQLinkDynamicRollMapProcessingClass(DefectImageBuffers buffers, RollTicket ticket, nqDefectFile defectFile, bool convertMaskToBgra)
		{
			this.buffers = buffers;
			this.ticket = ticket;
			this.defectFile = defectFile;
			this.convertMaskToBgra = convertMaskToBgra;
			thread = new Thread(Run)
			{
				Name = "Roll Map Processing Thread",
				IsBackground = true
			};
			thread.Start();
		}

		public ThreadState? ThreadState => thread?.ThreadState;

		/// <summary>
		/// Hands the selection to the worker; only the latest one waiting is processed.
		/// </summary>
		public void SelectStorageIndicies(int defectStorageIndex, int eventStorageIndex, uint wasteMask)
		{
			lock (sync)
			{
				selectedDefectIndex = defectStorageIndex;
				selectedWasteMask = wasteMask;
				Monitor.Pulse(sync);
			}
		}

		public void SetDefectFile(nqDefectFile defectFile, RollTicket ticket, bool convertMaskToBgra)
		{
			lock (sync)
			{
				this.defectFile = defectFile;
				this.ticket = ticket;
				this.convertMaskToBgra = convertMaskToBgra;
			}
		}

		public void Dispose()
		{
			lock (sync)
			{
				finish = true;
				Monitor.Pulse(sync);
			}
			thread.Join();
		}

		private void Run()
		{
			while (true)
			{
				int index;
				uint wasteMask;
				nqDefectFile file;
				RollTicket rollTicket;
				bool copyEntry;
				lock (sync)
				{
					while (!finish && !selectedDefectIndex.HasValue)
					{
						Monitor.Wait(sync);
					}
					if (finish)
					{
						return;
					}
					index = selectedDefectIndex.Value;
					selectedDefectIndex = null;
					wasteMask = selectedWasteMask;
					file = defectFile;
					rollTicket = ticket;
					copyEntry = !convertMaskToBgra;
				}
				if (file == null)
				{
					continue;
				}
				try
				{
					nqDefectFileEntry entry = file.ReadEntry(index);
					if (copyEntry)
					{
						nqExclusiveNativeBufferFileExtension.AsDefectImageToBuffer(entry, buffers.Defect);
						nqExclusiveNativeBufferFileExtension.AsDefectMaskToByteBuffer(entry, buffers.Mask);
						nqExclusiveNativeBufferFileExtension.AsReferenceImageToBuffer(entry, buffers.Reference);
					}
					SequentialTasks.ConcurrentTasksQLink.Add(new ShowDefectImageTask { WasteMask = wasteMask, RollTicket = rollTicket });
				}
				catch (Exception ex)
				{
					// A selection that cannot be read is logged; the worker waits for the next one.
					TubeLog.nqLog.LogException(ex);
				}
			}
		}
	}
}
