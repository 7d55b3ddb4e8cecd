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

		public void calculateNetCounters(DefectsData defectsData, int activeLanes)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void SetRollDescription(RollTicket roll, bool resetNetCounters)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void SetRollDescription(string productName, int rollNumber, Guid orderGuid, bool resetNetCounters)
		{
			throw new NotImplementedException("Roll data and workflow rules");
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
