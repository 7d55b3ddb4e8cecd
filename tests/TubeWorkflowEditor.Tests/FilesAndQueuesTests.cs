/*
 * These tests check that the editor's files and ticket queues round-trip on disk, each test in its
 * own temporary directory. The first test writes a workflow as an XML .wxp file plus a binary .wbp
 * companion and reads both back. Further tests read a defect file while it is still being written,
 * parse it into lanes with and without accepted defects, and read track events back from a .tbp
 * file. The queue tests move tickets between queue directories, check that repeated ticket reads
 * reuse one serializer, and wait for the Input queue's watcher event.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TubeBase.RollMapOffline;
using TubeRecorder.DefectFile;
using TubeStorage.Binary;
using TubeStorage.Persistence;
using TubeStorage.Xml;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.Workflow;
using TubeSystem.Workflow.DirectoryQueues;
using Xunit;

namespace TubeWorkflowEditor.Tests
{
	public class FilesAndQueuesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds the class once per test, so each test gets a fresh directory, and Dispose
		/// deletes it recursively.
		/// </summary>
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tube-fq-" + Guid.NewGuid().ToString("N"))).FullName;

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Opens the file through the base constructor in OpenOrCreateReadOnly_Shared mode, so a
		/// reader can exist while the writer is still open.
		/// </summary>
		private class SharedDefectFile : nqDefectFile
		{
			public SharedDefectFile(string directory, string name) : base(directory, name, nqDefectFileMode.OpenOrCreateReadOnly_Shared)
			{
			}
		}

		private static nqDefectFileEntry Entry(int lane, double position, ulong repeat)
		{
			// Each image is 2x3: 24 bytes at four bytes per pixel and 6 mask bytes of 255. This
			// matches the image size the defect file test creates its writer with.
			return new nqDefectFileEntry { Lane = lane, Position = position, CurrentRepeatNumber = repeat, DefectImage = new byte[2 * 3 * 4], MaskImage = Enumerable.Repeat((byte)255, 6).ToArray(), ReferenceImage = new byte[2 * 3 * 4] };
		}

		[Fact]
		public void WorkflowPairRoundTripsAsSaveAndLoadWorkflowDo()
		{
			// ChangeExtension turns this into rollmap.wbp, the binary half of the pair.
			string path = Path.Combine(dir, "rollmap.wxp");
			DefectWorkflowData saved = new DefectWorkflowData();
			// The indexer must already hold a list for lane 3 on a new DefectWorkflowData, since
			// Add is called on it directly.
			saved.AcceptedDefects[3].Add(new LaneError { Lane = 3, DefectPosition = 12.5, DefectStorageIndex = 7 });
			saved.UserWasteZoneCollection.Add(new nqUserWasteZone { IsWebZone = true, Start = 1, Stop = 4 });
			saved.UserIgnoreZoneCollection.Add(new nqUserIgnoreZone { Start = 5, Stop = 6, LaneStart = 1, LaneStop = 2 });
			saved.UserLaneState[4] = nqLaneState.UserDisabled;
			TubeScanWorkflow workflow = new TubeScanWorkflow
			{
				OrderPart = new RollTicket { RelativeDirectory = "roll-1", RollNumber = 9, RepeatConfig = 4 },
				UserWasteZones = saved.UserWasteZoneCollection,
				UserDisabledLanes = new[] { 4 }
			};
			CustomXmlSerializer.SerializeToFile(workflow, path, TubeXmlSerializeType.ToFile, "TubeScanWorkflow", nqTubeScanVersion.TubeScanAssemblyVersion, FileOptions.WriteThrough);
			BinaryTypeIO io = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
			// The header is written first, then the data; the read below keeps the same order.
			using (BinaryWriter writer = new BinaryWriter(new FileStream(Path.ChangeExtension(path, ".wbp"), FileMode.Create)))
			{
				io.WriteStart(writer);
				io.BinaryWrite(writer, saved);
			}

			Assert.Contains(nqTubeScanVersion.TubeScanAssemblyVersion.ToString(), File.ReadAllText(path));
			TubeScanWorkflow loadedXml = CustomXmlDeserializer.DeserializeTypeFile<TubeScanWorkflow>(path, TubeXmlDeserializeType.FromFile);
			Assert.Equal("roll-1", loadedXml.OrderPart.RelativeDirectory);
			Assert.Equal(4, loadedXml.OrderPart.RepeatConfig);
			Assert.Equal(new[] { 4 }, loadedXml.UserDisabledLanes);
			Assert.True(loadedXml.UserWasteZones.Single().IsWebZone);
			DefectWorkflowData loaded;
			using (BinaryReader reader = new BinaryReader(new FileStream(Path.ChangeExtension(path, ".wbp"), FileMode.Open)))
			{
				// A fresh BinaryTypeIO reads the file, so the result does not rely on state that
				// the write left in io.
				io = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
				io.ReadStart(reader);
				loaded = io.BinaryRead(reader);
			}
			LaneError accepted = loaded.AcceptedDefects[3].Single();
			Assert.Equal((3, 12.5, 7), (accepted.Lane, accepted.DefectPosition, accepted.DefectStorageIndex));
			Assert.Equal((true, 1.0, 4.0), (loaded.UserWasteZoneCollection.Single().IsWebZone, loaded.UserWasteZoneCollection[0].Start, loaded.UserWasteZoneCollection[0].Stop));
			nqUserIgnoreZone ignore = loaded.UserIgnoreZoneCollection.Single();
			Assert.Equal((5.0, 6.0, 1, 2), (ignore.Start, ignore.Stop, ignore.LaneStart, ignore.LaneStop));
			Assert.Equal(nqLaneState.UserDisabled, loaded.UserLaneState[4]);
			// Lane 3 was never set, so it must come back as None; only lane 4's state was stored.
			Assert.Equal(nqLaneState.None, loaded.UserLaneState[3]);
		}

		[Fact]
		public void DefectFileIsReadWhileWrittenAndParsedIntoLanes()
		{
			// The arguments 32, 6, 2, 3 come back below as channels, active lanes, image width and
			// height.
			using (nqDefectFile writer = new nqDefectFile(dir, "rollmap", 32, 6, 2, 3))
			{
				writer.AppendEntry(Entry(0, 5.0, 1));
				writer.AppendEntry(Entry(2, 10.0, 2));
				using (SharedDefectFile shared = new SharedDefectFile(dir, "rollmap"))
				{
					Assert.Equal(2, shared.EntryCount);
					// AppendEntry returns the new entry's storage index, here 2 for the third
					// entry: 0, 1 and 2 follow the order of appending.
					Assert.Equal(2, writer.AppendEntry(Entry(2, 7.5, 3)));
					// The shared reader sees the entry appended after it was opened, so EntryCount
					// follows the live file.
					Assert.Equal(3, shared.EntryCount);
				}
				using (nqDefectFile file = new nqDefectFile(dir, "rollmap", true))
				{
					Assert.Equal(nqDefectFile.nqDefectFileMode.OpenReadOnly, file.Mode);
					Assert.Equal((32u, 6u, 2, 3), (file.NumberOfChannels, file.NumberOfActiveLanes, file.ImageWidth, file.ImageHeight));
					DefectsData data = new DefectsData(null, null);
					nqRollMapOffline.ParseRollMap(file, data);
					// Minimum stays 0.0 even though the lowest position is 5.0; Maximum is the
					// largest position, 10.0.
					Assert.Equal((0.0, 10.0), (data.Minimum, data.Maximum));
					Assert.Equal(new[] { 0 }, data.Defects[0].Select(d => d.DefectStorageIndex));
					// Lane 2 keeps the file's order (index 1 at 10.0, then index 2 at 7.5), not
					// the order of positions.
					Assert.Equal(new[] { (1, 10.0), (2, 7.5) }, data.Defects[2].Select(d => (d.DefectStorageIndex, d.DefectPosition)));

					DefectWorkflowData skip = new DefectWorkflowData();
					skip.AcceptedDefects[2].Add(new LaneError { Lane = 2, DefectPosition = 10.0, DefectStorageIndex = 1 });
					skip.AcceptedDefects[0].Add(new LaneError { Lane = 0, DefectPosition = 7.5 });
					// Lane 2's accepted defect matches index 1 at 10.0 and is dropped. Lane 0's
					// accepted defect has index 0 but position 7.5, so the lane 0 defect at 5.0
					// stays. Parsing again into the same data leaves one defect on lane 0, not
					// two, and Maximum stays 10.0.
					nqRollMapOffline.ParseRollMapAndSkipWorkflowData(file, data, skip);
					Assert.Equal(10.0, data.Maximum);
					Assert.Single(data.Defects[0]);
					Assert.Equal(new[] { 2 }, data.Defects[2].Select(d => d.DefectStorageIndex));

					// Index 1 is the second entry appended (lane 2, position 10.0, repeat 2).
					file.ReadEntry(1);
					Assert.Equal((2UL, 10.0, 2), (file.CurrentEntry.CurrentRepeatNumber, file.CurrentEntry.Position, file.CurrentEntry.Lane));
					Assert.Equal(6, file.CurrentEntry.MaskImage.Count(b => b == 255));
					Assert.Equal(24, file.CurrentEntry.DefectImage.Length);
				}
			}
		}

		[Fact]
		public void TrackEventsFileIsReadIntoDefectsData()
		{
			DefectsData written = new DefectsData(null, null);
			written.TrackEvents[1].Add(new LaneError { Lane = 1, DefectPosition = 3.0, EventStorageIndex = 4 });
			string tbp = Path.Combine(dir, "rollmap.tbp");
			BinaryTypeIO io = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
			using (BinaryWriter writer = new BinaryWriter(new FileStream(tbp, FileMode.Create)))
			{
				// The data is written twice, first through IBinaryAccess and then as a typed
				// object, and it is read back below in the same two steps.
				io.WriteStart(writer);
				((IBinaryAccess)written).BinaryWrite(io, writer);
				io.BinaryWrite(writer, written);
			}
			DefectsData data = new DefectsData(null, null);
			// This blank placeholder must be gone after the read, so the read replaces lane 1's
			// list instead of appending to it.
			data.TrackEvents[1].Add(new LaneError());
			using (BinaryReader reader = new BinaryReader(new FileStream(tbp, FileMode.Open)))
			{
				io.ReadStart(reader);
				((IBinaryAccess)data).BinaryRead(io, reader, 0);
				DefectsData typed = io.BinaryRead(reader);
				Assert.Equal(4, typed.TrackEvents[1].Single().EventStorageIndex);
			}
			LaneError track = data.TrackEvents[1].Single();
			Assert.Equal((1, 3.0, 4), (track.Lane, track.DefectPosition, track.EventStorageIndex));
		}

		[Fact]
		public void QueuesMoveTicketsAsSetOrderStatusDoes()
		{
			// The constructor creates the five queue directories under Queues.
			PressRollTicketQueues queues = new PressRollTicketQueues(dir);
			foreach (string name in new[] { "Input", "Production", "Sealed", "Skipped", "Deleted" })
			{
				Assert.True(Directory.Exists(Path.Combine(dir, "Queues", name)));
			}
			RollTicket[] tickets = new[] { "r1", "r2", "r3" }.Select(n => new RollTicket { RelativeDirectory = n, ProductName = "P" + n }).ToArray();
			// The tickets are enqueued as r3, r2, r1. Backdating r2's item file then makes Peek
			// return r2, so Peek follows the oldest write time, not the enqueue order or the name.
			foreach (RollTicket ticket in tickets.Reverse())
			{
				queues.Input.Enqueue(ticket);
			}
			File.SetLastWriteTimeUtc(Path.Combine(dir, "Queues", "Input", "r2.item"), DateTime.UtcNow.AddHours(-1));
			Assert.Equal("r2", queues.Input.Peek().RelativeDirectory);
			Assert.Equal("Pr3", queues.Input["r3"].ProductName);
			Assert.Null(queues.Input["none"]);
			Assert.Equal(3, queues.Input.GetQueueInfo().Enqueued);

			// Each move first dequeues from Input and then enqueues into the target queue. r1's
			// status is set before the enqueue, so the Sealed queue returns it as Sealed.
			queues.Input.Dequeue(tickets[0]);
			tickets[0].OrderStatus = nqOrderStatus.Sealed;
			queues.Sealed.Enqueue(tickets[0]);
			queues.Input.Dequeue(tickets[1]);
			queues.Skipped.Enqueue(tickets[1]);
			queues.Input.Dequeue(tickets[2]);
			queues.Deleted.Enqueue(tickets[2]);
			Assert.Equal(0, queues.Input.GetQueueInfo().Enqueued);
			Assert.Null(queues.Input.Peek());
			Assert.Equal(nqOrderStatus.Sealed, queues.Sealed["r1"].OrderStatus);
			Assert.NotNull(queues.Skipped["r2"]);
			Assert.NotNull(queues.Deleted["r3"]);
			// A queue item is an XML file named after the ticket's RelativeDirectory with the
			// .item extension.
			RollTicket item = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(Path.Combine(dir, "Queues", "Sealed", "r1.item"), TubeXmlDeserializeType.FromItemFile);
			Assert.Equal("Pr1", item.ProductName);

			// The lookup uses the relative directory in the Production queue, so it gives null
			// until r4 is enqueued there.
			Assert.Null(queues.GetCurrentProductionRoll("r4"));
			queues.Production.Enqueue(new RollTicket { RelativeDirectory = "r4", RollNumber = 4 });
			Assert.Equal(4, queues.GetCurrentProductionRoll("r4").RollNumber);
		}

		/// <summary>
		/// The roll management window reads every ticket of its queue on each change: the reads reuse one serializer
		/// (another test may build the one of TubeScanWorkflow meanwhile).
		/// </summary>
		[Fact]
		public void TicketReadsLoadNoAssemblyEach()
		{
			PressRollTicketQueues queues = new PressRollTicketQueues(dir);
			queues.Input.Enqueue(new RollTicket { RelativeDirectory = "r1" });
			Func<int> generated = () => AppDomain.CurrentDomain.GetAssemblies().Count(a => a.GetName().Name == "Microsoft.GeneratedCode");
			// The first read may generate a serializer assembly; it happens before the count is
			// taken.
			Assert.Single(queues.Input.Items);
			int before = generated();
			for (int i = 0; i < 20; i++)
			{
				Assert.Single(queues.Input.Items);
			}
			// Twenty more reads may add at most one Microsoft.GeneratedCode assembly, which leaves
			// room for one built by another test running at the same time.
			Assert.InRange(generated() - before, 0, 1);
		}

		[Fact]
		public void WatcherEventFiresWhenInputChanges()
		{
			PressRollTicketQueues queues = new PressRollTicketQueues(dir);
			using (ManualResetEventSlim fired = new ManualResetEventSlim())
			{
				// The event can come after Enqueue returns, so the test waits up to 10 seconds for
				// it.
				queues.Input.FileWatcherEvent += _ => fired.Set();
				queues.Input.Enqueue(new RollTicket { RelativeDirectory = "r1" });
				Assert.True(fired.Wait(TimeSpan.FromSeconds(10)));
			}
		}
	}
}
