using System;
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

		public void Lock()
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public void Unlock()
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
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
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public static void AsDefectMaskToByteBuffer(nqDefectFileEntry entry, ExclusiveNativeBuffer buffer)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}

		public static void AsReferenceImageToBuffer(nqDefectFileEntry entry, ExclusiveNativeBuffer buffer)
		{
			throw new NotImplementedException("Defect images: buffers, bitmaps and the viewing thread");
		}
	}
}
