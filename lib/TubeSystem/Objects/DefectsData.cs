using System;
using System.IO;
using TubeContracts.Rollmap;
using TubeStorage.Persistence;
using TubeSystem.Objects.Workflow;

namespace TubeSystem.Objects
{
	/// <summary>
	/// The defects (index = lane) and track events (index = track) of one roll, with its workflow.
	/// </summary>
	public partial class DefectsData : IBinaryAccess
	{
		public const int Channels = 32;

		public readonly nqListLaneError[] Defects = new nqListLaneError[Channels];
		public readonly nqListLaneError[] TrackEvents = new nqListLaneError[Channels];
		public double Minimum;
		public double Maximum;
		public DefectWorkflowData Workflow { get; private set; }
		protected readonly nqDefectPresentersRegistrar DefectRegistrar;
		protected readonly nqBookmarksPresentersRegistrar BookmarksRegistrar;

		public DefectsData(nqDefectPresentersRegistrar defectRegistrar, nqBookmarksPresentersRegistrar bookmarksRegistrar)
		{
			DefectRegistrar = defectRegistrar;
			BookmarksRegistrar = bookmarksRegistrar;
			for (int i = 0; i < Channels; i++)
			{
				Defects[i] = new nqListLaneError();
				TrackEvents[i] = new nqListLaneError();
			}
			Workflow = new DefectWorkflowData(this);
		}

		public void rmwAddLaneDefect(int lane, double position, int defectStorageIndex, int eventStorageIndex)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void rmwAddTrackEvent(int track, double position, int eventStorageIndex, int defectStorageIndex)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void Clear()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public uint GetWasteMask(double position)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public int ToggleDefect(SelectedDefectEntry entry, int activeLanes)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ReAssignWorkflowData(DefectWorkflowData workflow)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ExternalUpdateAllPresenters(NotifyAction action)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}
	}
}
