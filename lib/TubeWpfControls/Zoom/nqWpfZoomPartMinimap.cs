using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using TubeBase;

namespace TubeWpfControls.Zoom
{
	/// <summary>
	/// An image with its mask overlay and the waste information to shade; a change redraws it.
	/// </summary>
	public abstract class nqWpfZoomImageElement : FrameworkElement
	{
		protected BitmapSource bitmap, bitmapOverlay;
		protected WasteInfo wasteInfo;

		public BitmapSource Bitmap
		{
			get { return bitmap; }
			set { bitmap = value; InvalidateVisual(); }
		}

		public BitmapSource BitmapOverlay
		{
			get { return bitmapOverlay; }
			set { bitmapOverlay = value; InvalidateVisual(); }
		}

		public WasteInfo WasteInfo
		{
			get { return wasteInfo; }
			set { wasteInfo = value; InvalidateVisual(); }
		}
	}

	/// <summary>
	/// The whole image with its mask overlay and waste lanes shaded; a click centres the viewer there.
	/// </summary>
	public class nqWpfZoomPartMinimap : nqWpfZoomImageElement
	{
		private static readonly Pen PartPen = new Pen(Brushes.Yellow, 1.0);

		public nqWpfZoomImageViewer ZoomPartViewer { get; set; }

		/// <summary>
		/// The image fitted into the control (uniform), centred.
		/// </summary>
		private Rect ImageRect
		{
			get
			{
				double s = Math.Min(ActualWidth / bitmap.PixelWidth, ActualHeight / bitmap.PixelHeight);
				return new Rect((ActualWidth - bitmap.PixelWidth * s) / 2, (ActualHeight - bitmap.PixelHeight * s) / 2, bitmap.PixelWidth * s, bitmap.PixelHeight * s);
			}
		}

		/// <summary>
		/// Shows the whole image and centres the viewer on its middle.
		/// </summary>
		public void ShowFullSize()
		{
			if (bitmap != null && ZoomPartViewer != null)
			{
				ZoomPartViewer.Centre = new Point(bitmap.PixelWidth / 2.0, bitmap.PixelHeight / 2.0);
			}
			InvalidateVisual();
		}

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Brushes.Black, null, new Rect(RenderSize));
			if (bitmap == null)
			{
				return;
			}
			Rect r = ImageRect;
			nqWpfZoomImageViewer.DrawImage(dc, r, bitmap, bitmapOverlay, wasteInfo);
			nqWpfZoomImageViewer viewer = ZoomPartViewer;
			if (viewer != null && viewer.ActualWidth > 0)
			{
				Rect part = viewer.VisiblePart;
				double s = r.Width / bitmap.PixelWidth;
				dc.DrawRectangle(null, PartPen, new Rect(r.X + part.X * s, r.Y + part.Y * s, part.Width * s, part.Height * s));
			}
		}

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			if (bitmap != null && ZoomPartViewer != null)
			{
				Rect r = ImageRect;
				Point p = e.GetPosition(this);
				double s = bitmap.PixelWidth / r.Width;
				ZoomPartViewer.Centre = new Point((p.X - r.X) * s, (p.Y - r.Y) * s);
				InvalidateVisual();
			}
		}
	}

	/// <summary>
	/// Shows a part of an image, with its mask overlay and waste shading, enlarged Zoom times the size that fits.
	/// </summary>
	public class nqWpfZoomImageViewer : nqWpfZoomImageElement
	{
		private static readonly Brush WasteBrush = new SolidColorBrush(Color.FromArgb(90, 255, 0, 0));
		private Point centre;

		public nqWpfZoomImageViewer()
		{
			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
		}

		public double Zoom { get; set; } = 3.0;

		/// <summary>
		/// The image point (in pixels) shown in the middle of the viewer.
		/// </summary>
		public Point Centre
		{
			get { return centre; }
			set { centre = value; InvalidateVisual(); }
		}

		/// <summary>
		/// Display units per image pixel.
		/// </summary>
		private double Scale => bitmap == null ? Zoom : Zoom * Math.Min(ActualWidth / bitmap.PixelWidth, ActualHeight / bitmap.PixelHeight);

		/// <summary>
		/// The part of the image (in pixels) that the viewer shows.
		/// </summary>
		public Rect VisiblePart => new Rect(centre.X - ActualWidth / Scale / 2, centre.Y - ActualHeight / Scale / 2, ActualWidth / Scale, ActualHeight / Scale);

		protected override void OnRender(DrawingContext dc)
		{
			dc.DrawRectangle(Brushes.Black, null, new Rect(RenderSize));
			if (bitmap == null)
			{
				return;
			}
			double s = Scale;
			dc.PushClip(new RectangleGeometry(new Rect(RenderSize)));
			DrawImage(dc, new Rect(ActualWidth / 2 - centre.X * s, ActualHeight / 2 - centre.Y * s, bitmap.PixelWidth * s, bitmap.PixelHeight * s), bitmap, bitmapOverlay, wasteInfo);
			dc.Pop();
		}

		/// <summary>
		/// Draws the image and its overlay into r and shades the vertical stripe of each waste lane
		/// (lane i is the i-th of RepeatConfig stripes, bit i of WasteMask).
		/// </summary>
		internal static void DrawImage(DrawingContext dc, Rect r, BitmapSource image, BitmapSource overlay, WasteInfo waste)
		{
			dc.DrawImage(image, r);
			if (overlay != null)
			{
				dc.DrawImage(overlay, r);
			}
			int lanes = waste?.RepeatConfig ?? 0;
			for (int i = 0; i < lanes && i < 32; i++)
			{
				if ((waste.WasteMask & (1u << i)) != 0)
				{
					dc.DrawRectangle(WasteBrush, null, new Rect(r.X + i * r.Width / lanes, r.Y, r.Width / lanes, r.Height));
				}
			}
		}
	}

	public class nqWpfZoomImageViewWindow : Window
	{
		public nqWpfZoomImageViewWindow()
		{
			Title = "Zoom";
			Width = 400;
			Height = 400;
			Content = Viewer;
		}

		public BitmapSource Bitmap
		{
			get { return Viewer.Bitmap; }
			set { Viewer.Bitmap = value; }
		}

		public BitmapSource BitmapOverlay
		{
			get { return Viewer.BitmapOverlay; }
			set { Viewer.BitmapOverlay = value; }
		}

		public WasteInfo WasteInfo
		{
			get { return Viewer.WasteInfo; }
			set { Viewer.WasteInfo = value; }
		}

		public nqWpfZoomImageViewer Viewer { get; } = new nqWpfZoomImageViewer();

		/// <summary>
		/// Puts the window at the right edge of the primary work area, at its top.
		/// </summary>
		public void SetWindowLocation()
		{
			Rect area = SystemParameters.WorkArea;
			WindowStartupLocation = WindowStartupLocation.Manual;
			Left = area.Right - Width;
			Top = area.Top;
		}
	}
}
