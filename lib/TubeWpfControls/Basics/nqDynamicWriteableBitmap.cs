using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Native
{
	/// <summary>
	/// A WriteableBitmap that is made anew only when its size or format changes.
	/// </summary>
	public class nqDynamicWriteableBitmap
	{
		private BitmapPalette palette;

		public WriteableBitmap Source { get; private set; }

		public nqDynamicWriteableBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
		{
			Create(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
		}

		/// <summary>
		/// True when a new bitmap was made.
		/// </summary>
		public bool ReArrange(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
		{
			if (Source.PixelWidth == pixelWidth && Source.PixelHeight == pixelHeight && Source.Format == pixelFormat && this.palette == palette)
			{
				return false;
			}
			Create(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
			return true;
		}

		private void Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, PixelFormat pixelFormat, BitmapPalette palette)
		{
			this.palette = palette;
			Source = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, pixelFormat, palette);
		}
	}

	public static class ExclusiveNativeBufferBitmapExtension
	{
		public static void WritePixels1Bpp(this ExclusiveNativeBuffer buffer, ref nqDynamicWriteableBitmap bitmap, int x, int y, int width, int height, int offset)
		{
			WritePixels(buffer, bitmap, x, y, width, height, offset, 1);
		}

		public static void WritePixels4Bpp(this ExclusiveNativeBuffer buffer, ref nqDynamicWriteableBitmap bitmap, int x, int y, int width, int height, int offset)
		{
			WritePixels(buffer, bitmap, x, y, width, height, offset, 4);
		}

		/// <summary>
		/// The rows keep the buffer's stride (ColumnsInUse), even when fewer columns are written.
		/// </summary>
		private static void WritePixels(ExclusiveNativeBuffer buffer, nqDynamicWriteableBitmap bitmap, int x, int y, int width, int height, int offset, int bytesPerPixel)
		{
			bitmap.Source.WritePixels(new Int32Rect(x, y, width, height), buffer.Buffer, buffer.ColumnsInUse * bytesPerPixel, offset);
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
			Stopwatch watch = Stopwatch.StartNew();
			while (!thread.Join(10))
			{
				if (watch.ElapsedMilliseconds >= milliseconds)
				{
					return false;
				}
				Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
			}
			return true;
		}
	}
}
