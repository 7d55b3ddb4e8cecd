using System;
using System.Windows;
using System.Windows.Media.Imaging;
using TubeBase;

namespace TubeWpfControls.Zoom
{
	/// <summary>
	/// The whole image with its mask overlay and waste lanes shaded; a click centres the viewer there.
	/// </summary>
	public class nqWpfZoomPartMinimap : FrameworkElement
	{
		public BitmapSource Bitmap { get; set; }
		public BitmapSource BitmapOverlay { get; set; }
		public WasteInfo WasteInfo { get; set; }
		public nqWpfZoomImageViewer ZoomPartViewer { get; set; }

		public void ShowFullSize()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}

	/// <summary>
	/// Shows a part of an image, with its mask overlay, enlarged.
	/// </summary>
	public class nqWpfZoomImageViewer : FrameworkElement
	{
	}

	public class nqWpfZoomImageViewWindow : Window
	{
		public BitmapSource Bitmap { get; set; }
		public BitmapSource BitmapOverlay { get; set; }
		public WasteInfo WasteInfo { get; set; }
		public nqWpfZoomImageViewer Viewer { get; } = new nqWpfZoomImageViewer();

		public void SetWindowLocation()
		{
			throw new NotImplementedException("WPF controls: roll map, zoom, roll management, file dialog");
		}
	}
}
