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
		private readonly IWcfDataService channel;
		private int defectCount;
		private int trackEventCount;

		public nqWcfDefectsData(IWcfDataService channel, nqDefectPresentersRegistrar defectRegistrar, nqBookmarksPresentersRegistrar bookmarksRegistrar) : base(defectRegistrar, bookmarksRegistrar)
		{
			this.channel = channel;
		}

		public void GetAllMachineCountersAndMasks(out bool autoLoadMask, out ProductionStateId stateId, out int clearCounter, out double position, out int repeatCounterTotal, out int labelCounterTotal, out int goodLabelCounterTotal, out int defectiveLabelCounterTotal, out int goodRepeatCounterTotal, out int defectiveRepeatCounterTotal, out uint wasteZonesFront, out uint wasteZonesBack, out uint enabledLaneMask, out uint groupLaneMask1left)
		{
			nqWcfMachineCounters c = channel.GetAllMachineCountersAndMasks();
			autoLoadMask = c.AutoLoadMask;
			stateId = c.StateId;
			clearCounter = c.ClearCounter;
			position = c.Position;
			repeatCounterTotal = c.RepeatCounterTotal;
			labelCounterTotal = c.LabelCounterTotal;
			goodLabelCounterTotal = c.GoodLabelCounterTotal;
			defectiveLabelCounterTotal = c.DefectiveLabelCounterTotal;
			goodRepeatCounterTotal = c.GoodRepeatCounterTotal;
			defectiveRepeatCounterTotal = c.DefectiveRepeatCounterTotal;
			wasteZonesFront = c.WasteZonesFront;
			wasteZonesBack = c.WasteZonesBack;
			enabledLaneMask = c.EnabledLaneMask;
			groupLaneMask1left = c.GroupLaneMask1left;
		}

		/// <summary>
		/// Adds the defects and track events that the server recorded since the last call, leaving out the
		/// defects that a loaded workflow holds as accepted (same lane and position). When the server
		/// holds fewer than were added here, a new roll has started: everything is cleared and read again.
		/// </summary>
		public void UpdateAllDataOpt(uint wasteZonesFront, uint wasteZonesBack, uint enabledLaneMask, uint groupLaneMask1left, bool autoLoadMask)
		{
			nqWcfRecordedData data = channel.GetRecordedAfter(defectCount, trackEventCount);
			if (data.DefectCount < defectCount || data.TrackEventCount < trackEventCount)
			{
				Clear();
				defectCount = 0;
				trackEventCount = 0;
				data = channel.GetRecordedAfter(0, 0);
			}
			foreach (nqWcfLaneRecord defect in data.Defects)
			{
				if (!Workflow.AcceptedDefects[defect.Track].Exists(a => a.DefectPosition == defect.Position))
				{
					rmwAddLaneDefect(defect.Track, defect.Position, defect.DefectStorageIndex, defect.EventStorageIndex);
				}
			}
			foreach (nqWcfLaneRecord trackEvent in data.TrackEvents)
			{
				rmwAddTrackEvent(trackEvent.Track, trackEvent.Position, trackEvent.EventStorageIndex, trackEvent.DefectStorageIndex);
			}
			defectCount += data.Defects.Length;
			trackEventCount += data.TrackEvents.Length;
		}

		public void LivePositionSetToMaximum(double position, int repeatCounterTotal)
		{
			Maximum = position;
		}
	}

	/// <summary>
	/// The live roll's defect file, opened shared read-only while the server appends to it. It names
	/// IDisposable again, so that a using or an IDisposable call reaches its Dispose too.
	/// </summary>
	public class nqWcfDefectFile : nqDefectFile, IDisposable
	{
		private readonly IWcfFileService channel;

		public nqWcfDefectFile(IWcfFileService channel, uint channels, uint bytesPerPixel, string path, string name, uint capacity) : base(path, name, nqDefectFileMode.OpenOrCreateReadOnly_Shared)
		{
			this.channel = channel;
		}

		/// <summary>
		/// Closes the file and the file service channel.
		/// </summary>
		public new void Dispose()
		{
			base.Dispose();
			try
			{
				channel.Close();
			}
			catch (Exception)
			{
				channel.Abort();
			}
		}
	}

	public class nqWcfConfigInfo
	{
		private readonly IWcfConfigService channel;

		public nqWcfConfigInfo(IWcfConfigService channel)
		{
			this.channel = channel;
		}

		public void GetStaticSizes(out int maxNumberOfReferenceImagesPerRoll, out int maxNumberOfImagesPerLane, out int maximumNumberOfRepeatsPerRoll, out int currentImagesPerLane)
		{
			int[] sizes = channel.GetStaticSizes();
			maxNumberOfReferenceImagesPerRoll = sizes[0];
			maxNumberOfImagesPerLane = sizes[1];
			maximumNumberOfRepeatsPerRoll = sizes[2];
			currentImagesPerLane = sizes[3];
		}
	}

	/// <summary>
	/// Holds the roll history channel and the roll sizes; the editor makes no call on it.
	/// </summary>
	public class nqWcfRollHistory
	{
		public readonly IWcfRollHistoryService Channel;
		public readonly int MaximumNumberOfRepeatsPerRoll;
		public readonly int MaxNumberOfReferenceImagesPerRoll;

		public nqWcfRollHistory(IWcfRollHistoryService channel, int maximumNumberOfRepeatsPerRoll, int maxNumberOfReferenceImagesPerRoll)
		{
			Channel = channel;
			MaximumNumberOfRepeatsPerRoll = maximumNumberOfRepeatsPerRoll;
			MaxNumberOfReferenceImagesPerRoll = maxNumberOfReferenceImagesPerRoll;
		}
	}

	public class nqWcfJob
	{
		private readonly IWcfJobService channel;

		public nqWcfJob(IWcfJobService channel)
		{
			this.channel = channel;
		}

		public void GetAllData(out ProductionStateId state, out string machineSerialNumber, out int activeLanes, out string oper, out string orderRelativeDirectory, out string orderAbsoluteDirectory, out Guid orderGuid, out string productName, out string currentJobDirectory, out int rollCounter)
		{
			nqWcfJobData job = channel.GetAllData();
			state = job.State;
			machineSerialNumber = job.MachineSerialNumber;
			activeLanes = job.ActiveLanes;
			oper = job.Operator;
			orderRelativeDirectory = job.OrderRelativeDirectory;
			orderAbsoluteDirectory = job.OrderAbsoluteDirectory;
			orderGuid = job.OrderGuid;
			productName = job.ProductName;
			currentJobDirectory = job.CurrentJobDirectory;
			rollCounter = job.RollCounter;
		}
	}

	public class nqWcfWorkflow
	{
		private readonly IWcfWorkflowService channel;

		public nqWcfWorkflow(IWcfWorkflowService channel)
		{
			this.channel = channel;
		}

		public void UpdateNetCounters(WebNetCountersSupport netCounters)
		{
			channel.UpdateNetCounters(netCounters);
		}
	}
}
