/*
 * Copies the pixels of a native buffer into a reusable writeable bitmap, either as 8-bit indexed
 * with a palette or as 32-bit Bgr. Each full overload builds the bitmap when the ref is null, or
 * otherwise reshapes the existing one with ReArrange. It then locks the buffer, writes the pixels
 * and unlocks in a finally block. The short overloads take the height from RowsInUse and the width
 * from ColumnsInUse minus a cut-off, then call the full overload.
 */
using Native;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using TubeBase;

namespace TubeWorkflowEditor
{
	public static class nqBufferUtilities
	{
		public static bool Create8BitIndexedImage(ExclusiveNativeBuffer aInputBuffer, BitmapPalette aBitmapPalette, ref nqDynamicWriteableBitmap aOutputBitmap, int aPixelWidth, int aPixelHeight, double aDpiX, double aDpiY)
		{
			// Stays false when aInputBuffer is null, so the caller gets false and aOutputBitmap is
			// left as passed.
			bool NewWBCreated = false;

			if (aInputBuffer != null)
			{
				if (aOutputBitmap == null)
				{
					aOutputBitmap = new nqDynamicWriteableBitmap(aPixelWidth, aPixelHeight, aDpiX, aDpiY, PixelFormats.Indexed8, aBitmapPalette);
					NewWBCreated = true;
				}
				else
				{
					// The existing bitmap is kept, and the caller gets whatever ReArrange reports
					// as this method's result.
					NewWBCreated = aOutputBitmap.ReArrange(aPixelWidth, aPixelHeight, aDpiX, aDpiY, PixelFormats.Indexed8, aBitmapPalette);
				}

				// The copy runs between Lock and Unlock, so the buffer stays locked while pixels
				// are written into the bitmap, and is unlocked also when the copy throws.
				aInputBuffer.Lock();
				try
				{
					aInputBuffer.WritePixels1Bpp(ref aOutputBitmap, 0, 0, aPixelWidth, aPixelHeight, 0);
				}
				finally
				{
					aInputBuffer.Unlock();
				}
			}

			return NewWBCreated;
		}

		public static bool Create8BitIndexedImage(ExclusiveNativeBuffer aInputBuffer, BitmapPalette aBitmapPalette, ref nqDynamicWriteableBitmap aOutputBitmap, double aDpiX, double aDpiY, int aWidthCutOff)
		{
			// Width example: ColumnsInUse 1024 with aWidthCutOff 24 gives a 1000-pixel-wide bitmap
			// that keeps the buffer's full height.
			return Create8BitIndexedImage(aInputBuffer, aBitmapPalette, ref aOutputBitmap, aInputBuffer.ColumnsInUse-aWidthCutOff, aInputBuffer.RowsInUse, aDpiX, aDpiY);
		}

		public static bool CreateBgr32Image(ExclusiveNativeBuffer aInputBuffer, ref nqDynamicWriteableBitmap aOutputBitmap, int aPixelWidth, int aPixelHeight, double aDpiX, double aDpiY)
		{
			bool NewWBCreated = false;

			if (aInputBuffer != null)
			{
				if (aOutputBitmap == null)
				{
					aOutputBitmap = new nqDynamicWriteableBitmap(aPixelWidth, aPixelHeight, aDpiX, aDpiY, PixelFormats.Bgr32, null);
					NewWBCreated = true;
				}
				else
				{
					NewWBCreated = aOutputBitmap.ReArrange(aPixelWidth, aPixelHeight, aDpiX, aDpiY, PixelFormats.Bgr32, null);
				}

				// Same pairing as the indexed variant, so the buffer is unlocked even when
				// WritePixels4Bpp throws.
				aInputBuffer.Lock();
				try
				{
					aInputBuffer.WritePixels4Bpp(ref aOutputBitmap, 0, 0, aPixelWidth, aPixelHeight, 0);
				}
				finally
				{
					aInputBuffer.Unlock();
				}
			}

			return NewWBCreated;
		}

		public static bool CreateBgr32Image(ExclusiveNativeBuffer aInputBuffer, ref nqDynamicWriteableBitmap aOutputBitmap, double aDpiX, double aDpiY, int aWidthCutOff)
		{
			// The cut-off trims columns only, for example 640 columns with a cut-off of 0 keeps
			// all 640.
			return CreateBgr32Image(aInputBuffer, ref aOutputBitmap, aInputBuffer.ColumnsInUse - aWidthCutOff, aInputBuffer.RowsInUse, aDpiX, aDpiY);
		}
	}
}
