using System;
using System.Collections.Generic;
using System.IO;
using TubeStorage.Persistence;

namespace TubeSystem.Objects.Workflow
{
	/// <summary>
	/// The operator's edits of one roll: accepted defects (index = lane), waste zones, ignore zones and lane states.
	/// </summary>
	public partial class DefectWorkflowData : IBinaryAccess
	{
		public enum ClearWorkflowMode
		{
			ResetWorkflow,
			ResetWorkflowUnselectedOnly
		}

		public enum ToggleBool
		{
			State_0,
			State_1,
			ToggleBool
		}

		public readonly nqListLaneError[] AcceptedDefects = new nqListLaneError[DefectsData.Channels];
		public readonly List<nqUserWasteZone> UserWasteZoneCollection = new List<nqUserWasteZone>();
		public readonly List<nqUserIgnoreZone> UserIgnoreZoneCollection = new List<nqUserIgnoreZone>();
		public readonly nqLaneState[] UserLaneState = new nqLaneState[DefectsData.Channels];
		public DefectsData DefectsData { get; internal set; }

		public DefectWorkflowData()
		{
			for (int i = 0; i < DefectsData.Channels; i++)
			{
				AcceptedDefects[i] = new nqListLaneError();
			}
		}

		public DefectWorkflowData(DefectsData defectsData) : this()
		{
			DefectsData = defectsData;
		}

		public void AcceptDefect(SelectedDefectEntry entry)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void RejectDefect(SelectedDefectEntry entry)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void AcceptDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void RejectDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ToggleDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public nqUserIgnoreZone AddUserIgnoreZone(double start, double stop, int laneStart, int laneStop, bool select)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public nqUserIgnoreZone GetFirstSelectedUserIgnoreZone()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public bool HasSelectedUserIgnoreZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void RemoveSelectedUserIgnoreZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ClearAllUserIgnoreZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public nqUserWasteZone AddUserWasteZone(bool isWebZone, double start, double stop, int laneStart, int laneStop, bool select)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void RemoveUserWasteZone(nqUserWasteZone zone)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public List<nqWasteStartStop> CheckWasteZoneUnion(bool isWebZone, double start, double stop, int laneStart, int laneStop)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public static void UnionWasteZone(ref double start, ref double stop, List<nqWasteStartStop> zones)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ReplaceUserWasteZones(bool isWebZone, double start, double stop, List<nqWasteStartStop> zones, int laneStart, int laneStop, bool select = true)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public nqUserWasteZone GetFirstMoveConfirmedUserWasteZone()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public bool HasSelectedUserWasteZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void UnselectUserWasteZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void RemoveSelectedtUserWasteZones()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void SetUserWasteZones(List<nqUserWasteZone> zones)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void SelectLane(int lane)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void UnselectAllLanes()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public bool HasSelectedLane()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public bool IsSelectedLaneDisabled()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void EnableSelectedLanes()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void DisableSelectedLanes()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void ToggleSelectedLanes()
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void DisableLanes(int[] lanes)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void Clear(ClearWorkflowMode mode)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}

		public void AssignData(DefectWorkflowData data)
		{
			throw new NotImplementedException("Roll data and workflow rules");
		}
	}
}
