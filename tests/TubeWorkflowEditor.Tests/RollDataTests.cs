/*
 * Exercises DefectsData, which holds per-lane defects and track events, together with its attached
 * DefectWorkflowData of accepted defects, user ignore and waste zones and lane states. Data builds
 * a model with defects on lane 2 whose storage index is the position cut to an integer, and Entry
 * makes a selection by lane and position. The tests check where defects move, how zones are
 * ordered, merged and masked, how clearing and assigning treat the workflow object, what the net
 * counters give and which presenters are told.
 */
using System;
using System.Collections.Generic;
using TubeContracts.Rollmap;
using TubeSystem.Objects;
using TubeSystem.Objects.Workflow;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace TubeWorkflowEditor.Tests
{
	public class RollDataTests
	{
		/// <summary>
		/// Counts the notifications it receives so totals can be compared per presenter.
		/// </summary>
		private class Presenter : IDefectPresenter, IBookmarksPresenter
		{
			public int Defects, Bookmarks;
			public void DefectsChanged(DefectsData defectsData, NotifyAction action) { Defects++; }
			public void BookmarksChanged(DefectsData defectsData, NotifyAction action) { Bookmarks++; }
		}

		private static DefectsData Data(params double[] positionsOnLane2)
		{
			DefectsData data = new DefectsData(new nqDefectPresentersRegistrar(), new nqBookmarksPresentersRegistrar());
			foreach (double p in positionsOnLane2)
			{
				data.rmwAddLaneDefect(2, p, (int)p, 0);
			}
			return data;
		}

		private static SelectedDefectEntry Entry(int lane, double position)
		{
			return new SelectedDefectEntry { Lane = lane, DefectPosition = position };
		}

		[Fact]
		public void ToggleAcceptAndRejectMoveTheSelectedDefect()
		{
			DefectsData data = Data(10, 20);
			Assert.Equal(20, data.Maximum);
			// ToggleDefect returns 1 when it moves a live defect to the accepted list and 2 when
			// it moves it back; a position with no defect, such as 15, returns 0, as does the same
			// entry with 2 instead of 4 as second argument.
			Assert.Equal(1, data.ToggleDefect(Entry(2, 10), 4));
			Assert.Equal(new[] { 20.0 }, data.Defects[2].ConvertAll(e => e.DefectPosition));
			Assert.Equal(10, data.Workflow.AcceptedDefects[2][0].DefectStorageIndex);
			Assert.Equal(2, data.ToggleDefect(Entry(2, 10), 4));
			Assert.Equal(new[] { 10.0, 20.0 }, data.Defects[2].ConvertAll(e => e.DefectPosition));
			Assert.Equal(0, data.ToggleDefect(Entry(2, 15), 4));
			Assert.Equal(0, data.ToggleDefect(Entry(2, 10), 2));
			// AcceptDefect followed by RejectDefect returns the defect to the live list, leaving
			// two live and none accepted.
			data.Workflow.AcceptDefect(Entry(2, 20));
			Assert.Single(data.Workflow.AcceptedDefects[2]);
			data.Workflow.RejectDefect(Entry(2, 20));
			Assert.Empty(data.Workflow.AcceptedDefects[2]);
			Assert.Equal(2, data.Defects[2].Count);
		}

		[Fact]
		public void IgnoreZoneAcceptsRejectsAndTogglesOnlyDefectsInside()
		{
			DefectsData data = Data(5, 10, 20, 30);
			data.rmwAddLaneDefect(3, 10, 0, 0);
			DefectWorkflowData w = data.Workflow;
			nqUserIgnoreZone first = w.AddUserIgnoreZone(0, 100, 0, 0, true);
			// Start and stop, and first and last lane, are put in order, so (20, 10, lanes 2 to 1)
			// becomes 10..20 on lanes 1..2; adding this selected zone unselects the earlier one.
			nqUserIgnoreZone zone = w.AddUserIgnoreZone(20, 10, 2, 1, true);
			Assert.Equal((10.0, 20.0, 1, 2), (zone.Start, zone.Stop, zone.LaneStart, zone.LaneStop));
			Assert.False(first.IsSelected);
			Assert.Same(zone, w.GetFirstSelectedUserIgnoreZone());
			// Bounds are inclusive: defects at 10 and 20 are accepted, 5 and 30 stay, and lane 3's
			// defect at 10 stays because the zone covers lanes 1 to 2 only.
			w.AcceptDefectsInIgnoreZone(zone);
			Assert.Equal(new[] { 10.0, 20.0 }, w.AcceptedDefects[2].ConvertAll(e => e.DefectPosition));
			Assert.Equal(new[] { 5.0, 30.0 }, data.Defects[2].ConvertAll(e => e.DefectPosition));
			Assert.Single(data.Defects[3]);
			// Toggling over 0..10 on lane 2 swaps each defect inside: 5 becomes accepted and 10
			// returns to the live list.
			w.ToggleDefectsInIgnoreZone(w.AddUserIgnoreZone(0, 10, 2, 2, false));
			Assert.Equal(new[] { 5.0, 20.0 }, w.AcceptedDefects[2].ConvertAll(e => e.DefectPosition));
			Assert.Equal(new[] { 10.0, 30.0 }, data.Defects[2].ConvertAll(e => e.DefectPosition));
			w.RejectDefectsInIgnoreZone(zone);
			Assert.Equal(new[] { 5.0 }, w.AcceptedDefects[2].ConvertAll(e => e.DefectPosition));
			// Only the selected zone is removed; the first zone and the unselected toggle zone
			// remain.
			w.RemoveSelectedUserIgnoreZones();
			Assert.False(w.HasSelectedUserIgnoreZones());
			Assert.Equal(2, w.UserIgnoreZoneCollection.Count);
			w.ClearAllUserIgnoreZones();
			Assert.Empty(w.UserIgnoreZoneCollection);
		}

		[Fact]
		public void WasteZoneUnionFindsOverlapsOfTheSameKindAndReplaceMergesThem()
		{
			DefectWorkflowData w = Data().Workflow;
			nqUserWasteZone a = w.AddUserWasteZone(false, 20, 10, 3, 1, false);
			Assert.Equal((10.0, 20.0, 1, 3), (a.Start, a.Stop, a.LaneStart, a.LaneStop));
			nqUserWasteZone b = w.AddUserWasteZone(false, 30, 40, 3, 5, false);
			w.AddUserWasteZone(true, 0, 100, 0, 0, false);
			w.AddUserWasteZone(false, 0, 100, 7, 8, false);
			// The web zone is of the other kind and the lane zone on 7..8 shares no lanes, so a
			// query over 50..60 on lanes 0..4 meets nothing and gets null.
			Assert.Null(w.CheckWasteZoneUnion(false, 50, 60, 0, 4));
			// The query is ordered to 15..40 on lanes 2..4; a overlaps on 15..20 and lanes 2..3,
			// and b touches at 40 on lanes 3..4, so both come back in insertion order.
			List<nqWasteStartStop> list = w.CheckWasteZoneUnion(false, 40, 15, 4, 2);
			Assert.Equal(new nqWasteStartStop[] { a, b }, list);
			double start = 15, stop = 25;
			// UnionWasteZone widens 15..25 to cover every listed zone: min(15, 10) = 10, max(25,
			// 40) = 40.
			DefectWorkflowData.UnionWasteZone(ref start, ref stop, list);
			Assert.Equal((10.0, 40.0), (start, stop));
			// The listed zones are replaced by one selected zone at the end whose lanes span 1..5,
			// the union of 1..3, 3..5 and the requested 2..4, so four zones become three.
			w.ReplaceUserWasteZones(false, start, stop, list, 2, 4);
			Assert.Equal(3, w.UserWasteZoneCollection.Count);
			nqUserWasteZone merged = w.UserWasteZoneCollection[2];
			Assert.Equal((10.0, 40.0, 1, 5, true), (merged.Start, merged.Stop, merged.LaneStart, merged.LaneStop, merged.IsSelected));
		}

		[Fact]
		public void WasteZoneSelectionMaskAndSet()
		{
			DefectsData data = Data();
			DefectWorkflowData w = data.Workflow;
			nqUserWasteZone lanes = w.AddUserWasteZone(false, 10, 20, 1, 2, true);
			w.AddUserWasteZone(true, 15, 30, 0, 0, false).IsMoveConfirmed = true;
			// The lane zone on lanes 1 and 2 gives bits 1 and 2, which is 6; at 16 the web zone
			// also applies and sets every bit; at 31 neither zone covers the position.
			Assert.Equal(6u, data.GetWasteMask(12));
			Assert.Equal(uint.MaxValue, data.GetWasteMask(16));
			Assert.Equal(0u, data.GetWasteMask(31));
			Assert.True(w.GetFirstMoveConfirmedUserWasteZone().IsWebZone);
			w.UnselectUserWasteZones();
			Assert.False(w.HasSelectedUserWasteZones());
			lanes.IsSelected = true;
			w.RemoveSelectedtUserWasteZones();
			Assert.True(Assert.Single(w.UserWasteZoneCollection).IsWebZone);
			w.RemoveUserWasteZone(w.UserWasteZoneCollection[0]);
			Assert.Empty(w.UserWasteZoneCollection);
			w.SetUserWasteZones(new List<nqUserWasteZone> { lanes });
			Assert.Same(lanes, Assert.Single(w.UserWasteZoneCollection));
			w.SetUserWasteZones(null);
			Assert.Empty(w.UserWasteZoneCollection);
		}

		[Fact]
		public void LanesSelectSingleAndEnableDisableToggle()
		{
			DefectWorkflowData w = Data().Workflow;
			w.SelectLane(3);
			w.SelectLane(4);
			// Selecting lane 4 drops the selection of lane 3, so one lane is selected at a time.
			Assert.Equal(nqLaneState.None, w.UserLaneState[3]);
			Assert.True(w.HasSelectedLane());
			Assert.False(w.IsSelectedLaneDisabled());
			w.DisableSelectedLanes();
			Assert.True(w.IsSelectedLaneDisabled());
			w.ToggleSelectedLanes();
			Assert.False(w.IsSelectedLaneDisabled());
			w.ToggleSelectedLanes();
			w.UnselectAllLanes();
			Assert.False(w.HasSelectedLane());
			// Unselecting keeps the disabled flag: two toggles from disabled leave lane 4 disabled
			// and no longer selected.
			Assert.Equal(nqLaneState.UserDisabled, w.UserLaneState[4]);
			w.SelectLane(4);
			w.EnableSelectedLanes();
			Assert.False(w.IsSelectedLaneDisabled());
			// A null lane list is accepted and changes nothing.
			w.DisableLanes(null);
			w.DisableLanes(new[] { 1, 5 });
			Assert.Equal(nqLaneState.UserDisabled, w.UserLaneState[1] | w.UserLaneState[5]);
			Assert.Equal(nqLaneState.None, w.UserLaneState[0]);
		}

		[Fact]
		public void ClearModesAndDataClear()
		{
			DefectsData data = Data(10, 20);
			DefectWorkflowData w = data.Workflow;
			Func<bool, int> fill = selected =>
			{
				w.AcceptDefect(Entry(2, 10));
				w.AddUserWasteZone(false, 0, 5, 0, 0, selected);
				w.AddUserWasteZone(false, 6, 9, 0, 0, false);
				w.AddUserIgnoreZone(0, 5, 0, 0, selected);
				w.SelectLane(1);
				w.DisableSelectedLanes();
				w.DisableLanes(new[] { 6 });
				return 0;
			};
			fill(true);
			DefectWorkflowData edited = w;
			// ResetWorkflowUnselectedOnly installs a new workflow object: the old reference keeps
			// its contents, while the new one keeps only the selected waste and ignore zones and
			// the selected lane 1 with its disabled flag, drops lane 6's state, and the accepted
			// defect returns to the live list.
			w.Clear(DefectWorkflowData.ClearWorkflowMode.ResetWorkflowUnselectedOnly);
			w = data.Workflow;
			Assert.Single(edited.AcceptedDefects[2]);
			Assert.Equal(2, edited.UserWasteZoneCollection.Count);
			Assert.Empty(w.AcceptedDefects[2]);
			Assert.Equal(2, data.Defects[2].Count);
			Assert.Equal(5.0, Assert.Single(w.UserWasteZoneCollection).Stop);
			Assert.Single(w.UserIgnoreZoneCollection);
			Assert.Equal(nqLaneState.Selected | nqLaneState.UserDisabled, w.UserLaneState[1]);
			Assert.Equal(nqLaneState.None, w.UserLaneState[6]);
			fill(false);
			// ResetWorkflow drops every zone and lane state whatever the selection, and again
			// leaves both defects live.
			w.Clear(DefectWorkflowData.ClearWorkflowMode.ResetWorkflow);
			w = data.Workflow;
			Assert.Empty(w.UserWasteZoneCollection);
			Assert.Empty(w.UserIgnoreZoneCollection);
			Assert.False(w.HasSelectedLane() || w.IsSelectedLaneDisabled());
			Assert.Equal(2, data.Defects[2].Count);
			data.rmwAddTrackEvent(1, -5, 0, 0);
			// Minimum and Maximum span track events as well as defects: -5 from the event, 20 from
			// the defect.
			Assert.Equal((-5.0, 20.0), (data.Minimum, data.Maximum));
			data.Clear();
			Assert.Empty(data.Defects[2]);
			Assert.Empty(data.TrackEvents[1]);
			Assert.Equal((0.0, 0.0), (data.Minimum, data.Maximum));
		}

		[Fact]
		public void AssignDataCopiesAndReAssignAttachesTheWorkflow()
		{
			DefectsData data = Data(10);
			DefectWorkflowData other = new DefectWorkflowData();
			other.AcceptedDefects[2].Add(new LaneError { Lane = 2, DefectPosition = 7 });
			other.AddUserWasteZone(true, 1, 2, 0, 0, false);
			other.AddUserIgnoreZone(1, 2, 0, 0, false);
			other.DisableLanes(new[] { 3 });
			data.Workflow.AcceptDefect(Entry(2, 10));
			// AssignData copies the other workflow's content into the current one, replacing the
			// accepted defect at 10 with the copy at 7, along with zones and lane states.
			data.Workflow.AssignData(other);
			Assert.Equal(7.0, Assert.Single(data.Workflow.AcceptedDefects[2]).DefectPosition);
			Assert.Single(data.Workflow.UserWasteZoneCollection);
			Assert.Single(data.Workflow.UserIgnoreZoneCollection);
			Assert.Equal(nqLaneState.UserDisabled, data.Workflow.UserLaneState[3]);
			// ReAssignWorkflowData attaches the object itself and points it back at the data;
			// toggling 10 then returns 1, so that defect counts as live, not accepted.
			data.ReAssignWorkflowData(other);
			Assert.Same(other, data.Workflow);
			Assert.Same(data, other.DefectsData);
			Assert.Equal(1, data.ToggleDefect(Entry(2, 10), 4));
		}

		[Fact]
		public void NetCountersFollowTheZonesAndAcceptedDefects()
		{
			DefectsData data = Data(5, 12, 15, 50, 60);
			DefectWorkflowData w = data.Workflow;
			w.AddUserWasteZone(true, 0, 10, 0, 0, false);
			w.AddUserWasteZone(false, 10, 20, 2, 3, false);
			w.AcceptDefect(Entry(2, 15));
			w.AcceptDefect(Entry(2, 60));
			WebNetCountersSupport counters = new WebNetCountersSupport();
			// The results fit TotalDifference = WonLabelsByAcceptedErrorCount −
			// LostLabelsInUserWasteZones (1 − 58 = −57), with the single accepted label taken off
			// again for the other figure (−57 − 1 = −58).
			counters.calculateNetCounters(data, 4);
			Assert.Equal(60.0, counters.ZonesSpaceInLabels);
			Assert.Equal(2, counters.NotAcceptedTotalDefectsCount);
			Assert.Equal(1, counters.AcceptedLabelsCount);
			Assert.Equal(58.0, counters.LostLabelsInUserWasteZones);
			Assert.Equal(1, counters.WonLabelsByAcceptedErrorCount);
			Assert.Equal(-57.0, counters.TotalDifference);
			Assert.Equal(-58.0, counters.TotalDifferenceExclSingleAccepted);
			Guid id = Guid.NewGuid();
			// With false the counters stay, 60 remains, and the order guid is parsed from RollId;
			// the overload with true zeroes the counters while setting the new name.
			counters.SetRollDescription(new RollTicket { RollId = id.ToString(), ProductName = "P", RollNumber = 7 }, false);
			Assert.Equal(("P", 7, id, 60.0), (counters.ProductName, counters.RollNumber, counters.OrderGuid, counters.ZonesSpaceInLabels));
			counters.SetRollDescription("Q", 8, id, true);
			Assert.Equal(("Q", 0.0, 0, 0.0), (counters.ProductName, counters.ZonesSpaceInLabels, counters.AcceptedLabelsCount, counters.TotalDifference));
		}

		[Fact]
		public void DataAndWorkflowChangesReachEveryPresenter()
		{
			nqDefectPresentersRegistrar defects = new nqDefectPresentersRegistrar();
			nqBookmarksPresentersRegistrar bookmarks = new nqBookmarksPresentersRegistrar();
			Presenter one = new Presenter(), two = new Presenter();
			// The defect registrar holds one presenter and the bookmarks registrar several, so two
			// gets no defect notices.
			defects.Presenter = one;
			bookmarks.RegisterPresenter(one);
			bookmarks.RegisterPresenter(two);
			DefectsData data = new DefectsData(defects, bookmarks);
			data.rmwAddLaneDefect(1, 1, 0, 0);
			data.Workflow.AddUserWasteZone(true, 0, 1, 0, 0, false);
			data.Workflow.SelectLane(1);
			data.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
			// These four changes give four notices to each list a presenter is registered with.
			Assert.Equal((4, 4, 0, 4), (one.Defects, one.Bookmarks, two.Defects, two.Bookmarks));
			DefectWorkflowData loose = new DefectWorkflowData();
			data.ReAssignWorkflowData(loose);
			loose.AddUserIgnoreZone(0, 1, 0, 0, true);
			// Re-assigning and then changing the loose workflow add two more defect notices, so
			// the attached workflow reports through the data's registrar.
			Assert.Equal(6, one.Defects);
		}
	}
}
