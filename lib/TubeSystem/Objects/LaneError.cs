using System;
using System.Collections.Generic;

namespace TubeSystem.Objects
{
	/// <summary>
	/// A defect (or a track event) on a lane at a position along the web.
	/// </summary>
	public class LaneError
	{
		public int Lane;
		public double DefectPosition;
		public int DefectStorageIndex;
		public int EventStorageIndex;
	}

	public class nqListLaneError : List<LaneError>
	{
	}

	[Flags]
	public enum nqLaneState
	{
		None = 0,
		Selected = 1,
		UserDisabled = 2
	}

	public class nqWasteStartStop
	{
		public double Start;
		public double Stop;
	}

	/// <summary>
	/// A waste zone drawn by the user; a web zone covers every lane.
	/// </summary>
	public class nqUserWasteZone : nqWasteStartStop
	{
		public bool IsWebZone;
		public int LaneStart;
		public int LaneStop;
		public bool IsSelected;
		public bool IsMoveConfirmed;
	}

	public class SelectedDefectEntry
	{
		public int Lane;
		/// <summary>
		/// Below zero when no defect is selected.
		/// </summary>
		public double DefectPosition = -1.0;
		public int DefectStorageIndex;
		public int EventStorageIndex;
		/// <summary>
		/// 0 when a toggle changed nothing.
		/// </summary>
		public int State;

		public void Reset()
		{
			Lane = 0;
			DefectPosition = -1.0;
			DefectStorageIndex = 0;
			EventStorageIndex = 0;
			State = 0;
		}

		public void CopyFrom(SelectedDefectEntry entry)
		{
			Lane = entry.Lane;
			DefectPosition = entry.DefectPosition;
			DefectStorageIndex = entry.DefectStorageIndex;
			EventStorageIndex = entry.EventStorageIndex;
			State = entry.State;
		}
	}

	public enum NotifyAction
	{
		DataChanged,
		WorkflowChanged,
		Cleared
	}
}

namespace TubeSystem.Objects.Workflow
{
	public class nqUserIgnoreZone
	{
		public double Start;
		public double Stop;
		public int LaneStart;
		public int LaneStop;
		public bool IsSelected;
	}
}
