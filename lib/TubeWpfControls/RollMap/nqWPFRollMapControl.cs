/*
 * Draws the roll map and turns mouse gestures into edits. A press near the edge of a waste zone
 * and a drag move that edge. Any other drag defines a waste zone, an ignore zone or a zoom,
 * depending on which flag is on. A press without a drag is a click that selects a lane, zone or
 * defect. The view shows either the full Minimum..Maximum range or a zoomed viewStart..viewStop
 * window. While IsRunning and not frozen, a zoomed view slides along as Maximum or Position grows.
 * Data arrives through the presenter callbacks, possibly off the UI thread, and is read only while
 * rendering or handling input.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using TubeContracts.Rollmap;
using TubeSystem.Objects;
using TubeSystem.Objects.Workflow;

namespace TubeWpfControls.RollMap
{
	/// <summary>
	/// Draws a roll map: lanes across, the position along the web, defects, zones and track events.
	/// Lane i (0-based, as DefectsData.Defects[i]) is drawn in row i; lanes from ActiveLanes on are not drawn.
	/// </summary>
	public class nqWPFRollMapControl : FrameworkElement, IDefectPresenter, IBookmarksPresenter
	{
		public event Action<SelectedDefectEntry> DefectClicked;
		public event Action<UserWasteZoneDefinitionEventArgs> UserWasteZoneDefined;
		public event Action<UserWasteZoneDefinitionEventArgs> UserWasteZoneChanged;
		public event Action<UserIgnoreZoneDefinitionEventArgs> UserIgnoreZoneDefined;
		public event Action<int, int> LaneClicked;
		public event Action<bool> FreezeChanged;

		/// <summary>
		/// The same distance serves as the horizontal move that starts a drag and as the reach for
		/// grabbing a zone edge.
		/// </summary>
		private const double DragPixels = 4.0;
		private static readonly Pen GridPen = MakePen(Colors.Gray, 0.5);
		private static readonly Pen EventPen = MakePen(Colors.DarkOrange, 1.0);
		private static readonly Pen PositionPen = MakePen(Colors.Blue, 1.0);
		private static readonly Pen SelectedPen = MakePen(Colors.Black, 2.0);
		private static readonly Brush WasteBrush = MakeBrush(Color.FromArgb(80, 255, 0, 0));
		private static readonly Brush IgnoreBrush = MakeBrush(Color.FromArgb(80, 0, 0, 255));
		private static readonly Brush DragBrush = MakeBrush(Color.FromArgb(60, 0, 0, 0));

		/// <summary>
		/// Null until the first presenter callback; rendering then draws only the empty lanes, and
		/// clicks and searches do nothing.
		/// </summary>
		private DefectsData data;
		private int activeLanes = 1;
		private double minimum, maximum, position;
		/// <summary>
		/// While fullView is true, viewStart and viewStop are ignored. renderPending keeps
		/// off-thread redraw requests to a single queued call.
		/// </summary>
		private bool fullView = true, frozen, renderPending;
		private double viewStart, viewStop, lastStart, lastStop;
		private SelectedDefectEntry selected;
		/// <summary>
		/// down is set on press and drag only once the pointer has moved past DragPixels
		/// horizontally; both are cleared on release.
		/// </summary>
		private Point? down, drag;
		private nqUserWasteZone movingZone;
		private bool movingStart;

		public Brush AcceptedDefectBrush { get; set; } = Brushes.LimeGreen;
		public double InnerMargin { get; set; }
		public bool IsCreateWebUserWasteZones { get; set; }
		public bool IsDraggingZoomEnabled { get; set; }
		public bool IsDraggingUserWasteZoneEnabled { get; set; }
		public bool IsDraggingUserIgnoreZoneEnabled { get; set; }
		public bool IsDraggingLaneEnabled { get; set; }
		public bool IsRunning { get; set; }

		public int ActiveLanes
		{
			get { return activeLanes; }
			// Clamped to 1..Channels, so LaneHeight never divides by zero. For example, 0 becomes
			// 1.
			set { activeLanes = Math.Max(1, Math.Min(value, DefectsData.Channels)); InvalidateVisual(); }
		}

		public double Minimum
		{
			get { return minimum; }
			set { minimum = value; InvalidateVisual(); }
		}

		public double Maximum
		{
			get { return maximum; }
			// Growing Maximum or Position may scroll a zoomed view, through Follow.
			set { maximum = value; Follow(); }
		}

		public double Position
		{
			get { return position; }
			set { position = value; Follow(); }
		}

		private static Pen MakePen(Color color, double thickness)
		{
			Pen pen = new Pen(new SolidColorBrush(color), thickness);
			// Frozen pens and brushes can be held in static fields and drawn on any thread.
			pen.Freeze();
			return pen;
		}

		private static Brush MakeBrush(Color color)
		{
			Brush brush = new SolidColorBrush(color);
			brush.Freeze();
			return brush;
		}

		public void DefectsChanged(DefectsData defectsData, NotifyAction action)
		{
			data = defectsData;
			Redraw();
		}

		public void BookmarksChanged(DefectsData defectsData, NotifyAction action)
		{
			data = defectsData;
			Redraw();
		}

		/// <summary>
		/// InvalidateVisual, through the Dispatcher (once per pending render) when called off the UI thread.
		/// </summary>
		private void Redraw()
		{
			if (Dispatcher.CheckAccess())
			{
				InvalidateVisual();
			}
			else if (!renderPending)
			{
				renderPending = true;
				// The flag is cleared before redrawing, so a request arriving during the render
				// queues a fresh one.
				Dispatcher.BeginInvoke(new Action(() => { renderPending = false; InvalidateVisual(); }));
			}
		}

		private void Follow()
		{
			if (IsRunning && !frozen)
			{
				NavigateViewToMaximum();
			}
			InvalidateVisual();
		}

		private double ViewStart => fullView ? minimum : viewStart;
		/// <summary>
		/// The range is at least 1 wide, so X and Pos never divide by zero. With Minimum = Maximum
		/// = 0, the view is 0..1.
		/// </summary>
		private double ViewStop => Math.Max(fullView ? maximum : viewStop, ViewStart + 1.0);
		/// <summary>
		/// At least 1 × 1, so a control not yet laid out still maps positions.
		/// </summary>
		private Rect Plot => new Rect(InnerMargin, InnerMargin, Math.Max(1.0, ActualWidth - 2 * InnerMargin), Math.Max(1.0, ActualHeight - 2 * InnerMargin));
		private double LaneHeight => Plot.Height / activeLanes;

		private double X(double pos)
		{
			// With view 100..300, Plot.X 10 and width 400, position 200 maps to 10 + 0.5 × 400 =
			// 210. Pos is the exact inverse.
			return Plot.X + (pos - ViewStart) / (ViewStop - ViewStart) * Plot.Width;
		}

		private double Pos(double x)
		{
			return ViewStart + (x - Plot.X) / Plot.Width * (ViewStop - ViewStart);
		}

		private int Row(double y)
		{
			// A point above the plot maps to lane 0, and one below it to the last active lane.
			return Math.Max(0, Math.Min(activeLanes - 1, (int)((y - Plot.Y) / LaneHeight)));
		}

		private Rect ZoneRect(double start, double stop, int laneStart, int laneStop)
		{
			laneStart = Math.Max(0, laneStart);
			laneStop = Math.Min(activeLanes - 1, laneStop);
			double x0 = X(Math.Min(start, stop)), x1 = X(Math.Max(start, stop));
			// Start and stop may be given in either order. A zone lying wholly on inactive lanes
			// ends with laneStop < laneStart and yields Rect.Empty.
			return laneStop < laneStart ? Rect.Empty : new Rect(x0, Plot.Y + laneStart * LaneHeight, x1 - x0, (laneStop - laneStart + 1) * LaneHeight);
		}

		private Rect WasteRect(nqUserWasteZone zone)
		{
			return zone.IsWebZone ? ZoneRect(zone.Start, zone.Stop, 0, activeLanes - 1) : ZoneRect(zone.Start, zone.Stop, zone.LaneStart, zone.LaneStop);
		}

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Brushes.White, null, new Rect(RenderSize));
			Rect plot = Plot;
			double lh = LaneHeight;
			// Everything after the background is clipped to the plot, so events and zones outside
			// the view are cut at its edges. The Pop at the end matches this push.
			dc.PushClip(new RectangleGeometry(plot));
			DefectWorkflowData workflow = data?.Workflow;
			for (int i = 0; i < activeLanes; i++)
			{
				nqLaneState state = workflow != null ? workflow.UserLaneState[i] : nqLaneState.None;
				// The disabled state wins over selected; otherwise lanes alternate white and light
				// grey stripes.
				Brush fill = (state & nqLaneState.UserDisabled) != 0 ? Brushes.LightGray : (state & nqLaneState.Selected) != 0 ? Brushes.LightSkyBlue : (i % 2 == 0 ? Brushes.White : Brushes.WhiteSmoke);
				dc.DrawRectangle(fill, GridPen, new Rect(plot.X, plot.Y + i * lh, plot.Width, lh));
			}
			if (workflow != null)
			{
				foreach (nqUserWasteZone zone in workflow.UserWasteZoneCollection)
				{
					dc.DrawRectangle(WasteBrush, zone.IsSelected ? SelectedPen : null, WasteRect(zone));
				}
				foreach (nqUserIgnoreZone zone in workflow.UserIgnoreZoneCollection)
				{
					dc.DrawRectangle(IgnoreBrush, zone.IsSelected ? SelectedPen : null, ZoneRect(zone.Start, zone.Stop, zone.LaneStart, zone.LaneStop));
				}
				foreach (nqListLaneError events in data.TrackEvents)
				{
					foreach (LaneError e in events)
					{
						dc.DrawLine(EventPen, new Point(X(e.DefectPosition), plot.Top), new Point(X(e.DefectPosition), plot.Bottom));
					}
				}
				// The marker size is 60 % of the lane height, kept within 2..8 px. For example, a
				// 10 px lane gives 6 px squares.
				double size = Math.Max(2.0, Math.Min(8.0, lh * 0.6));
				for (int i = 0; i < activeLanes; i++)
				{
					DrawDefects(dc, data.Defects[i], Brushes.Red, plot.Y + (i + 0.5) * lh, size);
					// Accepted defects are drawn after the others, so they show on top where both
					// lie at the same spot.
					DrawDefects(dc, workflow.AcceptedDefects[i], AcceptedDefectBrush, plot.Y + (i + 0.5) * lh, size);
				}
			}
			dc.DrawLine(PositionPen, new Point(X(position), plot.Top), new Point(X(position), plot.Bottom));
			// The circle is skipped when nothing is selected (position below 0) or the lane is not
			// active.
			if (selected != null && selected.DefectPosition >= 0 && selected.Lane >= 0 && selected.Lane < activeLanes)
			{
				double r = Math.Max(6.0, lh / 2);
				dc.DrawEllipse(null, SelectedPen, new Point(X(selected.DefectPosition), plot.Y + (selected.Lane + 0.5) * lh), r, r);
			}
			// The rubber band appears only for new-zone or zoom drags, not while moving a zone
			// edge.
			if (down.HasValue && drag.HasValue && movingZone == null)
			{
				dc.DrawRectangle(DragBrush, null, new Rect(down.Value, drag.Value));
			}
			dc.Pop();
		}

		private void DrawDefects(DrawingContext dc, nqListLaneError defects, Brush brush, double y, double size)
		{
			double start = ViewStart, stop = ViewStop;
			foreach (LaneError e in defects)
			{
				if (e.DefectPosition >= start && e.DefectPosition <= stop)
				{
					dc.DrawRectangle(brush, null, new Rect(X(e.DefectPosition) - size / 2, y - size / 2, size, size));
				}
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			Point p = e.GetPosition(this);
			down = p;
			drag = null;
			movingZone = null;
			if (IsDraggingUserWasteZoneEnabled && data != null)
			{
				// The first zone whose height covers the point and whose left or right edge lies
				// within DragPixels is grabbed. When both edges are in reach, Start is the one
				// moved.
				foreach (nqUserWasteZone zone in data.Workflow.UserWasteZoneCollection)
				{
					Rect r = WasteRect(zone);
					if (p.Y >= r.Top && p.Y <= r.Bottom && (Math.Abs(p.X - r.Left) <= DragPixels || Math.Abs(p.X - r.Right) <= DragPixels))
					{
						movingZone = zone;
						movingStart = Math.Abs(p.X - X(zone.Start)) <= DragPixels;
						break;
					}
				}
			}
			// With the mouse captured, move and release still arrive here when the pointer leaves
			// the control mid-drag.
			CaptureMouse();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (!down.HasValue)
			{
				return;
			}
			Point p = e.GetPosition(this);
			// Only horizontal movement starts a drag; once started, every move updates it.
			if (drag.HasValue || Math.Abs(p.X - down.Value.X) > DragPixels)
			{
				drag = p;
				if (movingZone != null)
				{
					if (movingStart)
					{
						// The edge may be dragged past the other one; ZoneRect orders the two, so
						// drawing stays correct.
						movingZone.Start = Pos(p.X);
					}
					else
					{
						movingZone.Stop = Pos(p.X);
					}
				}
				InvalidateVisual();
			}
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonUp(e);
			if (!down.HasValue)
			{
				return;
			}
			Point p0 = down.Value, p = e.GetPosition(this);
			bool dragged = drag.HasValue;
			down = drag = null;
			ReleaseMouseCapture();
			// The press and release corners are ordered, so a drag in any direction gives start ≤
			// stop and laneStart ≤ laneStop.
			double start = Pos(Math.Min(p0.X, p.X)), stop = Pos(Math.Max(p0.X, p.X));
			int laneStart = Row(Math.Min(p0.Y, p.Y)), laneStop = Row(Math.Max(p0.Y, p.Y));
			// Priority runs: moving an edge, a new waste zone, an ignore zone, then zoom. A drag
			// with none of these enabled does nothing; a release without a drag is a click.
			if (dragged && movingZone != null)
			{
				// IsMoveConfirmed is true only while the UserWasteZoneChanged handlers run.
				movingZone.IsMoveConfirmed = true;
				UserWasteZoneChanged?.Invoke(new UserWasteZoneDefinitionEventArgs { IsWebZone = movingZone.IsWebZone, Start = movingZone.Start, Stop = movingZone.Stop, LaneStart = movingZone.LaneStart, LaneStop = movingZone.LaneStop });
				movingZone.IsMoveConfirmed = false;
			}
			else if (dragged && IsDraggingUserWasteZoneEnabled)
			{
				UserWasteZoneDefined?.Invoke(new UserWasteZoneDefinitionEventArgs { IsWebZone = IsCreateWebUserWasteZones, Start = start, Stop = stop, LaneStart = laneStart, LaneStop = laneStop });
			}
			else if (dragged && IsDraggingUserIgnoreZoneEnabled)
			{
				UserIgnoreZoneDefined?.Invoke(new UserIgnoreZoneDefinitionEventArgs { Start = start, Stop = stop, LaneStart = laneStart, LaneStop = laneStop });
			}
			else if (dragged && IsDraggingZoomEnabled)
			{
				SetView(start, stop);
			}
			else if (!dragged)
			{
				Click(p);
			}
			movingZone = null;
			InvalidateVisual();
		}

		private void Click(Point p)
		{
			if (data == null)
			{
				return;
			}
			DefectWorkflowData workflow = data.Workflow;
			int lane = Row(p.Y);
			if (IsDraggingLaneEnabled)
			{
				// The second argument is the first lane flagged Selected, or −1 when none is.
				LaneClicked?.Invoke(lane, Array.FindIndex(workflow.UserLaneState, s => (s & nqLaneState.Selected) != 0));
			}
			else if (IsDraggingUserWasteZoneEnabled)
			{
				// The first zone containing the point toggles; any others under it stay as they
				// were.
				nqUserWasteZone zone = workflow.UserWasteZoneCollection.Find(z => WasteRect(z).Contains(p));
				if (zone != null)
				{
					zone.IsSelected = !zone.IsSelected;
				}
			}
			else if (IsDraggingUserIgnoreZoneEnabled)
			{
				foreach (nqUserIgnoreZone zone in workflow.UserIgnoreZoneCollection)
				{
					// Every ignore zone is set: the zone hit becomes selected and all the others
					// are cleared, so a click on empty space deselects all.
					zone.IsSelected = ZoneRect(zone.Start, zone.Stop, zone.LaneStart, zone.LaneStop).Contains(p);
				}
			}
			else
			{
				LaneError best = null;
				foreach (LaneError e in data.Defects[lane].Concat(workflow.AcceptedDefects[lane]))
				{
					// This picks the nearest defect within 6 px on the clicked lane. On a tie the
					// earlier one is kept, so unaccepted defects come before accepted ones.
					if (Math.Abs(X(e.DefectPosition) - p.X) <= 6.0 && (best == null || Math.Abs(X(e.DefectPosition) - p.X) < Math.Abs(X(best.DefectPosition) - p.X)))
					{
						best = e;
					}
				}
				if (best != null)
				{
					Select(best);
				}
			}
		}

		private void Select(LaneError e)
		{
			selected = new SelectedDefectEntry { Lane = e.Lane, DefectPosition = e.DefectPosition, DefectStorageIndex = e.DefectStorageIndex, EventStorageIndex = e.EventStorageIndex };
			InvalidateVisual();
			DefectClicked?.Invoke(selected);
		}

		private void SetView(double start, double stop)
		{
			start = Math.Max(minimum, start);
			stop = Math.Min(maximum, stop);
			// The range is clamped to Minimum..Maximum and falls back to the full view when it is
			// empty or covers everything. With 0..1000, (−50, 400) becomes 0..400, while (200,
			// 100) gives the full view.
			fullView = stop <= start || (start <= minimum && stop >= maximum);
			viewStart = start;
			viewStop = stop;
			InvalidateVisual();
		}

		public void ZoomIn()
		{
			// The width is halved around the centre: 0..400 becomes 100..300. ZoomOut doubles it,
			// so 100..300 becomes 0..400, then clamps.
			double c = (ViewStart + ViewStop) / 2, w = (ViewStop - ViewStart) / 4;
			SetView(c - w, c + w);
		}

		public void ZoomOut()
		{
			double c = (ViewStart + ViewStop) / 2, w = ViewStop - ViewStart;
			SetView(c - w, c + w);
		}

		public void Zoom100()
		{
			fullView = true;
			InvalidateVisual();
		}

		public void NavigateViewToMaximum()
		{
			if (!fullView)
			{
				double w = viewStop - viewStart;
				// The width is kept: with width 200 and Maximum 1000, the view becomes 800..1000.
				viewStart = Math.Max(minimum, maximum - w);
				viewStop = maximum;
			}
			InvalidateVisual();
		}

		/// <summary>
		/// Switches between the whole roll and the last zoomed view; the button tells what the next click does.
		/// </summary>
		public void ToggleFullScale(ContentControl button)
		{
			if (!fullView)
			{
				lastStart = viewStart;
				lastStop = viewStop;
				Zoom100();
			}
			else
			{
				// If no zoomed view was saved yet, lastStart and lastStop are both 0, and SetView
				// keeps the full view.
				SetView(lastStart, lastStop);
			}
			button.Content = fullView ? "Last View" : "Full Scale";
		}

		public void Freeze(bool raiseEvent)
		{
			// Only Follow reads the flag, so freezing stops auto-scrolling and nothing else.
			frozen = true;
			if (raiseEvent)
			{
				FreezeChanged?.Invoke(true);
			}
		}

		public void UnFreeze(bool raiseEvent)
		{
			frozen = false;
			if (raiseEvent)
			{
				FreezeChanged?.Invoke(false);
			}
		}

		public void FindAndSelectNextDefect(SelectedDefectEntry entry)
		{
			FindAndSelect(entry, 1);
		}

		public void FindAndSelectPreviousDefect(SelectedDefectEntry entry)
		{
			FindAndSelect(entry, -1);
		}

		/// <summary>
		/// The nearest defect (accepted or not) on an active lane after (direction 1) or before (-1) the entry,
		/// ordered by position, then lane; with no entry selected, the first or the last one.
		/// </summary>
		private void FindAndSelect(SelectedDefectEntry entry, int direction)
		{
			if (data == null)
			{
				return;
			}
			// A negative position means no current selection. The condition then accepts every
			// defect, and the best one is the first (direction 1) or the last (−1).
			bool none = entry.DefectPosition < 0;
			LaneError best = null;
			for (int i = 0; i < activeLanes; i++)
			{
				foreach (LaneError e in data.Defects[i].Concat(data.Workflow.AcceptedDefects[i]))
				{
					// A defect is a candidate when it lies on the requested side of the entry; it
					// replaces best when it is closer to the entry, so the nearest one wins.
					if ((none || Compare(e, entry.DefectPosition, entry.Lane) == direction) && (best == null || Compare(e, best.DefectPosition, best.Lane) == -direction))
					{
						best = e;
					}
				}
			}
			if (best == null)
			{
				return;
			}
			// A zoomed view is re-centred on the found defect with its width unchanged; the full
			// view needs no move.
			if (!fullView && (best.DefectPosition < viewStart || best.DefectPosition > viewStop))
			{
				double w = (viewStop - viewStart) / 2;
				SetView(best.DefectPosition - w, best.DefectPosition + w);
			}
			Select(best);
		}

		private static int Compare(LaneError e, double position, int lane)
		{
			int c = e.DefectPosition.CompareTo(position);
			// Position decides first and lane breaks ties; the result is −1, 0 or 1. The entry
			// itself compares as 0 and is never chosen as its own next defect.
			return Math.Sign(c != 0 ? c : e.Lane.CompareTo(lane));
		}

		public void ResizeDefectSelectionVisual(SelectedDefectEntry entry)
		{
			// A new entry is filled through CopyFrom rather than keeping the caller's object.
			selected = new SelectedDefectEntry();
			selected.CopyFrom(entry);
			InvalidateVisual();
		}

		public void HideSelectedDefectAndEventVisuals()
		{
			selected = null;
			InvalidateVisual();
		}
	}
}
