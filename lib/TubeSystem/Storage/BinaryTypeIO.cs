using System;
using System.IO;
using TubeStorage.Persistence;
using TubeSystem;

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

		public void WriteStart(BinaryWriter writer)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public void ReadStart(BinaryReader reader)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public void BinaryWrite(BinaryWriter writer, IBinaryAccess value)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}

		public dynamic BinaryRead(BinaryReader reader)
		{
			throw new NotImplementedException("Workflow files, defect file and roll queues");
		}
	}
}
