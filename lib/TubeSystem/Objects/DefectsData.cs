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
			Defects[lane].Add(new LaneError { Lane = lane, DefectPosition = position, DefectStorageIndex = defectStorageIndex, EventStorageIndex = eventStorageIndex });
			Extend(position);
			ExternalUpdateAllPresenters(NotifyAction.DataChanged);
		}

		public void rmwAddTrackEvent(int track, double position, int eventStorageIndex, int defectStorageIndex)
		{
			TrackEvents[track].Add(new LaneError { Lane = track, DefectPosition = position, DefectStorageIndex = defectStorageIndex, EventStorageIndex = eventStorageIndex });
			Extend(position);
			ExternalUpdateAllPresenters(NotifyAction.DataChanged);
		}

		private void Extend(double position)
		{
			Maximum = Math.Max(Maximum, position);
			Minimum = Math.Min(Minimum, position);
		}

		/// <summary>
		/// Empties the defects and track events; the workflow is cleared by its own Clear.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < Channels; i++)
			{
				Defects[i].Clear();
				TrackEvents[i].Clear();
			}
			Minimum = 0.0;
			Maximum = 0.0;
			ExternalUpdateAllPresenters(NotifyAction.Cleared);
		}

		/// <summary>
		/// Bit i set when lane i lies in a user waste zone at this position; a web zone covers every lane.
		/// </summary>
		public uint GetWasteMask(double position)
		{
			uint mask = 0;
			foreach (nqUserWasteZone zone in Workflow.UserWasteZoneCollection)
			{
				if (zone.Start <= position && position <= zone.Stop)
				{
					mask |= zone.IsWebZone ? uint.MaxValue : LaneMask(zone.LaneStart, zone.LaneStop);
				}
			}
			return mask;
		}

		internal static uint LaneMask(int laneStart, int laneStop)
		{
			uint mask = 0;
			for (int lane = Math.Max(laneStart, 0); lane <= Math.Min(laneStop, Channels - 1); lane++)
			{
				mask |= 1u << lane;
			}
			return mask;
		}

		/// <summary>
		/// Accepts the selected defect when it is not accepted, else rejects it.
		/// Returns 1 when it is now accepted, 2 when it is now rejected, 0 when no such defect is on an active lane.
		/// </summary>
		public int ToggleDefect(SelectedDefectEntry entry, int activeLanes)
		{
			if (entry.Lane < 0 || entry.Lane >= activeLanes)
			{
				return 0;
			}
			if (Workflow.MoveDefect(entry.Lane, entry.DefectPosition, true))
			{
				return 1;
			}
			return Workflow.MoveDefect(entry.Lane, entry.DefectPosition, false) ? 2 : 0;
		}

		public void ReAssignWorkflowData(DefectWorkflowData workflow)
		{
			Workflow = workflow;
			workflow.DefectsData = this;
			ExternalUpdateAllPresenters(NotifyAction.WorkflowChanged);
		}

		public void ExternalUpdateAllPresenters(NotifyAction action)
		{
			DefectRegistrar?.Presenter?.DefectsChanged(this, action);
			if (BookmarksRegistrar != null)
			{
				foreach (IBookmarksPresenter presenter in BookmarksRegistrar.Presenters.ToArray())
				{
					presenter.BookmarksChanged(this, action);
				}
			}
		}
	}
}
