using System;
using System.Threading;
using TubeRecorder.DefectFile;

namespace Native
{
	/// <summary>
	/// A byte buffer for up to columns x rows pixels of 4 bytes; ColumnsInUse and RowsInUse give the image in it.
	/// </summary>
	public class ExclusiveNativeBuffer
	{
		public readonly int Id;
		public readonly int Columns;
		public readonly int Rows;
		public readonly byte[] Buffer;
		public int ColumnsInUse;
		public int RowsInUse;

		public ExclusiveNativeBuffer(int id, int columns, int rows, bool clear)
		{
			Id = id;
			Columns = columns;
			Rows = rows;
			Buffer = new byte[columns * rows * 4];
		}

		/// <summary>
		/// Keeps the worker's copy and the window's read of the buffer apart (a Monitor on the buffer).
		/// </summary>
		public void Lock()
		{
			Monitor.Enter(Buffer);
		}

		public void Unlock()
		{
			Monitor.Exit(Buffer);
		}
	}
}

namespace TubeBase
{
	using Native;

	public static class nqExclusiveNativeBufferFileExtension
	{
		public static void AsDefectImageToBuffer(nqDefectFileEntry entry, ExclusiveNativeBuffer buffer)
		{
			CopyToBuffer(entry, entry.DefectImage, buffer);
		}

		/// <summary>
		/// The mask keeps one byte a pixel.
		/// </summary>
		public static void AsDefectMaskToByteBuffer(nqDefectFileEntry entry, ExclusiveNativeBuffer buffer)
		{
			CopyToBuffer(entry, entry.MaskImage, buffer);
		}

		public static void AsReferenceImageToBuffer(nqDefectFileEntry entry, ExclusiveNativeBuffer buffer)
		{
			CopyToBuffer(entry, entry.ReferenceImage, buffer);
		}

		private static void CopyToBuffer(nqDefectFileEntry entry, byte[] image, ExclusiveNativeBuffer buffer)
		{
			buffer.Lock();
			try
			{
				System.Buffer.BlockCopy(image, 0, buffer.Buffer, 0, image.Length);
				buffer.ColumnsInUse = entry.ImageWidth;
				buffer.RowsInUse = entry.ImageHeight;
			}
			finally
			{
				buffer.Unlock();
			}
		}
	}
}
