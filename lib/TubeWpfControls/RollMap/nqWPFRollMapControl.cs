using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TubeContracts.Rollmap;
using TubeSystem.Objects;

namespace TubeWpfControls.RollMap
{
	/// <summary>
	/// Draws a roll map: lanes across, the position along the web, defects, zones and track events.
	/// </summary>
	public class nqWPFRollMapControl : FrameworkElement, IDefectPresenter, IBookmarksPresenter
	{
		public event Action<SelectedDefectEntry> DefectClicked;
		public event Action<UserWasteZoneDefinitionEventArgs> UserWasteZoneDefined;
		public event Action<UserWasteZoneDefinitionEventArgs> UserWasteZoneChanged;
		public event Action<UserIgnoreZoneDefinitionEventArgs> UserIgnoreZoneDefined;
		public event Action<int, int> LaneClicked;
		public event Action<bool> FreezeChanged;

		public Brush AcceptedDefectBrush { get; set; } = Brushes.LimeGreen;
		public int ActiveLanes { get; set; } = 1;
		public double Minimum { get; set; }
		public double Maximum { get; set; }
		public double Position { get; set; }
		public double InnerMargin { get; set; }
		public bool IsCreateWebUserWasteZones { get; set; }
		public bool IsDraggingZoomEnabled { get; set; }
		public bool IsDraggingUserWasteZoneEnabled { get; set; }
		public bool IsDraggingUserIgnoreZoneEnabled { get; set; }
		public bool IsDraggingLaneEnabled { get; set; }
		public bool IsRunning { get; set; }

		public void DefectsChanged(DefectsData defectsData, NotifyAction action)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void BookmarksChanged(DefectsData defectsData, NotifyAction action)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void ZoomIn()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void ZoomOut()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void Zoom100()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void NavigateViewToMaximum()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void ToggleFullScale(ContentControl button)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void Freeze(bool raiseEvent)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void UnFreeze(bool raiseEvent)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void FindAndSelectNextDefect(SelectedDefectEntry entry)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void FindAndSelectPreviousDefect(SelectedDefectEntry entry)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void ResizeDefectSelectionVisual(SelectedDefectEntry entry)
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}

		public void HideSelectedDefectAndEventVisuals()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}
}
