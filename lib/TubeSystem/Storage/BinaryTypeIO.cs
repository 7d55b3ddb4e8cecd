using System;
using System.IO;
using TubeStorage.Persistence;
using TubeSystem;
using TubeSystem.Objects;

namespace TubeStorage.Persistence
{
	/// <summary>
	/// A class that writes and reads itself through BinaryTypeIO.
	/// </summary>
	public interface IBinaryAccess
	{
		void BinaryWrite(TubeStorage.Binary.BinaryTypeIO io, BinaryWriter writer);

		void BinaryRead(TubeStorage.Binary.BinaryTypeIO io, BinaryReader reader, int version);
	}
}

namespace TubeStorage.Binary
{
	/// <summary>
	/// Writes and reads IBinaryAccess values behind a header, each preceded by its type id.
	/// </summary>
	public class BinaryTypeIO
	{
		private readonly nqRegisterKnownBinaryTubeScanTypes registry;

		public BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes registry)
		{
			this.registry = registry;
		}

		private const int Magic = 0x4F494254; // "TBIO"
		private const int CurrentVersion = 1;

		/// <summary>
		/// The version read by ReadStart; passed to each value's BinaryRead.
		/// </summary>
		public int Version { get; private set; } = CurrentVersion;

		public void WriteStart(BinaryWriter writer)
		{
			writer.Write(Magic);
			writer.Write(CurrentVersion);
		}

		public void ReadStart(BinaryReader reader)
		{
			if (reader.ReadInt32() != Magic)
			{
				throw new InvalidDataException("Not a binary type file.");
			}
			Version = reader.ReadInt32();
		}

		public void BinaryWrite(BinaryWriter writer, IBinaryAccess value)
		{
			writer.Write(registry.GetTypeId(value.GetType()));
			value.BinaryWrite(this, writer);
		}

		public dynamic BinaryRead(BinaryReader reader)
		{
			Type type = registry.GetTypeById(reader.ReadInt32());
			IBinaryAccess value = (IBinaryAccess)(type == typeof(DefectsData) ? new DefectsData(null, null) : Activator.CreateInstance(type));
			value.BinaryRead(this, reader, Version);
			return value;
		}

		/// <summary>
		/// Writes lists of lane errors (one per lane or track): count, then lane, position and storage indices of each.
		/// </summary>
		internal static void WriteLaneErrors(BinaryWriter writer, nqListLaneError[] lists)
		{
			foreach (nqListLaneError list in lists)
			{
				writer.Write(list.Count);
				foreach (LaneError error in list)
				{
					writer.Write(error.Lane);
					writer.Write(error.DefectPosition);
					writer.Write(error.DefectStorageIndex);
					writer.Write(error.EventStorageIndex);
				}
			}
		}

		internal static void ReadLaneErrors(BinaryReader reader, nqListLaneError[] lists)
		{
			foreach (nqListLaneError list in lists)
			{
				list.Clear();
				for (int n = reader.ReadInt32(); n > 0; n--)
				{
					list.Add(new LaneError { Lane = reader.ReadInt32(), DefectPosition = reader.ReadDouble(), DefectStorageIndex = reader.ReadInt32(), EventStorageIndex = reader.ReadInt32() });
				}
			}
		}
	}
}
