/*
 * Saves and restores a workflow's accepted defects, user waste zones, user ignore zones and lane
 * states as one binary record. BinaryRead has to consume the fields in exactly the order
 * BinaryWrite emits them. The zone lists carry a count prefix, but the lane states do not.
 */
using System.IO;
using TubeStorage.Binary;
using TubeStorage.Persistence;

namespace TubeSystem.Objects.Workflow
{
	public partial class DefectWorkflowData
	{
		/// <summary>
		/// Writes the accepted defects, the waste zones, the ignore zones and the lane states.
		/// </summary>
		void IBinaryAccess.BinaryWrite(BinaryTypeIO io, BinaryWriter writer)
		{
			BinaryTypeIO.WriteLaneErrors(writer, AcceptedDefects);
			// The count prefix tells BinaryRead how many records to loop over. For example, two
			// zones write 2, then two records of bool, double, double, int, int.
			writer.Write(UserWasteZoneCollection.Count);
			foreach (nqUserWasteZone zone in UserWasteZoneCollection)
			{
				writer.Write(zone.IsWebZone);
				writer.Write(zone.Start);
				writer.Write(zone.Stop);
				writer.Write(zone.LaneStart);
				writer.Write(zone.LaneStop);
			}
			writer.Write(UserIgnoreZoneCollection.Count);
			foreach (nqUserIgnoreZone zone in UserIgnoreZoneCollection)
			{
				writer.Write(zone.Start);
				writer.Write(zone.Stop);
				writer.Write(zone.LaneStart);
				writer.Write(zone.LaneStop);
			}
			// No count is written here, and BinaryRead reads one int per element of its own
			// UserLaneState array. Writer and reader therefore need arrays of the same length.
			foreach (nqLaneState state in UserLaneState)
			{
				writer.Write((int)state);
			}
		}

		void IBinaryAccess.BinaryRead(BinaryTypeIO io, BinaryReader reader, int version)
		{
			BinaryTypeIO.ReadLaneErrors(reader, AcceptedDefects);
			// Clearing first makes a read replace the zones already held instead of appending to
			// them.
			UserWasteZoneCollection.Clear();
			// A count of zero or less reads no zone records.
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				// Object initializer assignments run in textual order, so the reads follow the
				// write order IsWebZone, Start, Stop, LaneStart, LaneStop.
				UserWasteZoneCollection.Add(new nqUserWasteZone { IsWebZone = reader.ReadBoolean(), Start = reader.ReadDouble(), Stop = reader.ReadDouble(), LaneStart = reader.ReadInt32(), LaneStop = reader.ReadInt32() });
			}
			UserIgnoreZoneCollection.Clear();
			for (int n = reader.ReadInt32(); n > 0; n--)
			{
				UserIgnoreZoneCollection.Add(new nqUserIgnoreZone { Start = reader.ReadDouble(), Stop = reader.ReadDouble(), LaneStart = reader.ReadInt32(), LaneStop = reader.ReadInt32() });
			}
			for (int i = 0; i < UserLaneState.Length; i++)
			{
				UserLaneState[i] = (nqLaneState)reader.ReadInt32();
			}
		}
	}
}
