using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using TubeSystem.Objects;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.NetCounters;

namespace RemotableObjects.WcfService.Interface
{
	// Each service is a plain contract that the server implements; the interface that the editor
	// names adds IClientChannel for the channel that ChannelFactory creates.

	/// <summary>
	/// The machine's counters and masks at one moment.
	/// </summary>
	[DataContract]
	public class nqWcfMachineCounters
	{
		[DataMember] public bool AutoLoadMask;
		[DataMember] public ProductionStateId StateId;
		[DataMember] public int ClearCounter;
		[DataMember] public double Position;
		[DataMember] public int RepeatCounterTotal;
		[DataMember] public int LabelCounterTotal;
		[DataMember] public int GoodLabelCounterTotal;
		[DataMember] public int DefectiveLabelCounterTotal;
		[DataMember] public int GoodRepeatCounterTotal;
		[DataMember] public int DefectiveRepeatCounterTotal;
		[DataMember] public uint WasteZonesFront;
		[DataMember] public uint WasteZonesBack;
		[DataMember] public uint EnabledLaneMask;
		[DataMember] public uint GroupLaneMask1left;
	}

	/// <summary>
	/// A defect (Track = lane) or a track event recorded by the server.
	/// </summary>
	[DataContract]
	public class nqWcfLaneRecord
	{
		[DataMember] public int Track;
		[DataMember] public double Position;
		[DataMember] public int DefectStorageIndex;
		[DataMember] public int EventStorageIndex;
	}

	/// <summary>
	/// The defects and track events recorded after the given counts, with the counts the server has in all.
	/// </summary>
	[DataContract]
	public class nqWcfRecordedData
	{
		[DataMember] public int DefectCount;
		[DataMember] public int TrackEventCount;
		[DataMember] public nqWcfLaneRecord[] Defects;
		[DataMember] public nqWcfLaneRecord[] TrackEvents;
	}

	[DataContract]
	public class nqWcfJobData
	{
		[DataMember] public ProductionStateId State;
		[DataMember] public string MachineSerialNumber;
		[DataMember] public int ActiveLanes;
		[DataMember] public string Operator;
		[DataMember] public string OrderRelativeDirectory;
		[DataMember] public string OrderAbsoluteDirectory;
		[DataMember] public Guid OrderGuid;
		[DataMember] public string ProductName;
		[DataMember] public string CurrentJobDirectory;
		[DataMember] public int RollCounter;
	}

	[ServiceContract]
	public interface IWcfDataContract
	{
		[OperationContract]
		nqWcfMachineCounters GetAllMachineCountersAndMasks();

		[OperationContract]
		nqWcfRecordedData GetRecordedAfter(int defectCount, int trackEventCount);
	}

	public interface IWcfDataService : IWcfDataContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfConfigContract
	{
		/// <summary>
		/// MaxNumberOfReferenceImagesPerRoll, MaxNumberOfImagesPerLane, MaximumNumberOfRepeatsPerRoll, CurrentImagesPerLane.
		/// </summary>
		[OperationContract]
		int[] GetStaticSizes();
	}

	public interface IWcfConfigService : IWcfConfigContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfFileContract
	{
		string FilePath { [OperationContract] get; }

		string FileName { [OperationContract] get; }
	}

	public interface IWcfFileService : IWcfFileContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfRollHistoryContract
	{
		[OperationContract]
		RollTicket[] GetFinishedRolls();
	}

	public interface IWcfRollHistoryService : IWcfRollHistoryContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfJobContract
	{
		[OperationContract]
		nqWcfJobData GetAllData();
	}

	public interface IWcfJobService : IWcfJobContract, IClientChannel
	{
	}

	[ServiceContract]
	public interface IWcfWorkflowContract
	{
		[OperationContract]
		void UpdateNetCounters(WebNetCountersSupport netCounters);
	}

	public interface IWcfWorkflowService : IWcfWorkflowContract, IClientChannel
	{
	}
}
