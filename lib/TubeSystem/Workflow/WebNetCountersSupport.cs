/*
 * Computes, for one roll, how many labels the user waste zones cost against how many accepted
 * defects saved, and carries the roll's name, number and order id to the server as a data
 * contract. The description is set first through SetRollDescription, which can also zero the
 * counters. calculateNetCounters then refills every counter from the zones and defect lists in
 * DefectsData. JobInfo is a plain holder whose production state changes only through
 * SetProductionState.
 */
using System;
using System.Runtime.Serialization;
using TubeSystem.Objects;
using TubeSystem.StateManager.Production;

namespace TubeSystem.Workflow.NetCounters
{
	/// <summary>
	/// The net counters of a roll, in labels (one lane of one repeat); sent to the server.
	/// </summary>
	[DataContract]
	public class WebNetCountersSupport
	{
		[DataMember] public string ProductName;
		[DataMember] public int RollNumber;
		[DataMember] public Guid OrderGuid;
		[DataMember] public double ZonesSpaceInLabels;
		[DataMember] public int NotAcceptedTotalDefectsCount;
		[DataMember] public int AcceptedLabelsCount;
		[DataMember] public double LostLabelsInUserWasteZones;
		[DataMember] public int WonLabelsByAcceptedErrorCount;
		[DataMember] public double TotalDifference;
		[DataMember] public double TotalDifferenceExclSingleAccepted;

		/// <summary>
		/// Counts in labels; a defect lies inside a zone when GetWasteMask of its position has its lane.
		/// </summary>
		public void calculateNetCounters(DefectsData defectsData, int activeLanes)
		{
			ZonesSpaceInLabels = 0.0;
			foreach (nqUserWasteZone zone in defectsData.Workflow.UserWasteZoneCollection)
			{
				// A web zone spans every active lane; a lane zone spans LaneStart..LaneStop
				// inclusive. For example, Start 100, Stop 110 over lanes 2..3 gives 10 × 2 = 20
				// labels, and the same zone as a web zone with 4 active lanes gives 40.
				ZonesSpaceInLabels += (zone.Stop - zone.Start) * (zone.IsWebZone ? activeLanes : zone.LaneStop - zone.LaneStart + 1);
			}
			NotAcceptedTotalDefectsCount = 0;
			AcceptedLabelsCount = 0;
			WonLabelsByAcceptedErrorCount = 0;
			// The lanes walked here are all DefectsData.Channels, not just the active ones;
			// activeLanes only sizes web zones above.
			for (int lane = 0; lane < DefectsData.Channels; lane++)
			{
				foreach (LaneError error in defectsData.Defects[lane])
				{
					NotAcceptedTotalDefectsCount += IsInZone(defectsData, error) ? 1 : 0;
				}
				foreach (LaneError error in defectsData.Workflow.AcceptedDefects[lane])
				{
					if (IsInZone(defectsData, error))
					{
						AcceptedLabelsCount++;
					}
					else
					{
						WonLabelsByAcceptedErrorCount++;
					}
				}
			}
			// For example, 20 zone labels holding 3 unaccepted defects gives 17 lost labels. With
			// 5 accepted defects outside any zone, TotalDifference = 5 − 17 = −12, and
			// TotalDifferenceExclSingleAccepted = −17.
			LostLabelsInUserWasteZones = ZonesSpaceInLabels - NotAcceptedTotalDefectsCount;
			TotalDifference = WonLabelsByAcceptedErrorCount - LostLabelsInUserWasteZones;
			TotalDifferenceExclSingleAccepted = -LostLabelsInUserWasteZones;
		}

		private static bool IsInZone(DefectsData defectsData, LaneError error)
		{
			// The mask has one bit per lane, so lane 3 tests bit value 8.
			return (defectsData.GetWasteMask(error.DefectPosition) & (1u << error.Lane)) != 0;
		}

		public void SetRollDescription(RollTicket roll, bool resetNetCounters)
		{
			SetRollDescription(roll.ProductName, roll.RollNumber, new Guid(roll.RollId), resetNetCounters);
		}

		public void SetRollDescription(string productName, int rollNumber, Guid orderGuid, bool resetNetCounters)
		{
			ProductName = productName;
			RollNumber = rollNumber;
			OrderGuid = orderGuid;
			// With false, the previous roll's counters are kept alongside the new description
			// until calculateNetCounters runs.
			if (resetNetCounters)
			{
				ZonesSpaceInLabels = 0.0;
				NotAcceptedTotalDefectsCount = 0;
				AcceptedLabelsCount = 0;
				LostLabelsInUserWasteZones = 0.0;
				WonLabelsByAcceptedErrorCount = 0;
				TotalDifference = 0.0;
				TotalDifferenceExclSingleAccepted = 0.0;
			}
		}
	}
}

namespace TubeSystem.Workflow
{
	/// <summary>
	/// What the editor knows of the job that the inspection server runs.
	/// </summary>
	public class JobInfo
	{
		public string Operator;
		public string ProductName;
		public int RollNumber;
		public string MachineSerialNumber;
		public ProductionStateId ProductionState { get; private set; }

		public void SetProductionState(ProductionStateId state)
		{
			ProductionState = state;
		}
	}
}
