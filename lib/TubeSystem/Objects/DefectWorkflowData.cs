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

		private void Changed(NotifyAction action = NotifyAction.WorkflowChanged)
		{
			DefectsData?.ExternalUpdateAllPresenters(action);
		}

		/// <summary>
		/// Inserts the defect into the list, keeping the list ordered by position.
		/// </summary>
		private static void Insert(nqListLaneError list, LaneError error)
		{
			int index = list.FindIndex(e => e.DefectPosition > error.DefectPosition);
			list.Insert(index < 0 ? list.Count : index, error);
		}

		/// <summary>
		/// Moves the defect at this lane and position from the defects to the accepted ones (accept) or back; false when there is none.
		/// </summary>
		internal bool MoveDefect(int lane, double position, bool accept)
		{
			if (DefectsData == null || lane < 0 || lane >= DefectsData.Channels)
			{
				return false;
			}
			nqListLaneError from = accept ? DefectsData.Defects[lane] : AcceptedDefects[lane];
			LaneError error = from.Find(e => e.DefectPosition == position);
			if (error == null)
			{
				return false;
			}
			from.Remove(error);
			Insert(accept ? AcceptedDefects[lane] : DefectsData.Defects[lane], error);
			Changed(NotifyAction.DataChanged);
			return true;
		}

		public void AcceptDefect(SelectedDefectEntry entry)
		{
			MoveDefect(entry.Lane, entry.DefectPosition, true);
		}

		public void RejectDefect(SelectedDefectEntry entry)
		{
			MoveDefect(entry.Lane, entry.DefectPosition, false);
		}

		/// <summary>
		/// Moves the defects inside the zone: accept (true), reject (false) or each to the other side (null).
		/// </summary>
		private void MoveDefectsInZone(nqUserIgnoreZone zone, bool? accept)
		{
			if (DefectsData == null)
			{
				return;
			}
			for (int lane = Math.Max(zone.LaneStart, 0); lane <= Math.Min(zone.LaneStop, DefectsData.Channels - 1); lane++)
			{
				List<LaneError> notAccepted = DefectsData.Defects[lane].FindAll(e => zone.Start <= e.DefectPosition && e.DefectPosition <= zone.Stop);
				List<LaneError> accepted = AcceptedDefects[lane].FindAll(e => zone.Start <= e.DefectPosition && e.DefectPosition <= zone.Stop);
				if (accept != false)
				{
					notAccepted.ForEach(e => { DefectsData.Defects[lane].Remove(e); Insert(AcceptedDefects[lane], e); });
				}
				if (accept != true)
				{
					accepted.ForEach(e => { AcceptedDefects[lane].Remove(e); Insert(DefectsData.Defects[lane], e); });
				}
			}
			Changed(NotifyAction.DataChanged);
		}

		public void AcceptDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			MoveDefectsInZone(zone, true);
		}

		public void RejectDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			MoveDefectsInZone(zone, false);
		}

		public void ToggleDefectsInIgnoreZone(nqUserIgnoreZone zone)
		{
			MoveDefectsInZone(zone, null);
		}

		/// <summary>
		/// Adds the zone with Start &lt;= Stop and LaneStart &lt;= LaneStop; a selected new zone is the only selected one.
		/// </summary>
		public nqUserIgnoreZone AddUserIgnoreZone(double start, double stop, int laneStart, int laneStop, bool select)
		{
			if (select)
			{
				UserIgnoreZoneCollection.ForEach(z => z.IsSelected = false);
			}
			nqUserIgnoreZone zone = new nqUserIgnoreZone { Start = Math.Min(start, stop), Stop = Math.Max(start, stop), LaneStart = Math.Min(laneStart, laneStop), LaneStop = Math.Max(laneStart, laneStop), IsSelected = select };
			UserIgnoreZoneCollection.Add(zone);
			Changed();
			return zone;
		}

		public nqUserIgnoreZone GetFirstSelectedUserIgnoreZone()
		{
			return UserIgnoreZoneCollection.Find(z => z.IsSelected);
		}

		public bool HasSelectedUserIgnoreZones()
		{
			return UserIgnoreZoneCollection.Exists(z => z.IsSelected);
		}

		public void RemoveSelectedUserIgnoreZones()
		{
			UserIgnoreZoneCollection.RemoveAll(z => z.IsSelected);
			Changed();
		}

		public void ClearAllUserIgnoreZones()
		{
			UserIgnoreZoneCollection.Clear();
			Changed();
		}

		public nqUserWasteZone AddUserWasteZone(bool isWebZone, double start, double stop, int laneStart, int laneStop, bool select)
		{
			nqUserWasteZone zone = new nqUserWasteZone { IsWebZone = isWebZone, Start = Math.Min(start, stop), Stop = Math.Max(start, stop), LaneStart = Math.Min(laneStart, laneStop), LaneStop = Math.Max(laneStart, laneStop), IsSelected = select };
			UserWasteZoneCollection.Add(zone);
			Changed();
			return zone;
		}

		public void RemoveUserWasteZone(nqUserWasteZone zone)
		{
			UserWasteZoneCollection.Remove(zone);
			Changed();
		}

		/// <summary>
		/// The zones of the same kind that overlap the range (and, for lane zones, the lanes); null when none does.
		/// </summary>
		public List<nqWasteStartStop> CheckWasteZoneUnion(bool isWebZone, double start, double stop, int laneStart, int laneStop)
		{
			double low = Math.Min(start, stop), high = Math.Max(start, stop);
			int laneLow = Math.Min(laneStart, laneStop), laneHigh = Math.Max(laneStart, laneStop);
			List<nqWasteStartStop> zones = UserWasteZoneCollection.FindAll(z => z.IsWebZone == isWebZone && z.Start <= high && low <= z.Stop
				&& (isWebZone || (z.LaneStart <= laneHigh && laneLow <= z.LaneStop))).ConvertAll(z => (nqWasteStartStop)z);
			return zones.Count > 0 ? zones : null;
		}

		public static void UnionWasteZone(ref double start, ref double stop, List<nqWasteStartStop> zones)
		{
			foreach (nqWasteStartStop zone in zones)
			{
				start = Math.Min(start, zone.Start);
				stop = Math.Max(stop, zone.Stop);
			}
		}

		/// <summary>
		/// Removes the listed zones and adds one zone over start..stop; its lanes also cover the listed lane zones, so no waste is lost.
		/// </summary>
		public void ReplaceUserWasteZones(bool isWebZone, double start, double stop, List<nqWasteStartStop> zones, int laneStart, int laneStop, bool select = true)
		{
			int laneLow = Math.Min(laneStart, laneStop), laneHigh = Math.Max(laneStart, laneStop);
			foreach (nqUserWasteZone zone in zones)
			{
				UserWasteZoneCollection.Remove(zone);
				laneLow = Math.Min(laneLow, zone.LaneStart);
				laneHigh = Math.Max(laneHigh, zone.LaneStop);
			}
			AddUserWasteZone(isWebZone, start, stop, laneLow, laneHigh, select);
		}

		public nqUserWasteZone GetFirstMoveConfirmedUserWasteZone()
		{
			return UserWasteZoneCollection.Find(z => z.IsMoveConfirmed);
		}

		public bool HasSelectedUserWasteZones()
		{
			return UserWasteZoneCollection.Exists(z => z.IsSelected);
		}

		public void UnselectUserWasteZones()
		{
			UserWasteZoneCollection.ForEach(z => z.IsSelected = false);
			Changed();
		}

		public void RemoveSelectedtUserWasteZones()
		{
			UserWasteZoneCollection.RemoveAll(z => z.IsSelected);
			Changed();
		}

		/// <summary>
		/// Replaces the waste zones by these (none when null).
		/// </summary>
		public void SetUserWasteZones(List<nqUserWasteZone> zones)
		{
			List<nqUserWasteZone> copy = zones == null ? new List<nqUserWasteZone>() : new List<nqUserWasteZone>(zones);
			UserWasteZoneCollection.Clear();
			UserWasteZoneCollection.AddRange(copy);
			Changed();
		}

		/// <summary>
		/// Makes this lane the only selected one (none when the lane is out of range).
		/// </summary>
		public void SelectLane(int lane)
		{
			for (int i = 0; i < UserLaneState.Length; i++)
			{
				UserLaneState[i] = i == lane ? UserLaneState[i] | nqLaneState.Selected : UserLaneState[i] & ~nqLaneState.Selected;
			}
			Changed();
		}

		public void UnselectAllLanes()
		{
			SelectLane(-1);
		}

		public bool HasSelectedLane()
		{
			return Array.Exists(UserLaneState, s => s.HasFlag(nqLaneState.Selected));
		}

		public bool IsSelectedLaneDisabled()
		{
			return Array.Exists(UserLaneState, s => s.HasFlag(nqLaneState.Selected | nqLaneState.UserDisabled));
		}

		/// <summary>
		/// Sets (true), clears (false) or flips (null) UserDisabled on the selected lanes.
		/// </summary>
		private void SetSelectedLanesDisabled(bool? disable)
		{
			for (int i = 0; i < UserLaneState.Length; i++)
			{
				if (UserLaneState[i].HasFlag(nqLaneState.Selected))
				{
					bool disabled = disable ?? !UserLaneState[i].HasFlag(nqLaneState.UserDisabled);
					UserLaneState[i] = disabled ? UserLaneState[i] | nqLaneState.UserDisabled : UserLaneState[i] & ~nqLaneState.UserDisabled;
				}
			}
			Changed();
		}

		public void EnableSelectedLanes()
		{
			SetSelectedLanesDisabled(false);
		}

		public void DisableSelectedLanes()
		{
			SetSelectedLanesDisabled(true);
		}

		public void ToggleSelectedLanes()
		{
			SetSelectedLanesDisabled(null);
		}

		/// <summary>
		/// Sets UserDisabled on these lanes; null disables nothing.
		/// </summary>
		public void DisableLanes(int[] lanes)
		{
			foreach (int lane in lanes ?? new int[0])
			{
				UserLaneState[lane] |= nqLaneState.UserDisabled;
			}
			Changed();
		}

		/// <summary>
		/// Gives the defects a new workflow; ResetWorkflowUnselectedOnly keeps the selected zones and the state of the
		/// selected lanes there. Accepted defects go back to the defects. This workflow stays as it was, so a caller that
		/// holds it (OfflineSetupRollMap's skip workflow) keeps the edits.
		/// </summary>
		public void Clear(ClearWorkflowMode mode)
		{
			bool all = mode == ClearWorkflowMode.ResetWorkflow;
			DefectWorkflowData cleared = new DefectWorkflowData();
			for (int i = 0; i < DefectsData.Channels; i++)
			{
				if (DefectsData != null)
				{
					AcceptedDefects[i].ForEach(e => Insert(DefectsData.Defects[i], e));
				}
				if (!all && UserLaneState[i].HasFlag(nqLaneState.Selected))
				{
					cleared.UserLaneState[i] = UserLaneState[i];
				}
			}
			cleared.UserWasteZoneCollection.AddRange(UserWasteZoneCollection.FindAll(z => !all && z.IsSelected));
			cleared.UserIgnoreZoneCollection.AddRange(UserIgnoreZoneCollection.FindAll(z => !all && z.IsSelected));
			DefectsData?.ReAssignWorkflowData(cleared);
		}

		/// <summary>
		/// Replaces the accepted defects, zones and lane states by those of the other workflow;
		/// the accepted defects that the other does not accept go back to the defects.
		/// </summary>
		public void AssignData(DefectWorkflowData data)
		{
			for (int i = 0; i < DefectsData.Channels; i++)
			{
				nqListLaneError accepted = data.AcceptedDefects[i];
				if (DefectsData != null)
				{
					AcceptedDefects[i].FindAll(e => !accepted.Exists(a => a.DefectPosition == e.DefectPosition)).ForEach(e => Insert(DefectsData.Defects[i], e));
				}
				AcceptedDefects[i].Clear();
				AcceptedDefects[i].AddRange(data.AcceptedDefects[i]);
				UserLaneState[i] = data.UserLaneState[i];
			}
			UserWasteZoneCollection.Clear();
			UserWasteZoneCollection.AddRange(data.UserWasteZoneCollection);
			UserIgnoreZoneCollection.Clear();
			UserIgnoreZoneCollection.AddRange(data.UserIgnoreZoneCollection);
			Changed();
		}
	}
}
