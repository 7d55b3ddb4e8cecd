using System.Collections.Generic;
using TubeSystem.Objects;

namespace TubeContracts.Rollmap
{
	/// <summary>
	/// Shows the defects of a DefectsData and its workflow; told of every change.
	/// </summary>
	public interface IDefectPresenter
	{
		void DefectsChanged(DefectsData defectsData, NotifyAction action);
	}

	/// <summary>
	/// Shows the track events (bookmarks) of a DefectsData.
	/// </summary>
	public interface IBookmarksPresenter
	{
		void BookmarksChanged(DefectsData defectsData, NotifyAction action);
	}

	public class nqDefectPresentersRegistrar
	{
		public IDefectPresenter Presenter { get; set; }
	}

	public class nqBookmarksPresentersRegistrar
	{
		public readonly List<IBookmarksPresenter> Presenters = new List<IBookmarksPresenter>();

		public void RegisterPresenter(IBookmarksPresenter presenter)
		{
			if (!Presenters.Contains(presenter))
			{
				Presenters.Add(presenter);
			}
		}

		public void UnregisterPresenter(IBookmarksPresenter presenter)
		{
			Presenters.Remove(presenter);
		}
	}

	public class UserWasteZoneDefinitionEventArgs
	{
		public bool IsWebZone;
		public double Start;
		public double Stop;
		public int LaneStart;
		public int LaneStop;
	}

	public class UserIgnoreZoneDefinitionEventArgs
	{
		public double Start;
		public double Stop;
		public int LaneStart;
		public int LaneStop;
	}
}
