using System;
using RemotableObjects.WcfService.Interface;
using TubeContracts.Rollmap;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.NetCounters;

namespace RemotableObjects.WcfClient
{
	/// <summary>
	/// The live roll's defects, filled from the server's data service.
	/// </summary>
	public class nqWcfDefectsData : DefectsData
	{
		public nqWcfDefectsData(IWcfDataService channel, nqDefectPresentersRegistrar defectRegistrar, nqBookmarksPresentersRegistrar bookmarksRegistrar) : base(defectRegistrar, bookmarksRegistrar)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void GetAllMachineCountersAndMasks(out bool autoLoadMask, out ProductionStateId stateId, out int clearCounter, out double position, out int repeatCounterTotal, out int labelCounterTotal, out int goodLabelCounterTotal, out int defectiveLabelCounterTotal, out int goodRepeatCounterTotal, out int defectiveRepeatCounterTotal, out uint wasteZonesFront, out uint wasteZonesBack, out uint enabledLaneMask, out uint groupLaneMask1left)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void UpdateAllDataOpt(uint wasteZonesFront, uint wasteZonesBack, uint enabledLaneMask, uint groupLaneMask1left, bool autoLoadMask)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void LivePositionSetToMaximum(double position, int repeatCounterTotal)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}

	/// <summary>
	/// The live roll's defect file, opened shared read-only.
	/// </summary>
	public class nqWcfDefectFile : nqDefectFile
	{
		public nqWcfDefectFile(IWcfFileService channel, uint channels, uint bytesPerPixel, string path, string name, uint capacity) : base(path, name, nqDefectFileMode.OpenOrCreateReadOnly_Shared)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}

	public class nqWcfConfigInfo
	{
		public nqWcfConfigInfo(IWcfConfigService channel)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void GetStaticSizes(out int maxNumberOfReferenceImagesPerRoll, out int maxNumberOfImagesPerLane, out int maximumNumberOfRepeatsPerRoll, out int currentImagesPerLane)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}

	public class nqWcfRollHistory
	{
		public nqWcfRollHistory(IWcfRollHistoryService channel, int maximumNumberOfRepeatsPerRoll, int maxNumberOfReferenceImagesPerRoll)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}

	public class nqWcfJob
	{
		public nqWcfJob(IWcfJobService channel)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void GetAllData(out ProductionStateId state, out string machineSerialNumber, out int activeLanes, out string oper, out string orderRelativeDirectory, out string orderAbsoluteDirectory, out Guid orderGuid, out string productName, out string currentJobDirectory, out int rollCounter)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}

	public class nqWcfWorkflow
	{
		public nqWcfWorkflow(IWcfWorkflowService channel)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}

		public void UpdateNetCounters(WebNetCountersSupport netCounters)
		{
			throw new NotImplementedException("Online mode: WCF client and the stand-in inspection server");
		}
	}
}
