using System;
using System.IO;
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

		private const int HeaderSize = 16;
		private const int EntryHeadSize = 20;
		private readonly FileStream stream;
		private readonly BinaryReader reader;
		private readonly BinaryWriter writer;

		private long EntrySize => EntryHeadSize + 9L * ImageWidth * ImageHeight;

		public nqDefectFile(string directory, string name, bool readOnly) : this(directory, name, readOnly ? nqDefectFileMode.OpenReadOnly : nqDefectFileMode.OpenOrCreate)
		{
		}

		/// <summary>
		/// Readers share the file for writing, so a file that the server is still recording can be read;
		/// a writer shares it for reading only.
		/// </summary>
		protected nqDefectFile(string directory, string name, nqDefectFileMode mode)
		{
			Mode = mode;
			string path = Path.Combine(directory, name + ".ndf");
			stream = mode == nqDefectFileMode.OpenOrCreate
				? new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 1)
				: new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
			reader = new BinaryReader(stream);
			if (mode == nqDefectFileMode.OpenOrCreate)
			{
				writer = new BinaryWriter(stream);
			}
			ReadOrWriteHeader();
		}

		/// <summary>
		/// Creates the file with its header, or opens it when it exists, for appending.
		/// </summary>
		public nqDefectFile(string directory, string name, uint numberOfChannels, uint numberOfActiveLanes, int imageWidth, int imageHeight)
		{
			Mode = nqDefectFileMode.OpenOrCreate;
			NumberOfChannels = numberOfChannels;
			NumberOfActiveLanes = numberOfActiveLanes;
			ImageWidth = imageWidth;
			ImageHeight = imageHeight;
			stream = new FileStream(Path.Combine(directory, name + ".ndf"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 1);
			reader = new BinaryReader(stream);
			writer = new BinaryWriter(stream);
			ReadOrWriteHeader();
		}

		private void ReadOrWriteHeader()
		{
			if (writer != null && stream.Length == 0)
			{
				writer.Write(NumberOfChannels);
				writer.Write(NumberOfActiveLanes);
				writer.Write(ImageWidth);
				writer.Write(ImageHeight);
				stream.Flush();
				return;
			}
			NumberOfChannels = reader.ReadUInt32();
			NumberOfActiveLanes = reader.ReadUInt32();
			ImageWidth = reader.ReadInt32();
			ImageHeight = reader.ReadInt32();
		}

		/// <summary>
		/// The complete entries in the file now (a shared reader sees those appended later).
		/// </summary>
		public int EntryCount => (int)((stream.Length - HeaderSize) / EntrySize);

		public nqDefectFileEntry ReadEntry(int index)
		{
			CurrentEntry = ReadEntry(index, true);
			return CurrentEntry;
		}

		/// <summary>
		/// Reads an entry, with its images or only its repeat, position and lane.
		/// </summary>
		internal nqDefectFileEntry ReadEntry(int index, bool images)
		{
			stream.Position = HeaderSize + index * EntrySize;
			nqDefectFileEntry entry = new nqDefectFileEntry { CurrentRepeatNumber = reader.ReadUInt64(), Position = reader.ReadDouble(), Lane = reader.ReadInt32(), ImageWidth = ImageWidth, ImageHeight = ImageHeight };
			if (images)
			{
				int pixels = ImageWidth * ImageHeight;
				entry.DefectImage = reader.ReadBytes(pixels * 4);
				entry.MaskImage = reader.ReadBytes(pixels);
				entry.ReferenceImage = reader.ReadBytes(pixels * 4);
			}
			return entry;
		}

		/// <summary>
		/// Writes the entry at the end of the file and returns its index (the storage index).
		/// </summary>
		public int AppendEntry(nqDefectFileEntry entry)
		{
			int index = EntryCount;
			int pixels = ImageWidth * ImageHeight;
			stream.Position = HeaderSize + index * EntrySize;
			writer.Write(entry.CurrentRepeatNumber);
			writer.Write(entry.Position);
			writer.Write(entry.Lane);
			writer.Write(entry.DefectImage, 0, pixels * 4);
			writer.Write(entry.MaskImage, 0, pixels);
			writer.Write(entry.ReferenceImage, 0, pixels * 4);
			stream.Flush();
			return index;
		}

		public void Dispose()
		{
			stream.Dispose();
		}
	}
}

namespace TubeBase.RollMapOffline
{
	public static class nqRollMapOffline
	{
		/// <summary>
		/// Fills defectsData's defects (index = lane) from the file's entries; the storage index is the entry index.
		/// </summary>
		public static void ParseRollMap(nqDefectFile file, DefectsData defectsData)
		{
			ParseRollMapAndSkipWorkflowData(file, defectsData, null);
		}

		/// <summary>
		/// As ParseRollMap, leaving out the defects that skipWorkflowData has accepted (same lane and position).
		/// </summary>
		public static void ParseRollMapAndSkipWorkflowData(nqDefectFile file, DefectsData defectsData, DefectWorkflowData skipWorkflowData)
		{
			foreach (nqListLaneError list in defectsData.Defects)
			{
				list.Clear();
			}
			defectsData.Minimum = 0.0;
			defectsData.Maximum = 0.0;
			for (int index = 0, count = file.EntryCount; index < count; index++)
			{
				nqDefectFileEntry entry = file.ReadEntry(index, false);
				defectsData.Maximum = Math.Max(defectsData.Maximum, entry.Position);
				if (skipWorkflowData == null || !skipWorkflowData.AcceptedDefects[entry.Lane].Exists(a => a.DefectPosition == entry.Position))
				{
					defectsData.Defects[entry.Lane].Add(new LaneError { Lane = entry.Lane, DefectPosition = entry.Position, DefectStorageIndex = index });
				}
			}
			defectsData.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
		}
	}
}
