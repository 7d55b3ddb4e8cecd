/*
 * The constructor empties the static SequentialTasks.ConcurrentTasksQLink queue before each test.
 * The theory writes two defect entries, reopens the file read-only and hands it to an
 * nQLinkDynamicRollMapProcessingClass worker in offline or online mode. It then selects one
 * storage index and expects exactly one ShowDefectImageTask, which carries the waste mask and the
 * ticket. Offline, the worker must copy the entry's images into the buffers; online, it must leave
 * them zero. The fact checks that Dispose alone stops the worker's thread.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Native;
using TubeBase;
using TubeRecorder.DefectFile;
using TubeSystem.Objects;
using Xunit;

namespace TubeWorkflowEditor.Tests
{
	// One class: SequentialTasks.ConcurrentTasksQLink is static and shared by these tests.
	public class DefectImageTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so this loop drops any task an earlier test
		/// left in the static queue. TryTake without a timeout returns false as soon as the queue
		/// is empty.
		/// </summary>
		public DefectImageTests()
		{
			while (SequentialTasks.ConcurrentTasksQLink.TryTake(out _))
			{
			}
		}

		/// <summary>
		/// Each image is filled with bytes taken from the lane, so a copied buffer shows which
		/// entry it came from. For lane 5 at 6x4 this gives 96 defect bytes of 6, 96 reference
		/// bytes of 105 and 24 mask bytes of 255.
		/// </summary>
		private static nqDefectFileEntry Entry(int lane, int w, int h)
		{
			return new nqDefectFileEntry
			{
				CurrentRepeatNumber = (ulong)lane * 10, Position = lane * 10, Lane = lane, ImageWidth = w, ImageHeight = h,
				DefectImage = Enumerable.Repeat((byte)(lane + 1), w * h * 4).ToArray(),
				MaskImage = Enumerable.Repeat((byte)255, w * h).ToArray(),
				ReferenceImage = Enumerable.Repeat((byte)(lane + 100), w * h * 4).ToArray()
			};
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void SelectionReadsTheEntryCopiesItOfflineAndQueuesTheTask(bool online)
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			DefectImageBuffers buffers = new DefectImageBuffers(new ExclusiveNativeBuffer(-1, 16, 16, false), new ExclusiveNativeBuffer(-1, 16, 16, false), new ExclusiveNativeBuffer(-1, 16, 16, false));
			RollTicket ticket = new RollTicket();
			try
			{
				using (nqDefectFile writer = new nqDefectFile(dir, "rollmap", 32u, 8u, 6, 4))
				{
					// The entries get storage indices 0 and 1 in this order, so selecting index 1
					// below must load the lane 5 entry.
					writer.AppendEntry(Entry(2, 6, 4));
					writer.AppendEntry(Entry(5, 6, 4));
				}
				using (nqDefectFile file = new nqDefectFile(dir, "rollmap", true))
				using (nQLinkDynamicRollMapProcessingClass processing = new nQLinkDynamicRollMapProcessingClass(buffers, null, null, !online))
				{
					// A reused worker takes the mode of the file it is given, as CreateRollMapProcessingClass reuses it.
					processing.SetDefectFile(file, ticket, online);
					// The mask 0x5 sets bits 0 and 2; the task must carry it unchanged.
					processing.SelectStorageIndicies(1, -1, 0x5u);
					Assert.True(SequentialTasks.ConcurrentTasksQLink.TryTake(out SequentialTask task, 5000));
					ShowDefectImageTask show = Assert.IsType<ShowDefectImageTask>(task);
					Assert.Equal(0x5u, show.WasteMask);
					Assert.Same(ticket, show.RollTicket);
					Assert.Equal(5, file.CurrentEntry.Lane);
					// A second wait of 100 ms proves that one selection queues only one task.
					Assert.False(SequentialTasks.ConcurrentTasksQLink.TryTake(out _, 100));
					if (online)
					{
						// Online the window copies the entry itself.
						Assert.Equal(0, buffers.Defect.ColumnsInUse);
						Assert.All(new[] { buffers.Defect, buffers.Mask, buffers.Reference }, b => Assert.All(b.Buffer, x => Assert.Equal(0, x)));
						return;
					}
					// Only the entry's 6x4 region counts as in use. The first 96 bytes (6*4*4)
					// must equal the entry, and the mask holds 24 bytes of 255 followed by a 0,
					// which shows the copy stopped at the mask's size.
					Assert.All(new[] { buffers.Defect, buffers.Mask, buffers.Reference }, b => Assert.Equal((6, 4), (b.ColumnsInUse, b.RowsInUse)));
					Assert.Equal(Entry(5, 6, 4).DefectImage, buffers.Defect.Buffer.Take(96));
					Assert.Equal(Entry(5, 6, 4).ReferenceImage, buffers.Reference.Buffer.Take(96));
					Assert.Equal(Enumerable.Repeat((byte)255, 24).Concat(new byte[] { 0 }), buffers.Mask.Buffer.Take(25));
				}
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DisposeEndsTheWorker()
		{
			nQLinkDynamicRollMapProcessingClass processing = new nQLinkDynamicRollMapProcessingClass(null, null, null, false);
			processing.Dispose();
			// Stopped right after Dispose returns means Dispose waits for the thread to end, not
			// just signals it.
			Assert.Equal(ThreadState.Stopped, processing.ThreadState);
		}
	}
}
