using System.IO;
using TubeStorage.Binary;
using TubeStorage.Persistence;

namespace TubeSystem.Objects
{
	public partial class DefectsData
	{
		/// <summary>
		/// Writes the track events (the .tbp file beside a roll's defect file).
		/// </summary>
		void IBinaryAccess.BinaryWrite(BinaryTypeIO io, BinaryWriter writer)
		{
			BinaryTypeIO.WriteLaneErrors(writer, TrackEvents);
		}

		void IBinaryAccess.BinaryRead(BinaryTypeIO io, BinaryReader reader, int version)
		{
			BinaryTypeIO.ReadLaneErrors(reader, TrackEvents);
		}
	}
}
