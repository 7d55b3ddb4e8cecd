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
		public nQLinkDynamicRollMapProcessingClass(DefectImageBuffers buffers, RollTicket ticket, nqDefectFile defectFile, bool convertMaskToBgra)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public ThreadState? ThreadState
		{
			get
			{
				throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
			}
		}

		public void SelectStorageIndicies(int defectStorageIndex, int eventStorageIndex, uint wasteMask)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public void SetDefectFile(nqDefectFile defectFile, RollTicket ticket)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public void Dispose()
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}
	}
}
