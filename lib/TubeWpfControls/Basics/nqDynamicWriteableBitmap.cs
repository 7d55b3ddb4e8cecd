using System;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Native
{
	/// <summary>
	/// A WriteableBitmap that is made anew only when its size or format changes.
	/// </summary>
	public class nqDynamicWriteableBitmap
	{
		public WriteableBitmap Source { get; private set; }

		public nqDynamicWriteableBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		/// <summary>
		/// True when a new bitmap was made.
		/// </summary>
		public bool ReArrange(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}
	}

	public static class ExclusiveNativeBufferBitmapExtension
	{
		public static void WritePixels1Bpp(this ExclusiveNativeBuffer buffer, ref nqDynamicWriteableBitmap bitmap, int x, int y, int width, int height, int offset)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public static void WritePixels4Bpp(this ExclusiveNativeBuffer buffer, ref nqDynamicWriteableBitmap bitmap, int x, int y, int width, int height, int offset)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}
	}
}

namespace TubeWpfControls
{
	public static class ThreadEx
	{
		/// <summary>
		/// Joins the thread while the dispatcher keeps pumping; false when it did not end in time.
		/// </summary>
		public static bool JoinWithPumping(Thread thread, int milliseconds)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}
	}
}
