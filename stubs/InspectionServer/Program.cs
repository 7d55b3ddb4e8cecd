// The plain stand-in of the inspection server: it hosts the six services that the editor calls and
// simulates production, roll after roll, with generated defects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using RemotableObjects.WcfService.Interface;
using TubeContracts.Rollmap;
using TubeLog;
using TubeRecorder.DefectFile;
using TubeStorage.Binary;
using TubeStorage.Persistence;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow.DirectoryQueues;
using TubeSystem.Workflow.NetCounters;

namespace InspectionServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			Dictionary<string, string> options = new Dictionary<string, string>();
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				options[args[i].TrimStart('-')] = args[i + 1];
			}
			Func<string, int, int> number = (name, value) => options.ContainsKey(name) ? int.Parse(options[name]) : value;
			Func<string, string, string> text = (name, value) => options.ContainsKey(name) ? options[name] : value;
			nqLogNameProvider.ReplaceLogFileName += () => "InspectionServer.log";
			InspectionService service = new InspectionService(number("lanes", 8), number("repeats", 200), number("defects", 2), number("seed", 1), text("operator", "Operator"), text("product", "Product"));
			string host = Environment.GetEnvironmentVariable("TUBE_SERVER_HOST");
			string port = Environment.GetEnvironmentVariable("TUBE_SERVER_PORT");
			string address = string.Format("net.tcp://{0}:{1}", string.IsNullOrEmpty(host) ? "localhost" : host, string.IsNullOrEmpty(port) ? "8730" : port);
			NetTcpBinding binding = new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue };
			ServiceHost serviceHost = new ServiceHost(service, new Uri(address + "/"));
			serviceHost.AddServiceEndpoint(typeof(IWcfDataContract), binding, "Data");
			serviceHost.AddServiceEndpoint(typeof(IWcfConfigContract), binding, "Config");
			serviceHost.AddServiceEndpoint(typeof(IWcfFileContract), binding, "File");
			serviceHost.AddServiceEndpoint(typeof(IWcfRollHistoryContract), binding, "RollHistory");
			serviceHost.AddServiceEndpoint(typeof(IWcfJobContract), binding, "Job");
			serviceHost.AddServiceEndpoint(typeof(IWcfWorkflowContract), binding, "Workflow");
			// A real server accepts at once and holds many sessions; mono's thread pool grows slowly
			// and its default throttle allows 10 sessions. The throttle takes .NET Framework 4's defaults.
			ThreadPool.SetMinThreads(16 * Environment.ProcessorCount, 16 * Environment.ProcessorCount);
			serviceHost.Description.Behaviors.Add(new ServiceThrottlingBehavior { MaxConcurrentCalls = 16 * Environment.ProcessorCount, MaxConcurrentSessions = 100 * Environment.ProcessorCount, MaxConcurrentInstances = 116 * Environment.ProcessorCount });
			service.StartRoll();
			serviceHost.Open();
			Console.WriteLine("InspectionServer ready on " + address);
			nqLog.LogInfo("InspectionServer ready on {0}", address);
			int tickMs = number("tick-ms", 500);
			int pauseMs = number("pause-ms", 2000);
			while (true)
			{
				Thread.Sleep(tickMs);
				if (service.Tick())
				{
					Thread.Sleep(pauseMs);
					service.StartRoll();
				}
			}
		}
	}

	/// <summary>
	/// The six services on one instance. A roll: a ticket in the Production queue and a directory with
	/// its defect file; every tick one repeat more with defects on random lanes; at the roll's length the
	/// track events go to rollmap.tbp, the ticket to the Input queue and the state to Stop.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
	public class InspectionService : IWcfDataContract, IWcfConfigContract, IWcfFileContract, IWcfRollHistoryContract, IWcfJobContract, IWcfWorkflowContract
	{
		private const int ImageWidth = 64;
		private const int ImageHeight = 48;
		private readonly object sync = new object();
		private readonly int lanes;
		private readonly int repeats;
		private readonly int maxDefectsPerTick;
		private readonly string oper;
		private readonly string productName;
		private readonly Random random;
		private readonly PressRollTicketQueues queues = new PressRollTicketQueues(nqDirectory.PathProcessData);
		private readonly List<RollTicket> finishedRolls = new List<RollTicket>();
		private readonly List<nqWcfLaneRecord> defects = new List<nqWcfLaneRecord>();
		private readonly List<nqWcfLaneRecord> trackEvents = new List<nqWcfLaneRecord>();
		private readonly nqWcfMachineCounters counters = new nqWcfMachineCounters { StateId = ProductionStateId.Stop };
		private RollTicket ticket = RollTicket.Dummy;
		private nqDefectFile defectFile;
		private int rollCounter;

		public WebNetCountersSupport NetCounters { get; private set; }

		public InspectionService(int lanes, int repeats, int maxDefectsPerTick, int seed, string oper, string productName)
		{
			this.lanes = lanes;
			this.repeats = repeats;
			this.maxDefectsPerTick = maxDefectsPerTick;
			this.oper = oper;
			this.productName = productName;
			random = new Random(seed);
			counters.EnabledLaneMask = lanes >= 32 ? uint.MaxValue : (1u << lanes) - 1u;
		}

		public void StartRoll()
		{
			lock (sync)
			{
				rollCounter++;
				ticket = new RollTicket { Operator = oper, ProductName = productName, RelativeDirectory = string.Format("{0}_{1:yyyyMMdd_HHmmss}_{2:D3}", productName, DateTime.Now, rollCounter), InspectionMachineSerialNumber = "STANDIN-1", RollNumber = rollCounter, RepeatConfig = lanes, OrderStatus = nqOrderStatus.Production };
				Directory.CreateDirectory(ticket.AbsoluteDirectory);
				defectFile = new nqDefectFile(ticket.AbsoluteDirectory, "rollmap", 32u, (uint)lanes, ImageWidth, ImageHeight);
				queues.Production.Enqueue(ticket);
				defects.Clear();
				trackEvents.Clear();
				trackEvents.Add(new nqWcfLaneRecord { Track = 0, Position = 0.0, EventStorageIndex = 0, DefectStorageIndex = 0 });
				counters.Position = 0.0;
				counters.RepeatCounterTotal = counters.LabelCounterTotal = counters.GoodLabelCounterTotal = counters.DefectiveLabelCounterTotal = counters.GoodRepeatCounterTotal = counters.DefectiveRepeatCounterTotal = 0;
				counters.StateId = ProductionStateId.Production;
				Log("Roll {0} started: {1}", rollCounter, ticket.AbsoluteDirectory);
			}
		}

		/// <summary>
		/// One repeat more; returns true when the roll has ended.
		/// </summary>
		public bool Tick()
		{
			lock (sync)
			{
				int repeat = ++counters.RepeatCounterTotal;
				uint defectiveLanes = 0;
				for (int n = random.Next(maxDefectsPerTick + 1); n > 0; n--)
				{
					int lane = random.Next(lanes);
					double position = repeat - 1 + random.NextDouble();
					int index = defectFile.AppendEntry(MakeEntry(repeat, position, lane));
					defects.Add(new nqWcfLaneRecord { Track = lane, Position = position, DefectStorageIndex = index, EventStorageIndex = 0 });
					defectiveLanes |= 1u << lane;
				}
				int defective = 0;
				for (; defectiveLanes != 0; defectiveLanes &= defectiveLanes - 1)
				{
					defective++;
				}
				counters.Position = repeat;
				counters.LabelCounterTotal += lanes;
				counters.DefectiveLabelCounterTotal += defective;
				counters.GoodLabelCounterTotal += lanes - defective;
				counters.DefectiveRepeatCounterTotal += defective > 0 ? 1 : 0;
				counters.GoodRepeatCounterTotal += defective > 0 ? 0 : 1;
				if (repeat < repeats)
				{
					return false;
				}
				EndRoll();
				return true;
			}
		}

		private void EndRoll()
		{
			defectFile.Dispose();
			DefectsData data = new DefectsData(new nqDefectPresentersRegistrar(), new nqBookmarksPresentersRegistrar());
			foreach (nqWcfLaneRecord trackEvent in trackEvents)
			{
				data.rmwAddTrackEvent(trackEvent.Track, trackEvent.Position, trackEvent.EventStorageIndex, trackEvent.DefectStorageIndex);
			}
			// Read back as OfflineSetupRollMap does: the header, then the DefectsData itself.
			using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(ticket.AbsoluteDirectory, "rollmap.tbp"))))
			{
				BinaryTypeIO io = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
				io.WriteStart(writer);
				((IBinaryAccess)data).BinaryWrite(io, writer);
			}
			ticket.RepeatCounter = counters.RepeatCounterTotal;
			ticket.OrderStatus = nqOrderStatus.Pending;
			queues.Production.Dequeue(ticket);
			queues.Input.Enqueue(ticket);
			finishedRolls.Add(ticket);
			counters.StateId = ProductionStateId.Stop;
			counters.ClearCounter++;
			Log("Roll {0} finished: {1} repeats, {2} defects", rollCounter, counters.RepeatCounterTotal, defects.Count);
		}

		/// <summary>
		/// A grey reference image, the same with a dark spot as defect image, and the spot as mask.
		/// </summary>
		private nqDefectFileEntry MakeEntry(int repeat, double position, int lane)
		{
			nqDefectFileEntry entry = new nqDefectFileEntry { CurrentRepeatNumber = (ulong)repeat, Position = position, Lane = lane, ImageWidth = ImageWidth, ImageHeight = ImageHeight, DefectImage = new byte[ImageWidth * ImageHeight * 4], MaskImage = new byte[ImageWidth * ImageHeight], ReferenceImage = new byte[ImageWidth * ImageHeight * 4] };
			int centerX = random.Next(8, ImageWidth - 8);
			int centerY = random.Next(8, ImageHeight - 8);
			for (int i = 0; i < ImageWidth * ImageHeight; i++)
			{
				int dx = i % ImageWidth - centerX;
				int dy = i / ImageWidth - centerY;
				bool spot = dx * dx + dy * dy <= 25;
				entry.MaskImage[i] = spot ? (byte)255 : (byte)0;
				for (int c = 0; c < 4; c++)
				{
					entry.ReferenceImage[i * 4 + c] = c == 3 ? (byte)255 : (byte)128;
					entry.DefectImage[i * 4 + c] = c == 3 ? (byte)255 : spot ? (byte)30 : (byte)128;
				}
			}
			return entry;
		}

		private static void Log(string format, params object[] args)
		{
			string line = string.Format(format, args);
			Console.WriteLine(line);
			nqLog.LogInfo(line);
		}

		public nqWcfMachineCounters GetAllMachineCountersAndMasks()
		{
			lock (sync)
			{
				nqWcfMachineCounters copy = new nqWcfMachineCounters();
				foreach (FieldInfo field in typeof(nqWcfMachineCounters).GetFields())
				{
					field.SetValue(copy, field.GetValue(counters));
				}
				return copy;
			}
		}

		public nqWcfRecordedData GetRecordedAfter(int defectCount, int trackEventCount)
		{
			lock (sync)
			{
				return new nqWcfRecordedData { DefectCount = defects.Count, TrackEventCount = trackEvents.Count, Defects = defects.GetRange(Math.Min(defectCount, defects.Count), Math.Max(defects.Count - defectCount, 0)).ToArray(), TrackEvents = trackEvents.GetRange(Math.Min(trackEventCount, trackEvents.Count), Math.Max(trackEvents.Count - trackEventCount, 0)).ToArray() };
			}
		}

		public int[] GetStaticSizes()
		{
			return new[] { 20, repeats, repeats, 1 };
		}

		public string FilePath
		{
			get
			{
				lock (sync)
				{
					return ticket.AbsoluteDirectory;
				}
			}
		}

		public string FileName => "rollmap";

		public RollTicket[] GetFinishedRolls()
		{
			lock (sync)
			{
				return finishedRolls.ToArray();
			}
		}

		public nqWcfJobData GetAllData()
		{
			lock (sync)
			{
				return new nqWcfJobData { State = counters.StateId, MachineSerialNumber = ticket.InspectionMachineSerialNumber, ActiveLanes = lanes, Operator = oper, OrderRelativeDirectory = ticket.RelativeDirectory, OrderAbsoluteDirectory = ticket.AbsoluteDirectory, OrderGuid = new Guid(ticket.RollId), ProductName = productName, CurrentJobDirectory = nqDirectory.PathProcessData, RollCounter = rollCounter };
			}
		}

		/// <summary>
		/// Keeps the net counters that the editor sends and logs them.
		/// </summary>
		public void UpdateNetCounters(WebNetCountersSupport netCounters)
		{
			lock (sync)
			{
				NetCounters = netCounters;
				Log("Net counters of {0} roll {1} ({2}): zones {3} labels, not accepted {4}, accepted {5}, lost {6}, won {7}, difference {8}, excl. single accepted {9}", netCounters.ProductName, netCounters.RollNumber, netCounters.OrderGuid, netCounters.ZonesSpaceInLabels, netCounters.NotAcceptedTotalDefectsCount, netCounters.AcceptedLabelsCount, netCounters.LostLabelsInUserWasteZones, netCounters.WonLabelsByAcceptedErrorCount, netCounters.TotalDifference, netCounters.TotalDifferenceExclSingleAccepted);
			}
		}
	}
}
