/*
 * Runs the InspectionServer executable as a child process on a free loopback port and drives the
 * client wrappers against it through one roll and into the next. Every channel comes from Open,
 * and WaitFor polls because the server advances on its own timer. The test checks job and
 * configuration data, live defects and their stored images, a saved workflow loaded before the
 * first update, the files left when the roll stops, and the reset when roll 2 begins. The
 * environment variables it changes are restored and the temporary base directory removed at the
 * end.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using RemotableObjects.WcfClient;
using RemoteCore.WCF.ClientServer;
using RemoteCore.WCF.Configuration;
using TubeContracts.Rollmap;
using TubeRecorder.DefectFile;
using TubeStorage.Binary;
using TubeStorage.Persistence;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Workflow;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.DirectoryQueues;
using TubeSystem.Workflow.NetCounters;
using Xunit;

namespace TubeWorkflowEditor.Tests
{
	[Collection("env")]
	public class OnlineTests
	{
		/// <summary>
		/// Passes one fixed set of arguments to whichever channel factory is given, so every
		/// channel the test opens uses the same serializer, buffered transfer, no security and the
		/// same known-type registry.
		/// </summary>
		private static T Open<T>(Func<WcfDataContractType, bool, TransferMode, SecurityMode, bool, SecurityMode, nqRegisterKnownBinaryTubeScanTypes, T> make)
		{
			return make(WcfDataContractType.DataContractSerializer, true, TransferMode.Buffered, SecurityMode.None, false, SecurityMode.None, nqRegisterKnownBinaryTubeScanTypes.Instance);
		}

		private static void WaitFor(Func<bool> condition)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// The condition is checked before the clock, so a condition already true returns at
			// once; otherwise it is retried every 100 ms and the test fails once 30 seconds have
			// passed.
			while (!condition())
			{
				Assert.True(watch.Elapsed.TotalSeconds < 30, "timed out");
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// The server exe beside the repository root that holds the solution.
		/// </summary>
		private static string ServerExe()
		{
			// Walks up from the test output directory until the solution file is found, so the
			// test must run below that directory; of all InspectionServer.exe builds under the bin
			// folder, the most recently written one is used.
			DirectoryInfo root = new DirectoryInfo(AppContext.BaseDirectory);
			while (!File.Exists(Path.Combine(root.FullName, "TubeWorkflowEditor.sln")))
			{
				root = root.Parent;
			}
			return Directory.GetFiles(Path.Combine(root.FullName, "stubs", "InspectionServer", "bin"), "InspectionServer.exe", SearchOption.AllDirectories).OrderBy(File.GetLastWriteTimeUtc).Last();
		}

		[Fact]
		public void ClientFollowsTheStandInServerRollAfterRoll()
		{
			// Binding port 0 lets the system pick a free port; the listener is stopped at once so
			// the server can bind that port itself.
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
			listener.Stop();
			string basePath = Path.Combine(Path.GetTempPath(), "TubeOnline" + Guid.NewGuid().ToString("N"));
			// Both variables are saved before being overwritten in this process, and the finally
			// block puts them back so later tests in the env collection see the old values.
			string[] saved = { Environment.GetEnvironmentVariable("TUBE_SERVER_PORT"), Environment.GetEnvironmentVariable("TUBE_BASE_PATH") };
			Environment.SetEnvironmentVariable("TUBE_SERVER_PORT", port);
			Environment.SetEnvironmentVariable("TUBE_BASE_PATH", basePath);
			Process server = null;
			try
			{
				// With no server started yet, opening a data channel must fail, which shows
				// nothing else answers on the chosen port.
				Assert.ThrowsAny<CommunicationException>(() => Open(Client.MakeWcfDataChannel));
				string options = "--tick-ms 200 --repeats 15 --seed 1 --lanes 8 --defects 3 --pause-ms 1500 --operator Anna --product Labels";
				bool windows = Path.DirectorySeparatorChar == '\\';
				// Outside Windows the exe is run through mono, with its path quoted ahead of the
				// options.
				ProcessStartInfo start = new ProcessStartInfo(windows ? ServerExe() : "mono", (windows ? "" : "\"" + ServerExe() + "\" ") + options) { UseShellExecute = false, RedirectStandardOutput = true };
				start.Environment["TUBE_SERVER_PORT"] = port;
				start.Environment["TUBE_BASE_PATH"] = basePath;
				ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
				server = new Process { StartInfo = start };
				// Output arrives on another thread, hence the concurrent queue; a null Data marks
				// the end of the stream and is skipped.
				server.OutputDataReceived += (sender, e) => { if (e.Data != null) lines.Enqueue(e.Data); };
				server.Start();
				server.BeginOutputReadLine();
				// Start-up counts as finished only when the server reports its net.tcp address
				// ending in the chosen port.
				WaitFor(() => lines.Any(l => l.StartsWith("InspectionServer ready on net.tcp://") && l.EndsWith(":" + port)));

				new nqWcfConfigInfo(Open(Client.MakeWcfConfigChannel)).GetStaticSizes(out _, out _, out int repeatsPerRoll, out _);
				Assert.Equal(15, repeatsPerRoll);
				nqWcfJob job = new nqWcfJob(Open(Client.MakeWcfJobChannel));
				job.GetAllData(out ProductionStateId state, out _, out int lanes, out string oper, out string relative, out string absolute, out Guid guid, out string product, out _, out int roll);
				Assert.Equal((ProductionStateId.Production, 8, "Anna", "Labels", 1), (state, lanes, oper, product, roll));
				Assert.Equal(Path.Combine(nqDirectory.PathProcessData, relative), absolute);
				Assert.NotEqual(Guid.Empty, guid);

				nqWcfDefectsData data = new nqWcfDefectsData(Open(Client.MakeWcfDataChannel), new nqDefectPresentersRegistrar(), new nqBookmarksPresentersRegistrar());
				Func<int> defects = () => data.Defects.Sum(l => l.Count);
				WaitFor(() =>
				{
					data.UpdateAllDataOpt(0, 0, 0, 0, false);
					return defects() > 0;
				});
				data.GetAllMachineCountersAndMasks(out _, out state, out _, out double position, out int repeats, out int labels, out _, out _, out _, out _, out _, out _, out uint enabledLanes, out _);
				// 0xFF has the low eight bits set, matching --lanes 8, and the label count is
				// eight per repeat, so 3 repeats would give 24.
				Assert.Equal((0xFFu, repeats * 8), (enabledLanes, labels));
				Assert.True(position > 0);
				Assert.Single(data.TrackEvents[0]);
				var defect = data.Defects.SelectMany(l => l).First();
				// A saved workflow loaded into the empty live data before the first update, as OnlineSetupRollmap
				// does: its accepted defect is not listed again.
				DefectWorkflowData savedWorkflow = new DefectWorkflowData();
				savedWorkflow.AcceptedDefects[defect.Lane].Add(defect);
				nqWcfDefectsData live = new nqWcfDefectsData(Open(Client.MakeWcfDataChannel), new nqDefectPresentersRegistrar(), new nqBookmarksPresentersRegistrar());
				live.Workflow.AssignData(savedWorkflow);
				live.UpdateAllDataOpt(0, 0, 0, 0, false);
				Assert.DoesNotContain(live.Defects[defect.Lane], d => d.DefectPosition == defect.DefectPosition);
				// Single also guards against the first update adding the saved accepted defect to
				// the accepted list a second time.
				Assert.Single(live.Workflow.AcceptedDefects[defect.Lane]);
				var fileChannel = Open(Client.MakeWcfFileChannel);
				using (nqWcfDefectFile file = new nqWcfDefectFile(fileChannel, 32u, 4u, fileChannel.FilePath, fileChannel.FileName, 100u))
				{
					// The defect's storage index addresses its entry in the server's defect file,
					// which must carry the same lane and position, a mask containing 255 and a
					// reference image unlike the defect image.
					nqDefectFileEntry entry = file.ReadEntry(defect.DefectStorageIndex);
					Assert.Equal((defect.Lane, defect.DefectPosition), (entry.Lane, entry.Position));
					Assert.Contains((byte)255, entry.MaskImage);
					Assert.NotEqual(entry.ReferenceImage, entry.DefectImage);
				}
				// Disposing the file wrapper closes the channel it was given.
				Assert.Equal(CommunicationState.Closed, fileChannel.State);

				new nqWcfWorkflow(Open(Client.MakeWcfWorkflowChannel)).UpdateNetCounters(new WebNetCountersSupport { ProductName = "Labels", RollNumber = 1, TotalDifference = -7 });

				// The roll is over once the job reports Stop; only then are its ticket and files
				// checked.
				WaitFor(() =>
				{
					job.GetAllData(out state, out _, out _, out _, out _, out _, out _, out _, out _, out _);
					return state == ProductionStateId.Stop;
				});
				data.UpdateAllDataOpt(0, 0, 0, 0, false);
				int rollDefects = defects();
				Assert.NotNull(new PressRollTicketQueues(nqDirectory.PathProcessData).Input[relative]);
				DefectsData tracks = new DefectsData(new nqDefectPresentersRegistrar(), new nqBookmarksPresentersRegistrar());
				using (BinaryReader reader = new BinaryReader(File.OpenRead(Path.Combine(absolute, "rollmap.tbp"))))
				{
					BinaryTypeIO io = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
					io.ReadStart(reader);
					((IBinaryAccess)tracks).BinaryRead(io, reader, 0);
				}
				Assert.Single(tracks.TrackEvents[0]);
				using (nqDefectFile file = new nqDefectFile(absolute, "rollmap", true))
				{
					// The defect file on disk holds as many entries as the client counted for the
					// stopped roll.
					Assert.Equal(rollDefects, file.EntryCount);
				}

				// Roll 2 starting resets the live data, so the fresh count falls below the
				// finished roll's and a single track event is seen again.
				WaitFor(() =>
				{
					job.GetAllData(out state, out _, out _, out _, out _, out _, out _, out _, out _, out roll);
					return roll == 2;
				});
				data.UpdateAllDataOpt(0, 0, 0, 0, false);
				Assert.True(defects() < rollDefects);
				Assert.Single(data.TrackEvents[0]);
			}
			finally
			{
				if (server != null && !server.HasExited)
				{
					server.Kill();
				}
				Environment.SetEnvironmentVariable("TUBE_SERVER_PORT", saved[0]);
				Environment.SetEnvironmentVariable("TUBE_BASE_PATH", saved[1]);
				// An IOException while deleting is ignored so cleanup cannot replace the test's
				// own outcome.
				try
				{
					Directory.Delete(basePath, true);
				}
				catch (IOException)
				{
				}
			}
		}
	}
}
