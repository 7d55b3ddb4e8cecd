using System;
using TubeSystem.Objects;
using TubeSystem.Objects.Workflow;
using TubeRecorder.DefectFile;

namespace TubeRecorder.DefectFile
{
	/// <summary>
	/// One entry of a defect file: the repeat, position and lane of a defect with its images.
	/// </summary>
	public class nqDefectFileEntry
	{
		public ulong CurrentRepeatNumber;
		public double Position;
		public int Lane;
		public int ImageWidth;
		public int ImageHeight;
		/// <summary>BGR32, ImageWidth x ImageHeight x 4 bytes.</summary>
		public byte[] DefectImage;
		/// <summary>8 bit, 255 on defect pixels.</summary>
		public byte[] MaskImage;
		/// <summary>BGR32.</summary>
		public byte[] ReferenceImage;
	}

	/// <summary>
	/// The binary file &lt;name&gt;.ndf in a roll's directory: a header and one fixed-size entry per
	/// defect; an entry's index is the defect's storage index.
	/// </summary>
	public class nqDefectFile : IDisposable
	{
		public enum nqDefectFileMode
		{
			OpenReadOnly,
			OpenOrCreate,
			OpenOrCreateReadOnly_Shared
		}

		public nqDefectFileMode Mode { get; protected set; }
		public uint NumberOfChannels { get; protected set; }
		public uint NumberOfActiveLanes { get; protected set; }
		public int ImageWidth { get; protected set; }
		public int ImageHeight { get; protected set; }
		public nqDefectFileEntry CurrentEntry { get; protected set; }

		public nqDefectFile(string directory, string name, bool readOnly) : this(directory, name, readOnly ? nqDefectFileMode.OpenReadOnly : nqDefectFileMode.OpenOrCreate)
		{
		}

		protected nqDefectFile(string directory, string name, nqDefectFileMode mode)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		/// <summary>
		/// Creates the file with its header, or opens it when it exists, for appending.
		/// </summary>
		public nqDefectFile(string directory, string name, uint numberOfChannels, uint numberOfActiveLanes, int imageWidth, int imageHeight)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public int EntryCount
		{
			get
			{
				throw new NotImplementedException("Workflow files, defect file and roll queues");
			}
		}

		public nqDefectFileEntry ReadEntry(int index)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		/// <summary>
		/// Writes the entry at the end of the file and returns its index (the storage index).
		/// </summary>
		public int AppendEntry(nqDefectFileEntry entry)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public void Dispose()
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}

namespace TubeBase.RollMapOffline
{
	public static class nqRollMapOffline
	{
		public static void ParseRollMap(nqDefectFile file, DefectsData defectsData)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public static void ParseRollMapAndSkipWorkflowData(nqDefectFile file, DefectsData defectsData, DefectWorkflowData skipWorkflowData)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}
