using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Win32;
using Native;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using TubeWorkflowXAMLExtension;
using TubeBase;
using TubeBase.RollMapOffline;
using TubeContracts.Rollmap;
using TubeRecorder.DefectFile;
using TubeStorage;
using TubeStorage.Binary;
using TubeStorage.Persistence;
using TubeStorage.Xml;
using TubeSystem;
using TubeSystem.Objects;
using TubeSystem.Objects.Orders;
using TubeSystem.Objects.Workflow;
using TubeSystem.StateManager.Production;
using TubeSystem.Workflow;
using TubeSystem.Workflow.DirectoryQueues;
using TubeSystem.Workflow.NetCounters;
using TubeWorkflowEditor;
using TubeWpfControls;
using TubeWpfControls.FileDialogs;
using TubeWpfControls.Workflow;
using TubeWpfControls.Zoom;
using AuxiliaryFunctions;
using TubeLog;

namespace TubeWorkflowEditor
{
	/// <summary>
	/// Interaction logic for WorkflowEditorMainWindow.xaml
	/// </summary>
	public partial class WorkflowEditorMainWindow : Window, INotifyPropertyChanged
	{
        /// <summary>
        /// Input, Sealed, Skipped and Deleted directory queues of roll tickets under the process
        /// data path; the Input queue's file watcher keeps ActualLengthOfInQueue current, and its
        /// head is the roll opened offline at startup.
        /// </summary>
        private TubeSystem.Workflow.DirectoryQueues.PressRollTicketQueues rollTicketQueues;

        /// <summary>
        /// Created on first read of OfflineDefectsDataInstance and then shared by every caller in
        /// the process; its two registrars decide which presenter, normally rollMap, draws the
        /// offline data.
        /// </summary>
        protected static DefectsData mOfflineDefectsDataInstance = null;

        /// <summary>
        /// Reads the plain bool mirror rather than the dependency property, so the data viewing
        /// thread can call it without dispatcher access.
        /// </summary>
        public DefectsData CurrentDefectsDataInstance => IsRollMapOnline_ThreadSafe ? OnlineDefectsDataInstance : OfflineDefectsDataInstance;

        public static DefectsData OfflineDefectsDataInstance
        {
            get
            {
                if (mOfflineDefectsDataInstance == null)
                {
                    mOfflineDefectsDataInstance = new DefectsData(OfflineDefectPresentersRegistrarInstance, OfflineBookmarksPresentersRegistrarInstance);
                }
                return mOfflineDefectsDataInstance;
            }
        }

        protected static nqDefectPresentersRegistrar mOfflineDefectPresentersRegistrarInstance = null;
        public static nqDefectPresentersRegistrar OfflineDefectPresentersRegistrarInstance
        {
            get
            {
                if (mOfflineDefectPresentersRegistrarInstance == null)
                {
                    mOfflineDefectPresentersRegistrarInstance = new nqDefectPresentersRegistrar();
                }
                return mOfflineDefectPresentersRegistrarInstance;
            }
        }

        protected static nqBookmarksPresentersRegistrar mOfflineBookmarksPresentersRegistrarInstance = null;
        protected static nqBookmarksPresentersRegistrar OfflineBookmarksPresentersRegistrarInstance
        {
            get
            {
                if (mOfflineBookmarksPresentersRegistrarInstance == null)
                {
                    mOfflineBookmarksPresentersRegistrarInstance = new nqBookmarksPresentersRegistrar();
                }
                return mOfflineBookmarksPresentersRegistrarInstance;
            }
        }

		/// <summary>
		/// Set to null through the OnlineDefectsDataInstance setter to drop the server session; the
		/// next read of the getter opens a new session and rebuilds the channels below.
		/// </summary>
		protected static RemotableObjects.WcfClient.nqWcfDefectsData mOnlineDefectsDataInstance = null;

		/// <summary>
		/// These channels and client wrappers are process-wide statics; the job and workflow pair
		/// are created once and kept, while the data, config, file and roll history ones are
		/// rebuilt on every CreateDefectsDataInstanceAsClient call.
		/// </summary>
		private static RemotableObjects.WcfService.Interface.IWcfDataService wcfDataChannel;

		private static RemotableObjects.WcfService.Interface.IWcfFileService wcfFileChannel;

		private static RemotableObjects.WcfService.Interface.IWcfConfigService wcfConfigChannel;

		private static RemotableObjects.WcfService.Interface.IWcfRollHistoryService wcfRollHistoryChannel;

		private static RemotableObjects.WcfService.Interface.IWcfJobService wcfJobChannel;

		private static RemotableObjects.WcfService.Interface.IWcfWorkflowService wcfWorkflowChannel;

		private static RemotableObjects.WcfClient.nqWcfDefectFile wcfDefectFile;

		private static RemotableObjects.WcfClient.nqWcfConfigInfo wcfConfigInfo;

		private static RemotableObjects.WcfClient.nqWcfRollHistory wcfRollHistory;

		private static RemotableObjects.WcfClient.nqWcfJob wcfJob;

		private static RemotableObjects.WcfClient.nqWcfWorkflow wcfWorkflow;

        /// <summary>
        /// Static sizes filled through out parameters by GetStaticSizes during
        /// CreateDefectsDataInstanceAsClient; they stay zero until the editor first connects to the
        /// server.
        /// </summary>
        private static int MaxNumberOfReferenceImagesPerRoll;

        private static int MaxNumberOfImagesPerLane;

		private static int MaximumNumberOfRepeatsPerRoll;

		private static int CurrentImagesPerLane;

		public static readonly DependencyProperty CurrentProductionStateProperty;

		public static readonly DependencyProperty CurrentOperatorProperty;

		public static readonly DependencyProperty CurrentlyLoadedProductNameOrNoNameProperty;

		public static readonly DependencyProperty CurrentJobDirectoryProperty;

		public static readonly DependencyProperty RollCounterProperty;

		public static readonly DependencyProperty CurrentOrderGuidProperty;

		/// <summary>
		/// Plain copy of IsRollMapOnline written by its setter, so background code can read the
		/// mode without touching the DependencyObject.
		/// </summary>
		private bool isRollMapOnline;

		public static readonly DependencyProperty IsRollMapOnlineProperty;

		public static readonly DependencyProperty IsRollMapOfflineProperty;

		public static readonly DependencyProperty CurrentMachineSerialNumberProperty;

		public static readonly DependencyProperty CurrentOrderRelativeDirectoryOrTicketNameProperty;

		public static readonly DependencyProperty CurrentOrderAbsoluteDirectoryProperty;

		public static readonly DependencyProperty ActualLengthOfInQueueProperty;

		public static readonly DependencyProperty ActiveLanesProperty;

		public static readonly DependencyProperty CanEditProperty;

		private TubeSystem.Workflow.JobInfo currentJobInfo;

		public static readonly DependencyProperty IsTubeScanInroductionProperty;

		public static readonly DependencyProperty CurrentTubeScanProductNameProperty;

		public static readonly DependencyProperty CurrentTubeScanOperatorProperty;

		public static readonly DependencyProperty CurrentTubeScanRollCounterProperty;

		public static readonly DependencyProperty CurrentRollProperty;

		/// <summary>
		/// Screen DPI read once in the static constructor and passed to every bitmap built from the
		/// native image buffers.
		/// </summary>
		public static readonly int DpiX;

		public static readonly int DpiY;

		/// <summary>
		/// 256-entry palette for the 8-bit defect mask: indices 0 to 254 are fully transparent and
		/// index 255 is red, so only mask pixels with value 255 appear on the overlay.
		/// </summary>
		private static BitmapPalette defectOverlayBitmapPalette;

		private nqWpfZoomImageViewWindow imageViewWindow;

		private WpfRollManagementWindow rollManagementWindow;

		/// <summary>
		/// Fixed in the constructor from the start parameters; demo wins over offline, and online
		/// is used when neither flag is set.
		/// </summary>
		private readonly eStartMode StartMode;

		private readonly eStartModeModifier StartModeModifier;

		/// <summary>
		/// Set at construction and again on every SwitchOfflineToOnline attempt;
		/// recalculateNetCountersAndSendIffOnline and Button_RollManagement_Click read it to decide
		/// whether the server may be called.
		/// </summary>
		private bool wasTubeScanServerOnlineAtStartUp;

		/// <summary>
		/// Called by MinClose after it hides the windows while the server process is still running;
		/// when null nothing further happens.
		/// </summary>
		protected internal System.Action HideMainWindow;

		private HwndSource hwndSource;

		/// <summary>
		/// Set to 1024, the Win32 WM_USER base, in the static constructor; WndProc reacts to
		/// WM_USER + 256.
		/// </summary>
		private static uint WM_USER;

		/// <summary>
		/// Null until CreateDataViewingThread starts a thread, and null again after
		/// WaitForFinishDataViewingThread has joined it.
		/// </summary>
		private Thread dataViewingThread;

		private nQLinkDynamicRollMapProcessingClass dynamicRollMapProcessingClass;

		/// <summary>
		/// Static stop flag read by DataViewingThread before and inside its consume loop;
		/// FinishDataViewingThread sets it to true.
		/// </summary>
		private static bool finishDataViewingThread;

		private ulong currentRepeatNumber;

		/// <summary>
		/// Native buffers allocated once by CreateImageBuffersIfNotReady and reused for every roll;
		/// the same instances are handed to the roll map processing class.
		/// </summary>
		private ExclusiveNativeBuffer defectMaskImageBuffer;

		private ExclusiveNativeBuffer defectImageBuffer;

		private ExclusiveNativeBuffer referenceImageBuffer;

		/// <summary>
		/// WPF bitmaps rebuilt from the matching buffers by invoke_AssignDefectImage and shown in
		/// the minimap and the zoom window.
		/// </summary>
		private nqDynamicWriteableBitmap defectMaskImage;

		private nqDynamicWriteableBitmap defectImage;

		private nqDynamicWriteableBitmap referenceImage;

		/// <summary>
		/// Width cut-off from the start parameters, passed to every buffer-to-bitmap conversion.
		/// </summary>
		private static readonly int RollMapWidthCutOff;

		/// <summary>
		/// Points at either the offline or the online DefectsData; workflow edits, saving and net
		/// counters all act on whichever one it holds at the moment.
		/// </summary>
		private DefectsData defectsData;

		/// <summary>
		/// Copy of the defect last clicked on the roll map; the accept, reject and toggle paths
		/// treat a negative DefectPosition as no selection.
		/// </summary>
		protected SelectedDefectEntry SelectedDefectEntry;

		private WebNetCountersSupport webNetCounters;

		/// <summary>
		/// Upper bound for lanes: the ActiveLanes setter and its change callback both clamp to it,
		/// and the lane combo box lists 1 up to this value.
		/// </summary>
		private const int RollMapMaxActiveLanes = 20;

		private const double RollMapSpaceToLaneRatio = 0.75;

		private const double RollMapMaxHeight = 700.0;

		private const double RollMapMinLaneHeight = 3.0;

		private const double RollMapMaxLaneHeight = 25.0;

		private const double RollMapSomeStrangeMarginsHeight = 20.0;

		private const double RoundGapNotMaximized = 4.0;

		/// <summary>
		/// This and the counters below are out parameters of GetAllMachineCountersAndMasks and are
		/// overwritten on every server poll.
		/// </summary>
		private double Position;

		/// <summary>
		/// int.MinValue means no clear counter is known yet; UpdateDataFromServerOpt compares only
		/// once a real value has been stored.
		/// </summary>
		private int CurrentClearCounter;

		private int RepeatCounterTotal;

		private int LabelCounterTotal;

		private int GoodLabelCounterTotal;

		private int DefectiveLabelCounterTotal;

		private int GoodRepeatCounterTotal;

		private int DefectiveRepeatCounterTotal;

		private bool MachineStopped;

		private Stopwatch liveWatch;

		private nqDefectFile defectFileR;

		private bool rollMapAutoUpdate;

		private bool qLinkAutoSave;

		private Random rnd;

		/// <summary>
		/// At most one of the roll map timer and the job data timer runs at a time; the
		/// IsRollMapAutoUpdate setter stops one and starts the other.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer AutoRollMapUpdateTimer;

		private System.Windows.Threading.DispatcherTimer AutoSaveTimer;

		private System.Windows.Threading.DispatcherTimer AutoTubeScanJobAndProductDataUpdateTimer;

		/// <summary>
		/// Button press animations built once in the constructor and posted at background priority
		/// by the keyboard command handlers.
		/// </summary>
		private readonly System.Action JumpPreviousActionAnimation;

		private readonly System.Action JumpNextActionAnimation;

		private readonly System.Action DefectAcceptActionAnimation;

		private readonly System.Action DefectStopActionAnimation;

		private readonly System.Action DefectToggleActionAnimation;

		private EditorCommands.CheckedRelayCommand commandRollMapAutoUpdate;

		private EditorCommands.CheckedTextRelayCommand commandRollMapOnlineStatus;

		private EditorCommands.CheckedRelayCommand commandRollMapRunning;

		private EditorCommands.CheckedRelayCommand commandWasteZone;

		private EditorCommands.CheckedRelayCommand commandIgnoreZone;

		private EditorCommands.RelayCommand commandWorkflowObject;

		private EditorCommands.RelayCommand toggleRollMapObject;

		private EditorCommands.CheckedTextRelayCommand commandLane;

		private bool FullScaleZoomOnStartup;

		public static RemotableObjects.WcfClient.nqWcfDefectsData OnlineDefectsDataInstance
		{
			// The first read after null opens all online channels through
			// CreateDefectsDataInstanceAsClient; if that throws, the exception reaches the reader
			// and the field stays null.
			get
			{
				if (mOnlineDefectsDataInstance == null)
				{
					mOnlineDefectsDataInstance = CreateDefectsDataInstanceAsClient();
				}
				return mOnlineDefectsDataInstance;
			}
			set
			{
				// Clearing the online instance also disposes the defect file client and closes the
				// data, config and roll history channels. The next read of the getter then builds
				// every WCF channel again through CreateDefectsDataInstanceAsClient.
				if (mOnlineDefectsDataInstance != null && value == null && wcfDefectFile != null)
				{
					wcfDefectFile.Dispose();
					wcfDefectFile = null;
					CloseAlsoFaulted(wcfDataChannel);
					CloseAlsoFaulted(wcfConfigChannel);
					CloseAlsoFaulted(wcfRollHistoryChannel);
				}
				// Assigning a non-null value only replaces the reference; the old channels are not
				// closed on that path.
				mOnlineDefectsDataInstance = value;
			}
		}

		/// <summary>
		/// This and the properties below are CLR wrappers over dependency properties registered in
		/// the static constructor, so they must be used on the dispatcher thread.
		/// </summary>
		public ProductionStateId CurrentProductionState
		{
			get
			{
				return (ProductionStateId)GetValue(CurrentProductionStateProperty);
			}
			set
			{
				SetValue(CurrentProductionStateProperty, value);
			}
		}

		public string CurrentOperator
		{
			get
			{
				return (string)GetValue(CurrentOperatorProperty);
			}
			set
			{
				SetValue(CurrentOperatorProperty, value);
			}
		}

		public string CurrentlyLoadedProductNameOrNoName
		{
			get
			{
				return (string)GetValue(CurrentlyLoadedProductNameOrNoNameProperty);
			}
			set
			{
				SetValue(CurrentlyLoadedProductNameOrNoNameProperty, value);
			}
		}

		public string CurrentJobDirectory
		{
			get
			{
				return (string)GetValue(CurrentJobDirectoryProperty);
			}
			set
			{
				SetValue(CurrentJobDirectoryProperty, value);
			}
		}

		public int RollCounter
		{
			get
			{
				return (int)GetValue(RollCounterProperty);
			}
			set
			{
				SetValue(RollCounterProperty, value);
			}
		}

		public Guid CurrentOrderGuid
		{
			get
			{
				return (Guid)GetValue(CurrentOrderGuidProperty);
			}
			set
			{
				SetValue(CurrentOrderGuidProperty, value);
			}
		}

		public bool IsRollMapOnline_ThreadSafe
		{
			get
			{
				return isRollMapOnline;
			}
		}

		public bool IsRollMapOnline
		{
			get
			{
				return (bool)GetValue(IsRollMapOnlineProperty);
			}
			set
			{
				// The field is written first; SetValue then fires IsRollMapOnlinePropertyChanged,
				// which sets IsRollMapOffline to the opposite value.
				isRollMapOnline = value;
				SetValue(IsRollMapOnlineProperty, isRollMapOnline);
			}
		}

		private static void IsRollMapOnlinePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Keeps IsRollMapOffline equal to the negation of IsRollMapOnline for XAML bindings;
			// any other DependencyObject is ignored.
			WorkflowEditorMainWindow window = d as WorkflowEditorMainWindow;
			if (window == null)
			{
				return;
			}
			window.IsRollMapOffline = !(bool)e.NewValue;
		}

		public bool IsRollMapOffline
		{
			get
			{
				return (bool)GetValue(IsRollMapOfflineProperty);
			}
			set
			{
				SetValue(IsRollMapOfflineProperty, value);
			}
		}

		public string CurrentMachineSerialNumber
		{
			get
			{
				return (string)GetValue(CurrentMachineSerialNumberProperty);
			}
			set
			{
				SetValue(CurrentMachineSerialNumberProperty, value);
			}
		}

		public string CurrentOrderRelativeDirectoryOrTicketName
		{
			get
			{
				return (string)GetValue(CurrentOrderRelativeDirectoryOrTicketNameProperty);
			}
			set
			{
				SetValue(CurrentOrderRelativeDirectoryOrTicketNameProperty, value);
			}
		}

		public string CurrentOrderAbsoluteDirectory
		{
			get
			{
				return (string)GetValue(CurrentOrderAbsoluteDirectoryProperty);
			}
			set
			{
				SetValue(CurrentOrderAbsoluteDirectoryProperty, value);
			}
		}

		public int ActualLengthOfInQueue
		{
			get
			{
				return (int)GetValue(ActualLengthOfInQueueProperty);
			}
			set
			{
				SetValue(ActualLengthOfInQueueProperty, value);
			}
		}

		public int ActiveLanes
		{
			get
			{
				return (int)GetValue(ActiveLanesProperty);
			}
			set
			{
				// Clamps only the upper end: 25 becomes 20, while 0 or negative values pass
				// through unchanged.
				int lanes = Math.Min(value, RollMapMaxActiveLanes);
				SetValue(ActiveLanesProperty, lanes);
			}
		}

		private static void ActiveLanesCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			WorkflowEditorMainWindow window = d as WorkflowEditorMainWindow;
			if (window == null)
			{
				return;
			}
			int lanes = (int)e.NewValue;
			// Clamped again because bindings set the dependency property directly and bypass the
			// CLR setter; the clamped value goes straight to the roll map control.
			window.rollMap.ActiveLanes = Math.Min(lanes, RollMapMaxActiveLanes);
		}

		public bool CanEdit
		{
			get
			{
				return (bool)GetValue(CanEditProperty);
			}
			set
			{
				SetValue(CanEditProperty, value);
			}
		}

		public bool IsTubeScanInProduction
		{
			get
			{
				return (bool)GetValue(IsTubeScanInroductionProperty);
			}
			set
			{
				SetValue(IsTubeScanInroductionProperty, value);
			}
		}

		public string CurrentTubeScanProductName
		{
			get
			{
				return (string)GetValue(CurrentTubeScanProductNameProperty);
			}
			set
			{
				SetValue(CurrentTubeScanProductNameProperty, value);
			}
		}

		public string CurrentTubeScanOperator
		{
			get
			{
				return (string)GetValue(CurrentTubeScanOperatorProperty);
			}
			set
			{
				SetValue(CurrentTubeScanOperatorProperty, value);
			}
		}

		public int CurrentTubeScanRollCounter
		{
			get
			{
				return (int)GetValue(CurrentTubeScanRollCounterProperty);
			}
			set
			{
				SetValue(CurrentTubeScanRollCounterProperty, value);
			}
		}

		public RollTicket CurrentRoll
		{
			get
			{
				return (RollTicket)GetValue(CurrentRollProperty);
			}
			set
			{
				SetValue(CurrentRollProperty, value);
			}
		}

		/// <summary>
		/// Close on a faulted WCF channel throws, so a faulted channel is aborted instead, and so is
		/// one whose Close throws (a server that drops an unused session without answering).
		/// </summary>
		protected static void CloseAlsoFaulted(IContextChannel wcfDataChannel)
		{
			if (wcfDataChannel.State == CommunicationState.Faulted)
			{
				wcfDataChannel.Abort();
			}
			else
			{
				try
				{
					wcfDataChannel.Close();
				}
				catch (CommunicationException)
				{
					wcfDataChannel.Abort();
				}
			}
		}

		protected static bool AllServicesUp()
		{
            // Probes the server by opening a data channel: success returns true, any exception
            // returns false, and a created probe channel is closed in finally. Only the data
            // service is tried.
            RemotableObjects.WcfService.Interface.IWcfDataService wcfDataChannel = null;
            try {
                wcfDataChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfDataChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
                return true;
            } catch {
                return false;
            } finally {
                if (wcfDataChannel != null) {
                    CloseAlsoFaulted(wcfDataChannel);
                }
            }
		}

		private static void CreateJobClient()
		{
			// Each piece is built only when null, so OfflineSetupWhileTubeScanRunning and
			// CreateDefectsDataInstanceAsClient can both call this without creating a second
			// channel.
			if (wcfJobChannel == null)
			{
                wcfJobChannel =  RemoteCore.WCF.ClientServer.Client.MakeWcfJobChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			}
			if (wcfJob == null)
			{
				wcfJob = new RemotableObjects.WcfClient.nqWcfJob(wcfJobChannel);
			}
		}

		private static void CreateWorkflowClient()
		{
            if (wcfWorkflowChannel == null) {
                    wcfWorkflowChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfWorkflowChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			}
			if (wcfWorkflow == null)
			{
				wcfWorkflow = new RemotableObjects.WcfClient.nqWcfWorkflow(wcfWorkflowChannel);
			}
		}

		protected static RemotableObjects.WcfClient.nqWcfDefectsData CreateDefectsDataInstanceAsClient()
		{
			// The data channel opens first; the config channel must come before the defect file
			// and roll history clients, because GetStaticSizes fills the static sizes those
			// clients are built with.
			wcfDataChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfDataChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			wcfConfigChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfConfigChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			wcfConfigInfo = new RemotableObjects.WcfClient.nqWcfConfigInfo(wcfConfigChannel);
			wcfConfigInfo.GetStaticSizes(out MaxNumberOfReferenceImagesPerRoll, out MaxNumberOfImagesPerLane, out MaximumNumberOfRepeatsPerRoll, out CurrentImagesPerLane);
			wcfFileChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfFileChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			// The defect file client uses the file path and name that the server reports through
			// the file channel.
			string wcfPath = wcfFileChannel.FilePath;
			string wcfName = wcfFileChannel.FileName;
            var instance = new RemotableObjects.WcfClient.nqWcfDefectsData(
                wcfDataChannel, OnlineDefectPresentersRegistrarInstance,
                OnlineBookmarksPresentersRegistrarInstance);
			// The last argument is repeats plus reference images; for example 1000 repeats and 50
			// reference images give 1050.
			wcfDefectFile = new RemotableObjects.WcfClient.nqWcfDefectFile(
                wcfFileChannel, 32u, 4u, wcfPath, wcfName,
                (uint)(MaximumNumberOfRepeatsPerRoll + MaxNumberOfReferenceImagesPerRoll));
			wcfRollHistoryChannel = RemoteCore.WCF.ClientServer.Client.MakeWcfRollHistoryChannel(
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.DataContractType,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.UseTcp,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TransferMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpSecurityMode,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.TcpReliableSessionEnabled,
                    RemoteCore.WCF.Configuration.WcfSessionConfiguration.PipeSecurityMode,
                    nqRegisterKnownBinaryTubeScanTypes.Instance);
			wcfRollHistory = new RemotableObjects.WcfClient.nqWcfRollHistory(wcfRollHistoryChannel, MaximumNumberOfRepeatsPerRoll, MaxNumberOfReferenceImagesPerRoll);
			// Job and workflow clients are built only when missing, so a reconnect reuses the
			// existing ones.
			CreateJobClient();
			CreateWorkflowClient();
			return instance;
		}

		/// <summary>
		/// The online registrars are never reset by the OnlineDefectsDataInstance setter, so
		/// presenters registered on them stay registered across reconnects until a mode switch
		/// removes them.
		/// </summary>
		protected static nqDefectPresentersRegistrar mOnlineDefectPresentersRegistrarInstance = null;
		public static nqDefectPresentersRegistrar OnlineDefectPresentersRegistrarInstance
		{
			get
			{
				if (mOnlineDefectPresentersRegistrarInstance == null)
				{
					mOnlineDefectPresentersRegistrarInstance = new nqDefectPresentersRegistrar();
				}
				return mOnlineDefectPresentersRegistrarInstance;
			}
		}

		protected static nqBookmarksPresentersRegistrar mOnlineBookmarksPresentersRegistrarInstance = null;

		protected static nqBookmarksPresentersRegistrar OnlineBookmarksPresentersRegistrarInstance
		{
			get
			{
				if (mOnlineBookmarksPresentersRegistrarInstance == null)
				{
					mOnlineBookmarksPresentersRegistrarInstance = new nqBookmarksPresentersRegistrar();
				}
				return mOnlineBookmarksPresentersRegistrarInstance;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// CallerMemberName fills name with the calling member, so property setters can call this
		/// without an argument.
		/// </summary>
		private void OnPropertyChanged([CallerMemberName] string name = "")
		{
			if (PropertyChanged != null) {
				PropertyChanged.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Reads non-public static properties of SystemParameters through reflection; the static
		/// constructor stores the results in DpiX and DpiY.
		/// </summary>
		public static int SystemParametersDpiX => (int)typeof(SystemParameters).GetProperty("DpiX", BindingFlags.NonPublic | BindingFlags.Static).GetValue((object)null, (object[])null);

		public static int SystemParametersDpiY => (int)typeof(SystemParameters).GetProperty("Dpi", BindingFlags.NonPublic | BindingFlags.Static).GetValue((object)null, (object[])null);

		static WorkflowEditorMainWindow()
		{
			// Only IsRollMapOnline carries a change callback, which keeps IsRollMapOffline in
			// step; their defaults, false and true, already agree.
			CurrentProductionStateProperty = DependencyProperty.Register("CurrentProductionState", typeof(ProductionStateId), typeof(WorkflowEditorMainWindow), new PropertyMetadata(null));
			CurrentOperatorProperty = DependencyProperty.Register("CurrentOperator", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(null));
			CurrentlyLoadedProductNameOrNoNameProperty = DependencyProperty.Register("CurrentlyLoadedProductNameOrNoName", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(null));
			CurrentJobDirectoryProperty = DependencyProperty.Register("CurrentJobDirectory", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(null));
			RollCounterProperty = DependencyProperty.Register("RollCounter", typeof(int), typeof(WorkflowEditorMainWindow), new PropertyMetadata(0));
			CurrentOrderGuidProperty = DependencyProperty.Register("CurrentOrderGuid", typeof(Guid), typeof(WorkflowEditorMainWindow), new PropertyMetadata(Guid.Empty));
			IsRollMapOnlineProperty = DependencyProperty.Register("IsRollMapOnline", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(false, IsRollMapOnlinePropertyChanged));
			IsRollMapOfflineProperty = DependencyProperty.Register("IsRollMapOffline", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(true));
			CurrentMachineSerialNumberProperty = DependencyProperty.Register("CurrentMachineSerialNumber", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata("Unknown"));
			CurrentOrderRelativeDirectoryOrTicketNameProperty = DependencyProperty.Register("CurrentOrderRelativeDirectoryOrTicketName", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(string.Empty));
			CurrentOrderAbsoluteDirectoryProperty = DependencyProperty.Register("CurrentOrderAbsoluteDirectory", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(string.Empty));
			ActualLengthOfInQueueProperty = DependencyProperty.Register("ActualLengthOfInQueue", typeof(int), typeof(WorkflowEditorMainWindow), new PropertyMetadata(0));
			// ActiveLanes uses layout-affecting metadata, so each change re-measures, re-arranges
			// and re-renders, and ActiveLanesCallback forwards the value to the roll map.
			ActiveLanesProperty = DependencyProperty.Register("ActiveLanes", typeof(int), typeof(WorkflowEditorMainWindow), new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender, ActiveLanesCallback));
			CanEditProperty = DependencyProperty.Register("CanEdit", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(true));
			IsTubeScanInroductionProperty = DependencyProperty.Register("IsTubeScanInProduction", typeof(bool), typeof(WorkflowEditorMainWindow), new PropertyMetadata(false));
			CurrentTubeScanProductNameProperty = DependencyProperty.Register("CurrentTubeScanProductName", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(string.Empty));
			CurrentTubeScanOperatorProperty = DependencyProperty.Register("CurrentTubeScanOperator", typeof(string), typeof(WorkflowEditorMainWindow), new PropertyMetadata(string.Empty));
			CurrentTubeScanRollCounterProperty = DependencyProperty.Register("CurrentTubeScanRollCounter", typeof(int), typeof(WorkflowEditorMainWindow), new PropertyMetadata(0));
			// RollTicket.Dummy is the default, so code can compare CurrentRoll.RollId without a
			// null check; OnlineSetupRollmap treats the dummy id as no roll loaded.
			CurrentRollProperty = DependencyProperty.Register("CurrentRoll", typeof(RollTicket), typeof(WorkflowEditorMainWindow), new PropertyMetadata(RollTicket.Dummy));
			DpiX = SystemParametersDpiX;
			DpiY = SystemParametersDpiY;
			WM_USER = 1024u;
			finishDataViewingThread = false;
			RollMapWidthCutOff = WorkflowEditorStartParameters.Instance.WidthCuttOff;
			// Run is invoked synchronously on the application dispatcher, so Application.Current
			// must already exist when the class is first touched.
			System.Windows.Application.Current.Dispatcher.Invoke(delegate () { Run(); });
			// Builds the overlay palette: 255 transparent black entries followed by red, 256
			// entries in all.
			List<Color> list = new List<Color>(256);
			list.AddRange(Enumerable.Repeat(Color.FromArgb(0, 0, 0, 0), 255));
			list.Add(Colors.Red);
			defectOverlayBitmapPalette = new BitmapPalette(list);
		}

		public WorkflowEditorMainWindow()
		{
			InitializeComponent();
			DataContext = this;
			WorkflowEditorStartParameters startParameters = WorkflowEditorStartParameters.Instance;
			StartMode = startParameters.DemoMode ? eStartMode.DemoMode : (startParameters.OfflineMode ? eStartMode.OfflineMode : eStartMode.OnlineMode);
			liveWatch = new Stopwatch();
			SelectedDefectEntry = new SelectedDefectEntry();
			currentJobInfo = new TubeSystem.Workflow.JobInfo();
			webNetCounters = new WebNetCountersSupport();
			// Sentinel value: the first server poll stores the real clear counter instead of
			// comparing against it.
			CurrentClearCounter = int.MinValue;
			rollTicketQueues = new PressRollTicketQueues(nqDirectory.PathProcessData);
			// The watcher event can arrive on another thread; the handler marshals the queue
			// length to the dispatcher.
			rollTicketQueues.Input.FileWatcherEvent += rollTicketQueueInput_FileWatcherEvent;
			rollManagementWindow = new WpfRollManagementWindow(rollTicketQueues);
			rollManagementWindow.LoadRoll += RollManagementWindow_LoadRoll;
			rollManagementWindow.SealRollEvent += RollManagementWindow_SealRollEvent;
			rollManagementWindow.SkipRollEvent += RollManagementWindow_SkipRollEvent;
			rollManagementWindow.GarbageRollEvent += RollManagementWindow_GarbageRollEvent;
			// Each animation holds its button pressed for 200 ms.
			JumpPreviousActionAnimation = CreateButtonPressedActionAnimation(button_Previous, 200.0);
			JumpNextActionAnimation = CreateButtonPressedActionAnimation(button_Next, 200.0);
			DefectAcceptActionAnimation = CreateButtonPressedActionAnimation(Button_Defect_Accept, 200.0);
			DefectStopActionAnimation = CreateButtonPressedActionAnimation(Button_Defect_Stop, 200.0);
			DefectToggleActionAnimation = CreateButtonPressedActionAnimation(Button_Defect_Toggle, 200.0);
			Loaded += MainWindow_Loaded;
			Activated += MainWindow_Activated;
			Closing += WorkflowEditorMainWindow_Closing;
			if (startParameters.DebugButtonsVisible)
			{
				Resources["DebugVisible"] = Visibility.Visible;
				Resources["DebugEnable"] = true;
			}
			if (startParameters.ZoomWindow)
			{
				ZoomViewWindowSetup(null);
			}
			cbActiveLanes.ItemsSource = Enumerable.Range(1, RollMapMaxActiveLanes);
			// Roll map events are hooked here once; the later setup methods only change data and
			// registrars.
			DefaultSetupRollMap(false);
			FullScaleZoomOnStartup = true;
			// Starts on the offline data, so defectsData is not null before any roll is loaded or
			// the server is connected.
			defectsData = OfflineDefectsDataInstance;
			// The server is not asked in offline or demo mode.
			wasTubeScanServerOnlineAtStartUp = StartMode == eStartMode.OnlineMode && AllServicesUp();
			// Demo fills the map with generated defects; with the server up, AutoConnect chooses
			// between going online and showing the first queued roll while job polling runs;
			// otherwise the first queued roll, if there is one, is loaded.
			if (StartMode == eStartMode.DemoMode)
			{
				DemoSetupRollMap();
			}
			else if (wasTubeScanServerOnlineAtStartUp)
			{
				if (startParameters.AutoConnect)
				{
					SwitchOfflineToOnline();
				}
				else
				{
					OfflineSetupWhileTubeScanRunning();
				}
			}
			else
			{
				LoadItemAndItsWorkflow(rollTicketQueues.Input.Peek());
			}
			if (startParameters.AutoUpdate)
			{
				// Auto update follows the mode reached above, so it is switched on only if going
				// online succeeded; setting false still starts the job data timer.
				IsRollMapAutoUpdate = IsRollMapOnline;
			}
			if (startParameters.AutoSave)
			{
				// The auto save interval is given in minutes.
				StartDispatcherTimer(ref AutoSaveTimer, AutoSaveTimer_Tick, TimeSpan.FromMinutes(startParameters.AutoSaveInterval_min));
			}
		}

		private void AutoSaveTimer_Tick(object sender, EventArgs e)
		{
			// Saves to the current roll's rollmap.wxp; SaveWorkflow itself skips writing when
			// there are no edits or the directory is missing.
			if (!string.IsNullOrEmpty(CurrentOrderAbsoluteDirectory))
			{
				SaveWorkflow(GenerateCompleteWorkflowDataPath(CurrentOrderAbsoluteDirectory, CurrentOrderRelativeDirectoryOrTicketName));
			}
		}

		private static void Run()
		{
			// Overrides the default DesiredFrameRate of every Timeline with 5 frames per second;
			// OverrideMetadata may be done only once per type, which fits its single call from the
			// static constructor.
			Timeline.DesiredFrameRateProperty.OverrideMetadata(typeof(Timeline), new FrameworkPropertyMetadata
			{
				DefaultValue = 5
			});
		}

		private void RollManagementWindow_LoadRoll(RollTicket roll, bool isFromPendingQueue)
		{
			// A null roll means go online, as LoadCurrentOfflineWorkflow handles it.
			LoadCurrentOfflineWorkflow(roll);
			// Rolls from the pending queue are always editable. Other rolls are editable only when
			// the start parameter allows editing any roll. Going online (no roll) leaves CanEdit to
			// the live roll's setup, or as it was while the server is down.
			if (roll != null)
			{
				CanEdit = (isFromPendingQueue || WorkflowEditorStartParameters.Instance.CanEditAnyRoll);
			}
		}

		private void ZoomViewWindowSetup(BitmapImage aStartBitmap)
		{
			// The zoom window is created once and reused: its Closing handler only hides it, and
			// the minimap drives its viewer.
			imageViewWindow = new nqWpfZoomImageViewWindow();
			imageViewWindow.Bitmap = aStartBitmap;
			imageViewWindow.SetWindowLocation();
			ZoomMinimap.ZoomPartViewer = imageViewWindow.Viewer;
			imageViewWindow.Closing += ImageViewWindow_Closing;
			ZoomMinimap.MouseDown += ZoomMimimap_MouseDown;
		}

		protected internal void ShutDownMainWindowThreads()
		{
			// Disposes the roll map processing class first, then stops and joins the data viewing
			// thread; the disposed object stays in the field.
			if (dynamicRollMapProcessingClass != null)
			{
				dynamicRollMapProcessingClass.Dispose();
			}
			this.WaitForFinishDataViewingThread();
		}

		protected internal void ReactiveMainWindow()
		{
			// Shows the window again after MinClose hid it; Topmost is set only when no debugger
			// is attached.
			Visibility = Visibility.Visible;
			Activate();
			if (imageViewWindow != null)
			{
				imageViewWindow.Visibility = Visibility.Visible;
				imageViewWindow.Topmost = !Debugger.IsAttached;
			}
		}

		private void WorkflowEditorMainWindow_Closing(object sender, CancelEventArgs e)
		{
			// The close is always cancelled here; MinClose either hides the windows or shuts the
			// application down itself.
			MinClose();
			e.Cancel = true;
		}

		private void MinClose()
		{
			// While the server process is running the editor only hides, so it can be shown again
			// through ReactiveMainWindow.
			if (!IsTubeScanProcessRunning)
			{
				if (!string.IsNullOrEmpty(CurrentOrderAbsoluteDirectory))
				{
					string path = GenerateCompleteWorkflowDataPath(CurrentOrderAbsoluteDirectory, CurrentOrderRelativeDirectoryOrTicketName);
					SaveWorkflow(path);
				}
				ShutDownMainWindowThreads();
				// Unhooks this handler so later Closing events are no longer cancelled.
				Closing -= WorkflowEditorMainWindow_Closing;
				TubeLog.nqLog.LogInfo(string.Format("WorkflowEditor exites normally"));
				System.Windows.Application.Current.Shutdown();
			}
			else
			{
				if (imageViewWindow != null)
				{
					imageViewWindow.Visibility = Visibility.Hidden;
				}
				Visibility = Visibility.Hidden;
				System.Action hideMainWindow = HideMainWindow;
				if (hideMainWindow != null)
				{
					hideMainWindow();
				}
			}
		}

		private void MainWindow_Activated(object sender, EventArgs e)
		{
			// Moves keyboard focus to ControlGrid on every activation; Topmost is set only when no
			// debugger is attached.
			ControlGrid.Focus();
			base.Topmost = !System.Diagnostics.Debugger.IsAttached;
		}

		private void MainWindow_Loaded(object sender, EventArgs e)
		{
			if (imageViewWindow != null)
			{
				imageViewWindow.DataContext = base.DataContext;
				imageViewWindow.Show();
			}
			ControlGrid.Focus();
			// The window handle exists only once the window is loaded, so the message hook is
			// added here.
			hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
			hwndSource.AddHook(WndProc);
		}

		private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			// WM_USER + 256 is 1280; the hook never sets handled, so every message still reaches
			// normal processing.
			if (msg == (int)(WM_USER + 256))
			{
				System.Windows.MessageBox.Show("WM_USER+0x100U received.");
			}
			return IntPtr.Zero;
		}

		private void RollManagementWindow_SealRollEvent(WatchingDirectoryQueue<RollTicket> queue, RollTicket roll)
		{
			// The three roll management handlers differ only in the target status passed to
			// SetOrderStatus.
			SetOrderStatus(queue, roll, nqOrderStatus.Sealed);
		}

		private void RollManagementWindow_SkipRollEvent(WatchingDirectoryQueue<RollTicket> queue, RollTicket roll)
		{
			SetOrderStatus(queue, roll, nqOrderStatus.Skipped);
		}

		private void RollManagementWindow_GarbageRollEvent(WatchingDirectoryQueue<RollTicket> queue, RollTicket roll)
		{
			SetOrderStatus(queue, roll, nqOrderStatus.Deleted);
		}

		private void rollTicketQueueInput_FileWatcherEvent(int hash)
		{
			// Reads the count of enqueued tickets fresh from the queue on each watcher event.
			invoke_SetActualLengthOfInQueue(rollTicketQueues.Input.GetQueueInfo().Enqueued);
		}

		private void invoke_SetActualLengthOfInQueue(int aInQueueLength)
		{
			// Dispatcher.Invoke blocks the calling thread until the UI thread runs the recursive
			// call, where CheckAccess is then true.
			if (Dispatcher.CheckAccess())
			{
				ActualLengthOfInQueue = aInQueueLength;
			}
			else
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate
				{
					invoke_SetActualLengthOfInQueue(aInQueueLength);
				}));
			}
		}

		private bool IsTubeScanProcessRunning
		{
			get
			{
				// Checks the four process names in the order listed and stops at the first that
				// has a running instance; the check is repeated on every read.
				Process[] processesByName = Process.GetProcessesByName("TubeScan");
				if (processesByName.Length == 0)
				{
					processesByName = Process.GetProcessesByName("TubeScan.vshost");
					if (processesByName.Length == 0)
					{
						processesByName = Process.GetProcessesByName("WpfWindowsMessagingTest");
						if (processesByName.Length == 0)
						{
							processesByName = Process.GetProcessesByName("WpfWindowsMessagingTest.vshost");
						}
					}
				}
				return processesByName.Length != 0;
			}
		}

		internal void FinishDataViewingThread()
		{
			// The flag alone cannot wake a thread blocked in GetConsumingEnumerable, so a
			// BreakTask is queued to deliver one more item.
			finishDataViewingThread = true;
			TubeBase.SequentialTasks.ConcurrentTasksQLink.Add(new BreakTask());
		}

		internal void WaitForFinishDataViewingThread()
		{
			if (dataViewingThread != null)
			{
				int managedThreadId = dataViewingThread.ManagedThreadId;
				TubeLog.nqLog.LogInfo("Try to set finished state for data viewing with sequency ID {0} to Stopped.", (object)managedThreadId);
				FinishDataViewingThread();
				TubeLog.nqLog.LogInfo("Finished state is set for data viewing with sequency ID {0} to Stopped.", (object)managedThreadId);
				// Waits up to 10000 ms; on timeout an InvalidOperationException is thrown and
				// dataViewingThread keeps its reference.
				int milliseconds = 10000;
                if (!ThreadEx.JoinWithPumping(dataViewingThread, milliseconds))
				{
					throw new InvalidOperationException("Data viewing thread is not finished within " + milliseconds + " milliseconds");
				}
				TubeLog.nqLog.LogInfo("Data viewing thread with sequency ID {0} is terminated normally.", (object)managedThreadId);
				dataViewingThread = null;
			}
		}

		[STAThread]
		internal void DataViewingThread()
		{
			try
			{
				// Discards tasks queued before this loop starts, so requests from before the
				// thread existed are not shown.
				while (TubeBase.SequentialTasks.ConcurrentTasksQLink.Count > 0)
				{
					TubeBase.SequentialTasks.ConcurrentTasksQLink.TryTake(out SequentialTask result);
				}
				while (!finishDataViewingThread)
				{
					// GetConsumingEnumerable blocks until a task arrives; the flag is checked
					// again after each item, so the BreakTask from FinishDataViewingThread ends
					// the loop.
					foreach (SequentialTask item in TubeBase.SequentialTasks.ConcurrentTasksQLink.GetConsumingEnumerable())
					{
						if (finishDataViewingThread)
						{
							break;
						}
						// Only ShowDefectImage tasks are handled; any other task is taken off the
						// queue and ignored.
						if (item != null && item.TaskType == SequentialTaskType.ShowDefectImage)
						{
							ShowDefectImageTask showDefectImageTask = item as ShowDefectImageTask;
							// Online images come from the WCF defect file client and offline ones
							// from the local defect file; a null file is ignored by
							// invoke_SetDefectImage, and RepeatConfig is null when the task has no
							// roll ticket.
							nqDefectFile defectFile = IsRollMapOnline_ThreadSafe ? (nqDefectFile)wcfDefectFile : defectFileR;
							invoke_SetDefectImage(
                                    defectFile, IsRollMapOnline_ThreadSafe, 
                                    new WasteInfo {
                                        WasteMask = showDefectImageTask.WasteMask,
                                        RepeatConfig = showDefectImageTask?.RollTicket?.RepeatConfig
                            });
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception ends the loop; it is logged and passed to the global handler, and
				// the loop is not restarted.
				TubeLog.nqLog.LogException(ex);
				TubeSystem.nqExceptionHandler.HandleException(Dispatcher.CurrentDispatcher.Thread.Name, ex);
			}
		}

		private void invoke_SetDefectImage(nqDefectFile aDefectFile, bool aIsRollMapOnline, WasteInfo wasteInfo)
		{
			// The repeat number comes from the defect file's current entry; only online mode
			// copies that entry's images into the buffers here, while offline the buffers are
			// passed on as they are.
			if (aDefectFile == null)
			{
				return;
			}
			currentRepeatNumber = aDefectFile.CurrentEntry.CurrentRepeatNumber;
			if (aIsRollMapOnline)
			{
				CreateImageBuffersIfNotReady();
				nqExclusiveNativeBufferFileExtension.AsDefectImageToBuffer(aDefectFile.CurrentEntry, defectImageBuffer);
				nqExclusiveNativeBufferFileExtension.AsDefectMaskToByteBuffer(aDefectFile.CurrentEntry,defectMaskImageBuffer);
				nqExclusiveNativeBufferFileExtension.AsReferenceImageToBuffer(aDefectFile.CurrentEntry, referenceImageBuffer);
			}
			invoke_AssignDefectImage(referenceImageBuffer, defectImageBuffer, defectMaskImageBuffer, wasteInfo);
		}

		private void CreateImageBuffersIfNotReady()
		{
			// Each buffer is allocated once and kept for the window's lifetime;
			// CreateRollMapProcessingClass receives these same instances.
			if (referenceImageBuffer == null)
			{
				referenceImageBuffer = new ExclusiveNativeBuffer(-1,4096,2048,false);
			}
			if (defectMaskImageBuffer == null)
			{
				defectMaskImageBuffer = new ExclusiveNativeBuffer(-1,4096,2048,false);
			}
			if (defectImageBuffer == null)
			{
				defectImageBuffer = new ExclusiveNativeBuffer(-1,4096,2048,false);
			}
		}

		private void invoke_AssignDefectImage(ExclusiveNativeBuffer aReferenceImageBuffer, ExclusiveNativeBuffer aDefectImageBuffer, ExclusiveNativeBuffer aDefectMaskImageBuffer, WasteInfo wasteInfo, int retries = 0)
		{		
			// All three bitmaps are rebuilt from the window's buffer fields; the buffer parameters
			// are only carried along to the retries.
			if (Dispatcher.CheckAccess())
			{
				try
				{
					nqBufferUtilities.Create8BitIndexedImage(defectMaskImageBuffer, defectOverlayBitmapPalette, ref defectMaskImage, DpiX, DpiY, RollMapWidthCutOff);
					nqBufferUtilities.CreateBgr32Image(defectImageBuffer, ref defectImage, DpiX, DpiY, RollMapWidthCutOff);
					nqBufferUtilities.CreateBgr32Image(referenceImageBuffer, ref referenceImage, DpiX, DpiY, RollMapWidthCutOff);
				}
				catch
				{
                    // A failed conversion is retried after 50 ms; the counter grows by one per
                    // failure, so the 11th failure rethrows, giving at most 11 attempts.
                    retries += 1;		
					if(retries > 10)
					{		
						throw;
					}
					// The continuation runs on a thread pool thread, so the next attempt goes
					// through the Dispatcher.Invoke branch below.
					Task.Delay(50).ContinueWith(t => invoke_AssignDefectImage(aReferenceImageBuffer, aDefectImageBuffer, aDefectMaskImageBuffer, wasteInfo, retries));
					return;
				}
                // The minimap shows the reference image and the zoom window the defect image, both
                // under the same mask overlay and waste info.
                ZoomMinimap.Bitmap = referenceImage.Source;
                ZoomMinimap.BitmapOverlay = defectMaskImage.Source;
                ZoomMinimap.WasteInfo = wasteInfo;
				if (imageViewWindow != null)
				{
                    imageViewWindow.Bitmap = defectImage.Source;
                    imageViewWindow.BitmapOverlay = defectMaskImage.Source;
                    imageViewWindow.WasteInfo = wasteInfo;
				}
				ZoomMinimap.ShowFullSize();
			}
			else
			{
				Dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(delegate
				{
					invoke_AssignDefectImage(aReferenceImageBuffer, aDefectImageBuffer, aDefectMaskImageBuffer, wasteInfo, retries);
				}));
			}
	
		}

        private BitmapSource Convert(System.Drawing.Bitmap aBitmap)
        {
            // Round-trips the GDI+ bitmap through an in-memory BMP; OnLoad caching decodes the
            // frame before the stream is disposed.
            using (Stream stream = new MemoryStream())
            {
                aBitmap.Save(stream, ImageFormat.Bmp);
                stream.Seek(0L, SeekOrigin.Begin);
                return new BmpBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            }
        }

		private void DefaultSetupRollMap(bool aCreateWebUserWasteZones)
		{
			// All drag tools start off; the tool commands turn them on later.
			rollMap.IsDraggingZoomEnabled = false;
			rollMap.IsDraggingUserWasteZoneEnabled = false;
			rollMap.IsDraggingUserIgnoreZoneEnabled = false;
			rollMap.IsDraggingLaneEnabled = false;
			rollMap.IsCreateWebUserWasteZones = aCreateWebUserWasteZones;
			// Handlers are added without ever being removed, so this method may run only once per
			// window, as the constructor calls it.
			rollMap.UserWasteZoneDefined += rollMap_UserWasteZoneDefined;
			rollMap.UserWasteZoneChanged += rollMap_UserWasteZoneChanged;
			rollMap.UserIgnoreZoneDefined += rollMap_UserIgnoreZoneDefined;
			rollMap.LaneClicked += rollMap_LaneClicked;
			rollMap.DefectClicked += rollMap_DefectClicked;
			rollMap.FreezeChanged += rollMap_FreezeChanged;
			rollMap.PreviewMouseDown += RollMap_PreviewMouseDown;
			if (!string.IsNullOrWhiteSpace(WorkflowEditorStartParameters.Instance.AcceptedDefectColor))
			{
				string text = WorkflowEditorStartParameters.Instance.AcceptedDefectColor;
				// Strips matching outer bracket pairs repeatedly, so "{(#FF00FF00)}" becomes
				// "#FF00FF00".
				while (text.StartsWith("{") && text.EndsWith("}") || (text.StartsWith("(") && text.EndsWith(")")) || (text.StartsWith("[") && text.EndsWith("]")))
				{
					text = text.Substring(1, text.Length - 2);
				}
				try
				{
					// Any string ColorConverter accepts works, such as a named color or #AARRGGBB;
					// anything else is logged and the roll map keeps its default brush.
					Brush acceptedDefectBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(text));
					rollMap.AcceptedDefectBrush = acceptedDefectBrush;
				}
				catch
				{
					TubeLog.nqLog.LogWarning(string.Format("String {0} is unknown color specification - parameter /AcceptedDefectColor will be ignored.", text));
				}
			}
		}

		private void RollMap_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Any mouse press on the map freezes it before the control handles the click.
			rollMap.Freeze(true);
		}

		private void DemoSetupRollMap()
		{
			// AddSomethingToRollMap then overrides this maximum and position with 1500.
			rollMap.Minimum = 0.0;
			rollMap.Maximum = 605.0;
			rollMap.Position = 600.0;
			rollMap.IsDraggingZoomEnabled = false;
			rollMap.IsDraggingUserWasteZoneEnabled = false;
			rollMap.IsDraggingUserIgnoreZoneEnabled = false;
			rollMap.IsDraggingLaneEnabled = false;
			OfflineDefectPresentersRegistrarInstance.Presenter = rollMap;
			OfflineBookmarksPresentersRegistrarInstance.RegisterPresenter(rollMap);
			AddSomethingToRollMap(OfflineDefectsDataInstance);
			IsRollMapOnline = false;
			CanEdit = true;
		}

		private void OnlineSetupRollmap()
		{
			// With no real roll loaded (the dummy id), the roll in production is looked up by the
			// current ticket name; if none matches, CurrentRoll stays the dummy.
			if (CurrentRoll.RollId.Equals(RollTicket.Dummy.RollId))
			{
				RollTicket currentProductionRoll = rollTicketQueues.GetCurrentProductionRoll(CurrentOrderRelativeDirectoryOrTicketName);
				if (currentProductionRoll != null)
				{
					CurrentRoll = currentProductionRoll;
				}
			}
			// Reading OnlineDefectsDataInstance here opens all channels if they are closed.
			defectsData = OnlineDefectsDataInstance;
			// UpdateJobAndProductData overwrites the order directory and ticket name, so the
			// workflow path built below points at the server's current order.
			UpdateJobAndProductData();
			OnlineDefectPresentersRegistrarInstance.Presenter = rollMap;
			OnlineBookmarksPresentersRegistrarInstance.RegisterPresenter(rollMap);
			resetZoomView();
			CreateDataViewingThread();
			CreateImageBuffersIfNotReady();
			// Online, the processing class reads images through the WCF defect file client and is
			// asked to convert masks to BGRA.
			CreateRollMapProcessingClass(new DefectImageBuffers(defectMaskImageBuffer, defectImageBuffer, referenceImageBuffer), CurrentRoll, wcfDefectFile, true);
			string completeWorkflowDataPath = GenerateCompleteWorkflowDataPath(CurrentOrderAbsoluteDirectory, CurrentOrderRelativeDirectoryOrTicketName);
			// An existing rollmap.wxp for the running order is applied on top of the live data.
			if (File.Exists(completeWorkflowDataPath))
			{
				LoadWorkflow(completeWorkflowDataPath, OnlineDefectsDataInstance);
			}
			((EditorCommands.CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = true;
			IsRollMapOnline = true;
			rollMap.UnFreeze(true);
			UnselectTools();
			CanEdit = true;
		}

		private void OfflineSetupRollMap(string aDirectory, string aPath, DefectWorkflowData aSkipWorkflowData = null)
		{
			// A missing roll directory only shows a message; the current roll stays loaded.
			if (!Directory.Exists(aDirectory))
			{
				System.Windows.MessageBox.Show($"Directory '{aDirectory}' belonging to current ticket couldn't be found. Make sure roll map folders and files do exist or manually remove this ticket file from queue input folder.");
				return;
			}
			nqDefectFile nqDefectFile;
			// The defect file is opened before anything is unloaded, so a failed open leaves the
			// current roll intact and only asks the user to retry.
			try
			{
				nqDefectFile = new nqDefectFile(aDirectory, aPath, true);
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("Please retry opening roll: " + ex.Message);
				return;
			}
			try
			{
				// If unloading or switching registrars throws, the file just opened is disposed
				// before the exception is rethrown.
				UnloadRoll();
				defectsData = OfflineDefectsDataInstance;
				OfflineDefectPresentersRegistrarInstance.Presenter = rollMap;
				OfflineBookmarksPresentersRegistrarInstance.RegisterPresenter(rollMap);
			}
			catch (Exception)
			{
				nqDefectFile.Dispose();
				throw;
			}
			defectFileR = nqDefectFile;
			// A passed workflow, as when leaving online mode, is handed to the parser and then
			// reassigned to the offline data, so the edits made online carry over.
			if (aSkipWorkflowData != null)
			{
				nqRollMapOffline.ParseRollMapAndSkipWorkflowData(defectFileR, OfflineDefectsDataInstance, aSkipWorkflowData);
				OfflineDefectsDataInstance.ReAssignWorkflowData(aSkipWorkflowData);
			}
			else
			{
				nqRollMapOffline.ParseRollMap(defectFileR, OfflineDefectsDataInstance);
			}
			// The optional .tbp file beside the roll map, for example dir\rollmap.tbp, is read in
			// binary form into the offline data.
			string text = Path.Combine(aDirectory, aPath);
			text = Path.ChangeExtension(text, ".tbp");
			if (File.Exists(text))
			{
				using (FileStream input = new FileStream(text, FileMode.Open))
				{
					using (BinaryReader reader = new BinaryReader(input))
					{
						TubeStorage.Binary.BinaryTypeIO binaryTypeIO = new TubeStorage.Binary.BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
						binaryTypeIO.ReadStart(reader);
						((IBinaryAccess)OfflineDefectsDataInstance).BinaryRead(binaryTypeIO, reader, 0);
					}
				}
			}
			SelectedDefectEntry.Reset();
			// The lane count comes from the defect file; the window property clamps it to 20, and
			// its callback pushes the clamped value back to the map.
			rollMap.ActiveLanes = (int)defectFileR.NumberOfActiveLanes;
			ActiveLanes = rollMap.ActiveLanes;
			// The map range is at least the ticket's repeat counter: with a maximum of 800 and a
			// counter of 950, both maximum and position become 950.
			if (CurrentRoll.RepeatCounter > defectsData.Maximum)
			{
				defectsData.Maximum = CurrentRoll.RepeatCounter;
			}
			rollMap.Position = defectsData.Maximum;
			rollMap.Maximum = defectsData.Maximum;
			CreateDataViewingThread();
			CreateImageBuffersIfNotReady();
			// Offline, the processing class reads from the local defect file without BGRA mask
			// conversion.
			CreateRollMapProcessingClass(new DefectImageBuffers(defectMaskImageBuffer, defectImageBuffer, referenceImageBuffer) , CurrentRoll, defectFileR, false);
			rollMap.UnFreeze(true);
			UnselectTools();
			CanEdit = true;
		}

		private void UnselectTools()
		{
			// Unchecks the three tool toggle buttons and hides any selected defect or event on the
			// map.
			btnSelectIgnoreZoneTool.IsChecked = false;
			btnSelectLaneTool.IsChecked = false;
			btnSelectWasteZoneTool.IsChecked = false;
			rollMap.HideSelectedDefectAndEventVisuals();
		}

		private void OfflineSetupWhileTubeScanRunning()
		{
			// Server is up but not auto-connected: the job and workflow clients are built so job
			// polling works, the first queued roll is shown offline, and setting
			// IsRollMapAutoUpdate to false starts the job data timer.
			CreateJobClient();
			CreateWorkflowClient();
			RollTicket roll = rollTicketQueues.Input.Peek();
			LoadItemAndItsWorkflow(roll);
			IsRollMapAutoUpdate = false;
			rollMap.UnFreeze(true);
			UnselectTools();
		}

		private void LoadItemAndItsWorkflow(RollTicket roll)
		{
			// Online, any non-null roll leads to a full switch to offline; offline, a null roll or
			// the roll already shown is a no-op.
			if (IsRollMapOnline)
			{
				SwitchOnlineToOffline(roll);
			}
			else
			{
				if (roll == null || roll.RollId.Equals(CurrentRoll.RollId))
				{
					return;
				}
				LoadItem(roll);
				LoadWorkflow(roll, CurrentDefectsDataInstance);
			}
		}

		private string GenerateCompleteWorkflowDataPath(RollTicket roll)
		{
			return GenerateCompleteWorkflowDataPath(roll.AbsoluteDirectory, roll.RelativeDirectory);
		}

		private string GenerateCompleteWorkflowDataPath(string pathAbsolute, string pathRelative)
		{
			// Only the absolute directory is used, so D:\data\roll7 gives
			// D:\data\roll7\rollmap.wxp whatever the relative part is.
			return Path.GetFullPath(Path.Combine(pathAbsolute, string.Format("{0}{1}", "rollmap", ".wxp")));
		}

		private void resetZoomView()
		{
			// Clears every image so no picture of the previous roll stays visible after a switch.
			ZoomMinimap.Bitmap = null;
			ZoomMinimap.BitmapOverlay = null;
			ZoomMinimap.WasteInfo = null;
			if (imageViewWindow != null)
			{
				imageViewWindow.Bitmap = null;
				imageViewWindow.BitmapOverlay = null;
				imageViewWindow.WasteInfo = null;
			}
		}

		private void AddSomethingToRollMap(DefectsData aDefectsData)
		{
			// Fills 15 lanes with 750 demo defects each, odd lanes at even positions 2 to 1500 and
			// even lanes at odd positions 1 to 1499, while ActiveLanes is set to 12.
			ActiveLanes = 12;
			for (int i = 1; i <= 15; i++)
			{
				for (int j = 1; j < 1500; j += 2)
				{
					aDefectsData.rmwAddLaneDefect(i, j + i % 2, 0, 0);
				}
			}
			rollMap.Minimum = 0.0;
			rollMap.Maximum = 1500.0;
			rollMap.Position = 1500.0;
		}

		private void AddSomethingToRollMap2(DefectsData aDefectsData)
		{
			// Fixed sample data: 24 lane defects with first argument 4 and four track events.
			aDefectsData.rmwAddLaneDefect(4, 5, 405, 0);
			aDefectsData.rmwAddLaneDefect(4, 10, 410, 0);
			aDefectsData.rmwAddLaneDefect(4, 15, 415, 215);
			aDefectsData.rmwAddLaneDefect(4, 100, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 150, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 200, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 250, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 300, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 350, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 400, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 450, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 500, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 4000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 5000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 10000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 10200, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 12000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 12200, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 14000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 14200, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 16000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 16200, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 18000, 0, 0);
			aDefectsData.rmwAddLaneDefect(4, 18200, 0, 0);
			aDefectsData.rmwAddTrackEvent(1, 15, 215, 415);
			aDefectsData.rmwAddTrackEvent(1, 25, 225, 0);
			aDefectsData.rmwAddTrackEvent(2, 65, 465, 0);
			aDefectsData.rmwAddTrackEvent(2, 70, 470, 0);
		}

		private void SwitchOnlineToPending()
		{
			TubeLog.nqLog.LogInfo("Try to switch from online to next pending offline roll.");
			// Polling stops and the mode flag drops before the wait, so the viewing thread and the
			// timers treat the editor as offline.
			IsRollMapAutoUpdate = false;
			IsRollMapOnline = false;
			string currentOrderRelativeDirectoryOrTicketName = CurrentOrderRelativeDirectoryOrTicketName;
			// The ticket for the order just left may not yet be in the Input queue, so it is
			// looked up again every 100 ms.
			RollTicket rollTicket = rollTicketQueues.Input[currentOrderRelativeDirectoryOrTicketName];
			int num = 0;
			Cursor cursor = base.Cursor;
			try
			{
				base.Cursor = Cursors.Wait;
				while (rollTicket == null)
				{
					Thread.Sleep(100);
					// DoEvents processes pending window messages during the wait so the window
					// keeps repainting.
					System.Windows.Forms.Application.DoEvents();
					rollTicket = rollTicketQueues.Input[currentOrderRelativeDirectoryOrTicketName];
					// num++ > 10 first holds on the 12th pass, so the wait ends after at most 12
					// sleeps, about 1.2 s.
					if (num++ > 10)
					{
						break;
					}
				}
			}
			finally
			{
				base.Cursor = cursor;
			}
			// With no ticket found, the roll is only unloaded and the map stays empty.
			if (rollTicket == null)
			{
				UnloadRoll();
				return;
			}
			CurrentRoll = rollTicket;
			if (ReferenceEquals(defectsData, OnlineDefectsDataInstance))
			{
				OnlineDefectPresentersRegistrarInstance.Presenter = null;
				OnlineBookmarksPresentersRegistrarInstance.UnregisterPresenter(rollMap);
			}
			// The online workflow is taken before the setter below closes the server channels,
			// then handed to the offline setup.
			DefectWorkflowData workflow = OnlineDefectsDataInstance.Workflow;
			OnlineDefectsDataInstance = null;
			OfflineSetupRollMap(CurrentRoll.AbsoluteDirectory, "rollmap", workflow);
			TubeLog.nqLog.LogInfo($"Successfully switched from online to next pending roll {CurrentRoll}.");
		}

		private void UnloadRoll()
		{
			rollMap.HideSelectedDefectAndEventVisuals();
			// Saves and clears before the defect file is released.
			SaveAndClearWorkflowAndRollData(DefectWorkflowData.ClearWorkflowMode.ResetWorkflow);
			IsRollMapOnline = false;
			// A defect file opened in shared read-only mode stays open; a file in any other mode
			// is disposed.
			if (defectFileR != null && defectFileR.Mode != nqDefectFile.nqDefectFileMode.OpenOrCreateReadOnly_Shared)
			{
				defectFileR.Dispose();
				defectFileR = null;
			}
			resetZoomView();
		}

		private void SwitchOnlineToOffline(RollTicket roll)
		{
			// A null roll keeps the editor online.
			if (roll == null)
			{
				return;
			}
			TubeLog.nqLog.LogInfo($"Try to switch from online to roll {roll}");
			IsRollMapAutoUpdate = false;
			IsRollMapOnline = false;
			// The roll map is detached from the online registrars only if it was presenting the
			// online data.
			if (ReferenceEquals(defectsData, OnlineDefectsDataInstance))
			{
				OnlineDefectPresentersRegistrarInstance.Presenter = null;
				OnlineBookmarksPresentersRegistrarInstance.UnregisterPresenter(rollMap);
			}
			// LoadItem does nothing when the roll is already CurrentRoll; the workflow then goes
			// into CurrentDefectsDataInstance, which is the offline one now that the flag is
			// false.
			LoadItem(roll);
			LoadWorkflow(roll, CurrentDefectsDataInstance);
			TubeLog.nqLog.LogInfo($"Successfully finished online mode and loaded roll {roll}.");
		}

		private void SwitchOfflineToOnline(RollTicket roll = null)
		{
			TubeLog.nqLog.LogInfo("Try to switch from offline to online mode");
			if (IsRollMapOnline)
			{
				TubeLog.nqLog.LogInfo("Editor is online already. Editor stays offline.");
			}
			else
			{
				// Probes the server again and records the result for later net counter sends.
				wasTubeScanServerOnlineAtStartUp = AllServicesUp();
				if (!wasTubeScanServerOnlineAtStartUp)
				{
					TubeLog.nqLog.LogInfo("TubeScan service is not online. Editor stays offline.");
				}
				else
				{
					// The offline roll's edits are saved and cleared before switching.
					SaveAndClearWorkflowAndRollData(DefectWorkflowData.ClearWorkflowMode.ResetWorkflow);
					if (ReferenceEquals(defectsData, OfflineDefectsDataInstance))
					{
						OfflineDefectPresentersRegistrarInstance.Presenter = null;
						OfflineBookmarksPresentersRegistrarInstance.UnregisterPresenter(rollMap);
					}
					// Setting null closes any old session; the next line reads the property again,
					// which opens fresh channels.
					OnlineDefectsDataInstance = null;
					TubeSystem.StateManager.Production.ProductionStateId stateId;
					bool autoLoadMask;
					// The clear counter read now becomes the baseline that later polls compare
					// against; a change there switches to the pending roll.
					OnlineDefectsDataInstance.GetAllMachineCountersAndMasks(out autoLoadMask, out stateId, out var clearCounter, out Position, out RepeatCounterTotal, out LabelCounterTotal, out GoodLabelCounterTotal, out DefectiveLabelCounterTotal, out GoodRepeatCounterTotal, out DefectiveRepeatCounterTotal, out var T2_WasteZonesFront, out var T2_WasteZonesBack, out var enabledLaneMask, out var groupLaneMask1left);
					UpdateJobAndProductData();
					CurrentClearCounter = clearCounter;
					// The production roll is looked up both before and after OnlineSetupRollmap,
					// because that call fetches job data again and may change the ticket name used
					// for the lookup.
					if (roll == null)
					{
						roll = rollTicketQueues.GetCurrentProductionRoll(CurrentOrderRelativeDirectoryOrTicketName);
					}
					if (roll != null)
					{
						CurrentRoll = roll;
					}
					OnlineSetupRollmap();
					if (roll == null)
					{
						roll = rollTicketQueues.GetCurrentProductionRoll(CurrentOrderRelativeDirectoryOrTicketName);
					}
					if (roll != null)
					{
						CurrentRoll = roll;
					}
					// Turning auto update on starts the roll map timer and stops job polling.
					IsRollMapAutoUpdate = true;
					TubeLog.nqLog.LogInfo("Successfully switched from offline to online mode");
				}
			}
		}

		private void ZoomMimimap_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Visibility value 0 is Visible, so a hidden or collapsed zoom window is shown again
			// on a minimap click.
			if (imageViewWindow != null && imageViewWindow.Visibility != 0)
			{
				imageViewWindow.Visibility = Visibility.Visible;
			}
		}

		private void ImageViewWindow_Closing(object sender, CancelEventArgs e)
		{
			// Cancelling keeps the window object, so the minimap's viewer link stays valid; the
			// window is only hidden.
			e.Cancel = true;
			imageViewWindow.Visibility = Visibility.Hidden;
		}

		private void CreateRollMapProcessingClass(DefectImageBuffers _imageBuffers,
			RollTicket _ticket, nqDefectFile _defectFile, bool convertMaskToBgra)
		{
			// A new processing object is built when none exists or its thread state is unknown,
			// Stopped or Aborted; a live one is only given the new defect file and ticket.
			if (dynamicRollMapProcessingClass == null || !dynamicRollMapProcessingClass.ThreadState.HasValue || dynamicRollMapProcessingClass.ThreadState.Value == System.Threading.ThreadState.Stopped || dynamicRollMapProcessingClass.ThreadState.Value == System.Threading.ThreadState.Aborted)
			{
				dynamicRollMapProcessingClass = new nQLinkDynamicRollMapProcessingClass(_imageBuffers, _ticket, _defectFile, convertMaskToBgra);
			}
			else
			{
				dynamicRollMapProcessingClass.SetDefectFile(_defectFile, _ticket, convertMaskToBgra);
			}
		}

		private void CreateDataViewingThread()
		{
			// At most one viewing thread exists; it is a background thread, so it does not keep
			// the process alive.
			if (dataViewingThread == null)
			{
				dataViewingThread = new Thread(()=>DataViewingThread())
				{
					Name = "Workflow Data Viewing Thread",
					Priority = ThreadPriority.Normal,
					IsBackground = true
				};
				dataViewingThread.Start();
				TubeLog.nqLog.LogInfo("New data viewing thread with sequency ID {0} is created.", dataViewingThread.ManagedThreadId);
			}
		}

		/// <summary>
		/// Off by default; while false, new or moved waste zones are never merged with overlapping
		/// ones.
		/// </summary>
		public bool AllowUserWasteZoneUnion { get; set; }

		private void recalculateNetCounters()
		{
			// Net counters are computed from the current defectsData and the window's clamped lane
			// count.
			webNetCounters.calculateNetCounters(defectsData, ActiveLanes);
            string notAcceptedDefectsInWasteZones = string.Format($"Not accepted total defects in all user waste zones: {webNetCounters.NotAcceptedTotalDefectsCount}");
            string acceptedDefectsInWasteZones = string.Format($"Accepted defects in all user waste zones: {webNetCounters.AcceptedLabelsCount}");
            string spaceInWasteZones = string.Format($"Space in all user waste zones: {webNetCounters.ZonesSpaceInLabels}");
            string lostSpaceInWasteZones = string.Format($"Lost space in all user waste zones: {webNetCounters.LostLabelsInUserWasteZones}");
            string wonSpaceByAcceptedErrors = string.Format($"Won space by accepted errors: {webNetCounters.WonLabelsByAcceptedErrorCount}");
            string totalSpaceDifference = string.Format($"Total space difference: {webNetCounters.TotalDifference}");
            string totalSpaceDifferenceExclAccepted = string.Format($"Total space difference excl. single accepted defects: {webNetCounters.TotalDifferenceExclSingleAccepted}");
            // ShowCalculatedNetCounters is Conditional("DEBUG"), so this call is removed in builds
            // without DEBUG, though the strings above are still formatted.
            ShowCalculatedNetCounters(notAcceptedDefectsInWasteZones, acceptedDefectsInWasteZones, spaceInWasteZones, lostSpaceInWasteZones, wonSpaceByAcceptedErrors, totalSpaceDifference, totalSpaceDifferenceExclAccepted);
		}

		[Conditional("DEBUG")]
		private static void ShowCalculatedNetCounters(string notAcceptedDefectsInWasteZones, string acceptedDefectsInWasteZones, string spaceInWasteZones, string lostSpaceInWasteZones, string wonSpaceByAcceptedErrors, string totalSpaceDifference, string totalSpaceDifferenceExclAccepted)
		{
			System.Windows.MessageBox.Show($"{notAcceptedDefectsInWasteZones}\n{acceptedDefectsInWasteZones}\n{spaceInWasteZones}\n{lostSpaceInWasteZones}\n\n{wonSpaceByAcceptedErrors}\n\n{totalSpaceDifference}\n{totalSpaceDifferenceExclAccepted}\n");
		}

		private void recalculateNetCountersAndSendIffOnline()
		{
			recalculateNetCounters();
			// Sends only when the last server probe succeeded; a failed send shows a topmost
			// message and the counters stay computed locally.
			if (wasTubeScanServerOnlineAtStartUp)
			{
				try
				{
					wcfWorkflow.UpdateNetCounters(webNetCounters);
				}
				catch (Exception)
				{
					nqTopMostMessageBox.Show("recalculateNetCountersAndSendIffOnline:\n\nSomething is goes wrong during communication with TubeScan server.\n\nMaybe connection is lost or TubeScan is closed.");
				}
			}
		}

		private void rollMap_DefectClicked(SelectedDefectEntry entry)
		{
			// The clicked entry is copied into the window's own instance; the processing class
			// receives the storage indices and the waste mask at that position, and nothing is
			// sent when no processing class exists yet.
			SelectedDefectEntry.CopyFrom(entry);
			(dynamicRollMapProcessingClass as nQLinkDynamicRollMapProcessingClass)?.SelectStorageIndicies(entry.DefectStorageIndex, entry.EventStorageIndex, defectsData.GetWasteMask(entry.DefectPosition));
		}

		private void rollMap_LaneClicked(int selected, int unselected)
		{
			// Marks the clicked lane as selected in the workflow.
			defectsData.Workflow.SelectLane(selected);
		}

		private void rollMap_UserWasteZoneDefined(UserWasteZoneDefinitionEventArgs e)
		{
            // CheckWasteZoneUnion is consulted only when union is allowed; a null list takes the
            // plain add path.
            List<nqWasteStartStop> list = AllowUserWasteZoneUnion ? defectsData.Workflow.CheckWasteZoneUnion(e.IsWebZone, e.Start, e.Stop, e.LaneStart, e.LaneStop) : null;
			if (list != null)
			{
				// The new zone is added at once so it shows on the map while the confirm box is
				// open; Cancel removes it again.
				nqUserWasteZone nqUserWasteZone = defectsData.Workflow.AddUserWasteZone(e.IsWebZone, e.Start, e.Stop, e.LaneStart, e.LaneStop, true);
				int count = list.Count;
				MessageBoxResult messageBoxResult = System.Windows.MessageBox.Show($"rollMap_UserWasteZoneDefined\nLeft: {nqUserWasteZone.Start}\nRight {nqUserWasteZone.Stop}\nUnion: {count}", "Add new waste zone?", MessageBoxButton.OKCancel);
				if (messageBoxResult == MessageBoxResult.Cancel)
				{
					defectsData.Workflow.RemoveUserWasteZone(nqUserWasteZone);
					return;
				}
                // On OK, UnionWasteZone adjusts Start and Stop using the listed zones; the
                // temporary zone is then removed and ReplaceUserWasteZones puts in the merged
                // result.
                double Start = e.Start;
                double Stop = e.Stop;
				DefectWorkflowData.UnionWasteZone(ref Start, ref Stop, list);
				defectsData.Workflow.RemoveUserWasteZone(nqUserWasteZone);
				defectsData.Workflow.ReplaceUserWasteZones(e.IsWebZone, Start, Stop, list, e.LaneStart, e.LaneStop);
			}
			else
			{
				nqUserWasteZone nqUserWasteZone2 = defectsData.Workflow.AddUserWasteZone(e.IsWebZone, e.Start, e.Stop, e.LaneStart, e.LaneStop, true);
				MessageBoxResult messageBoxResult2 = System.Windows.MessageBox.Show($"rollMap_UserWasteZoneDefined\nLeft: {nqUserWasteZone2.Start}\nRight {nqUserWasteZone2.Stop}\n", "Add new waste zone?", MessageBoxButton.OKCancel);
				if (messageBoxResult2 == MessageBoxResult.Cancel)
				{
					defectsData.Workflow.RemoveUserWasteZone(nqUserWasteZone2);
					return;
				}
				defectsData.Workflow.UnselectUserWasteZones();
			}
			// Both confirmed paths end here; cancelled ones return before net counters are
			// recomputed.
			recalculateNetCountersAndSendIffOnline();
		}

		private void rollMap_UserWasteZoneChanged(UserWasteZoneDefinitionEventArgs e)
		{
			// Acts only on the first zone whose move was confirmed; if there is none, nothing
			// changes and counters are not recomputed.
			nqUserWasteZone firstMoveConfirmedUserWasteZone = defectsData.Workflow.GetFirstMoveConfirmedUserWasteZone();
			if (firstMoveConfirmedUserWasteZone == null)
			{
				return;
			}
			// A zone dragged to zero or negative width is removed.
			if (firstMoveConfirmedUserWasteZone.Start >= firstMoveConfirmedUserWasteZone.Stop)
			{
				defectsData.Workflow.RemoveUserWasteZone(firstMoveConfirmedUserWasteZone);
			}
			else if (AllowUserWasteZoneUnion && defectsData.Workflow.UserWasteZoneCollection.Count >= 2)
			{
				// With union allowed and at least two zones, the moved zone is checked against the
				// others; if the result is only the zone itself nothing changes, otherwise the
				// zones are merged as on definition.
				firstMoveConfirmedUserWasteZone.IsMoveConfirmed = false;
				List<nqWasteStartStop> list = defectsData.Workflow.CheckWasteZoneUnion(firstMoveConfirmedUserWasteZone.IsWebZone, firstMoveConfirmedUserWasteZone.Start, firstMoveConfirmedUserWasteZone.Stop, firstMoveConfirmedUserWasteZone.LaneStart, firstMoveConfirmedUserWasteZone.LaneStop);
				if (list.Count != 1 || list[0] != firstMoveConfirmedUserWasteZone)
				{
					if (list != null)
					{
                        double Start = firstMoveConfirmedUserWasteZone.Start;
						double Stop = firstMoveConfirmedUserWasteZone.Stop;
						DefectWorkflowData.UnionWasteZone(ref Start, ref Stop, list);
						defectsData.Workflow.RemoveUserWasteZone(firstMoveConfirmedUserWasteZone);
						defectsData.Workflow.ReplaceUserWasteZones(firstMoveConfirmedUserWasteZone.IsWebZone, Start, Stop, list, firstMoveConfirmedUserWasteZone.LaneStart, firstMoveConfirmedUserWasteZone.LaneStop, false);
					}
					else
					{
						defectsData.Workflow.UnselectUserWasteZones();
					}
				}
			}
			recalculateNetCountersAndSendIffOnline();
		}

		private void rollMap_UserIgnoreZoneDefined(UserIgnoreZoneDefinitionEventArgs e)
		{
			// Shows the lane range first; the ignore zone is then added with no way to cancel.
			System.Windows.MessageBox.Show($"rollMap_UserWasteZoneDefined StartLane: {e.LaneStart} StopLane: {e.LaneStop}");
			defectsData.Workflow.AddUserIgnoreZone(e.Start, e.Stop, e.LaneStart, e.LaneStop, true);
		}

		private void rollMap_FreezeChanged(bool isFrozen)
		{
			// Freezing only unchecks the auto update command; the rollMapAutoUpdate flag and its
			// timer are left as they are.
			SetRollMapAutoUpdate_Setter(!isFrozen);
			SetZoomWindowState(isFrozen);
		}

		private void SetZoomWindowState(bool isFrozen)
		{
			if (imageViewWindow == null)
			{
				return;
			}
			// The zoom window is shown normally when frozen or offline, and minimized while the
			// online map is live.
			if (isFrozen || !IsRollMapOnline)
			{
				imageViewWindow.WindowState = WindowState.Normal;
			}
			else
			{
				imageViewWindow.WindowState = WindowState.Minimized;
			}
		}

		private double InnerMargin
		{
			get
			{
				return rollMap.InnerMargin;
			}
			set
			{
				// Negative margins are clamped to zero.
				rollMap.InnerMargin = Math.Max(value, 0.0);
			}
		}

		public TubeWpfControls.RollMap.nqWPFRollMapControl RollMap
		{
			get
			{
				return rollMap;
			}
		}

		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			Size result = base.ArrangeOverride(arrangeBounds);
			// Runs the full-scale zoom once, on the first arrange pass, after the roll map has a
			// layout size; the flag is cleared first so the zoom's own layout changes do not
			// repeat it.
			if (FullScaleZoomOnStartup)
			{
				FullScaleZoomOnStartup = false;
				btnRollMapZoom100_Click(null, null);
			}
			return result;
		}

		private void UpdateDataFromServerOpt()
		{
			// Ticks arriving while offline are ignored, including one queued just before a switch.
			if (!IsRollMapOnline_ThreadSafe)
			{
				return;
			}
			RemotableObjects.WcfClient.nqWcfDefectsData onlineDefectsDataInstance = OnlineDefectsDataInstance;
            onlineDefectsDataInstance.GetAllMachineCountersAndMasks(out var autoLoadMask, out var stateId, out var clearCounter, out Position, out RepeatCounterTotal, out LabelCounterTotal, out GoodLabelCounterTotal, out DefectiveLabelCounterTotal, out GoodRepeatCounterTotal, out DefectiveRepeatCounterTotal, out var T2_WasteZonesFront, out var T2_WasteZonesBack, out var enabledLaneMask, out var groupLaneMask1left);
			// Leaving production, or a changed clear counter, unchecks the online status and moves
			// to the pending roll; a stored counter of 3 and a server value of 4 switch, while the
			// int.MinValue start value never does.
			if (stateId != ProductionStateId.Production)
			{
				((EditorCommands.CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = false;
				SwitchOnlineToPending();
			}
			else if (int.MinValue != CurrentClearCounter && CurrentClearCounter != clearCounter)
			{
				((EditorCommands.CheckedTextRelayCommand)CommandRollMapOnlineStatus).IsChecked = false;
				SwitchOnlineToPending();
			}
			else
			{
				liveWatch.Restart();
				// Otherwise data, waste zones and lane masks are fetched and the live position is
				// set, with both steps timed for the trace output.
				onlineDefectsDataInstance.UpdateAllDataOpt(T2_WasteZonesFront, T2_WasteZonesBack, enabledLaneMask, groupLaneMask1left, autoLoadMask);
				liveWatch.Stop();
                AuxiliaryFunctions.InternalTrace.WriteLine("[Workflow Editor] Get server data: '{0:0.000}' ms", liveWatch.Elapsed.TotalMilliseconds);
				liveWatch.Restart();
				onlineDefectsDataInstance.LivePositionSetToMaximum(Position, RepeatCounterTotal);
				liveWatch.Stop();
				AuxiliaryFunctions.InternalTrace.WriteLine("[Workflow Editor] Live update: '{0:0.000}' ms", liveWatch.Elapsed.TotalMilliseconds);
				rollMap.Maximum = RepeatCounterTotal;
				rollMap.Position = Position;
			}
			// The counter is stored in every branch, so after a switch the next comparison uses
			// the new value.
			CurrentClearCounter = clearCounter;
		}

		public bool IsRollMapAutoUpdate
		{
			get
			{
				return rollMapAutoUpdate;
			}
			set
			{
				// The check mark is set before the field; afterwards only one of the two timers is
				// left running.
				SetRollMapAutoUpdate_Setter(value);
				rollMapAutoUpdate = value;
				if (!rollMapAutoUpdate)
				{
					StopDispatcherTimer(ref AutoRollMapUpdateTimer, AutoRollMapUpdateTimer_Tick);
					// Job polling runs at five times the update interval, so 200 ms gives 1000 ms.
					StartDispatcherTimer(ref AutoTubeScanJobAndProductDataUpdateTimer, AutoTubeScanJobAndProductDataUpdateTimer_Tick, TimeSpan.FromMilliseconds((double)WorkflowEditorStartParameters.Instance.UpdateInterval * 5.0));
				}
				else
				{
					StopDispatcherTimer(ref AutoTubeScanJobAndProductDataUpdateTimer, AutoTubeScanJobAndProductDataUpdateTimer_Tick);
					StartDispatcherTimer(ref AutoRollMapUpdateTimer, AutoRollMapUpdateTimer_Tick, TimeSpan.FromMilliseconds(WorkflowEditorStartParameters.Instance.UpdateInterval));
				}
			}
		}

		protected void AutoRollMapUpdateTimer_Tick(object sender, EventArgs e)
		{
			// The flag check skips a tick that was queued before auto update was turned off.
			if (rollMapAutoUpdate)
			{
				UpdateDataFromServerOpt();
			}
		}

		public bool RollMapAutoUpdateCanToggle
		{
			get
			{
				// Always true; the setter ignores its value.
				return true;
			}
			set
			{
			}
		}

		public void SetRollMapAutoUpdate(bool value)
		{
			IsRollMapAutoUpdate = value;
		}

		public void SetRollMapAutoUpdate_Setter(bool value)
		{
			((EditorCommands.CheckedRelayCommand)CommandRollMapRunning).IsChecked = value;
		}

		protected void AutoTubeScanJobAndProductDataUpdateTimer_Tick(object sender, EventArgs e)
		{
			UpdateCurrentTubeScanJobAndProductData();
		}

		private void StopDispatcherTimer(ref System.Windows.Threading.DispatcherTimer dt, EventHandler handler)
		{
			// Only a running timer is stopped and unhooked; a timer already stopped keeps its
			// subscription.
			if (dt != null && dt.IsEnabled)
			{
				dt.Stop();
				dt.Tick -= handler;
			}
		}

		private void StartDispatcherTimer(ref System.Windows.Threading.DispatcherTimer dt, EventHandler handler, TimeSpan interval)
		{
			// The DispatcherTimer constructor that takes a handler also starts the timer, so a
			// newly created one skips the block below; the interval is used only at creation.
			if (dt == null)
			{
				dt = new System.Windows.Threading.DispatcherTimer(interval, DispatcherPriority.Background, handler, base.Dispatcher);
			}
			if (!dt.IsEnabled)
			{
				// Removing before adding keeps exactly one subscription when a stopped timer is
				// restarted.
				dt.Tick -= handler;
				dt.Tick += handler;
				dt.Start();
			}
		}

		private void ExecuteCommandRollMapOnlineStatus(object o)
		{
		}

		private void SetRollMapOnline(bool p)
		{
			// Only going offline is honoured here: a request to go online while offline is
			// ignored, and connecting is done by SwitchOfflineToOnline.
			if (!IsRollMapOnline && p)
			{
				return;
			}
			IsRollMapOnline = p;
		}

		public bool IsRollMapRunning
		{
			get
			{
				return rollMap.IsRunning;
			}
			set
			{
				SetRollMapRunning_Setter(value);
				rollMap.IsRunning = value;
			}
		}

		public bool RollMapRunningCanToggle
		{
			get
			{
				return true;
			}
			set
			{
			}
		}

		public void SetRollMapRunning(bool value)
		{
			IsRollMapRunning = value;
		}

		public void SetRollMapRunning_Setter(bool value)
		{
		}

		public void DeactivateSelectedDefect()
		{
			// Hides the selection on the map and resets the window's SelectedDefectEntry, so
			// accept, reject and toggle no longer act on a defect.
			rollMap.HideSelectedDefectAndEventVisuals();
			SelectedDefectEntry.Reset();
		}

		public void ToggleWasteZoneEnabled()
		{
			IsDraggingUserWasteZoneEnabled = !IsDraggingUserWasteZoneEnabled;
		}

		public bool RemoveWasteZoneEnabled
		{
			get
			{
				// Read by the command CanExecute lambdas; the setter ignores its value.
				return defectsData != null && defectsData.Workflow.HasSelectedUserWasteZones();
			}
			set
			{
			}
		}

		public bool IsDraggingUserWasteZoneEnabled
		{
			get
			{
				return rollMap.IsDraggingUserWasteZoneEnabled;
			}
			set
			{
				SetDraggingUserWasteZoneEnabled_Setter(value);
				rollMap.IsDraggingUserWasteZoneEnabled = value;
			}
		}

		public void SetDraggingUserWasteZoneEnabled(bool value)
		{
			IsDraggingUserWasteZoneEnabled = value;
		}

		protected void SetDraggingUserWasteZoneEnabled_Setter(bool value)
		{
			// Turning the waste zone tool on unchecks the ignore zone and lane tools and drops the
			// defect selection; turning it off changes nothing else.
			if (value)
			{
				((EditorCommands.CheckedRelayCommand)CommandIgnoreZone).IsChecked = false;
				((EditorCommands.CheckedTextRelayCommand)CommandLane).IsChecked = false;
				DeactivateSelectedDefect();
			}
		}

		public bool IsDraggingUserIgnoreZoneEnabled
		{
			get
			{
				return rollMap.IsDraggingUserIgnoreZoneEnabled;
			}
			set
			{
				rollMap.IsDraggingUserIgnoreZoneEnabled = value;
			}
		}

		public bool IsCreateWebUserWasteZones
		{
			get
			{
				return rollMap.IsCreateWebUserWasteZones;
			}
			set
			{
				rollMap.IsCreateWebUserWasteZones = value;
			}
		}

		public void SetDraggingUserIgnoreZoneEnabled(bool value)
		{
			IsDraggingUserIgnoreZoneEnabled = value;
			// Unlike the waste zone tool, switching the ignore zone tool off clears every user
			// ignore zone.
			if (value)
			{
				((EditorCommands.CheckedRelayCommand)CommandWasteZone).IsChecked = false;
				((EditorCommands.CheckedTextRelayCommand)CommandLane).IsChecked = false;
				DeactivateSelectedDefect();
			}
			else if (defectsData != null)
			{
				defectsData.Workflow.ClearAllUserIgnoreZones();
			}
		}

		public bool IsLaneSelectionEnabled
		{
			get
			{
				return rollMap.IsDraggingLaneEnabled;
			}
			set
			{
				rollMap.IsDraggingLaneEnabled = value;
			}
		}

		public void SetLaneSelectionEnabled(bool value)
		{
			IsLaneSelectionEnabled = value;
			// Switching lane selection on turns the other two tools off; switching it off
			// unselects all lanes.
			if (value)
			{
				((EditorCommands.CheckedRelayCommand)CommandWasteZone).IsChecked = false;
				((EditorCommands.CheckedRelayCommand)CommandIgnoreZone).IsChecked = false;
				DeactivateSelectedDefect();
			}
			else if (defectsData != null)
			{
				defectsData.Workflow.UnselectAllLanes();
			}
		}

		public bool RemoveIgnoreZoneEnabled
		{
			get
			{
				return defectsData != null && defectsData.Workflow.HasSelectedUserIgnoreZones();
			}
			set
			{
			}
		}

		public bool HasSelectedLane
		{
			get
			{
				return defectsData != null && defectsData.Workflow.HasSelectedLane();
			}
			set
			{
			}
		}

		public bool IsSelectedLaneDisabled
		{
			get
			{
				return defectsData != null && defectsData.Workflow.IsSelectedLaneDisabled();
			}
			set
			{
			}
		}

		public string LaneButtonText
		{
			get
			{
				// Three states: with nothing selected it asks for a selection, otherwise it offers
				// the opposite of the selected lane's state.
				if (HasSelectedLane)
				{
					if (!IsSelectedLaneDisabled)
					{
						return "Disable Lane";
					}
					return "Enable Lane";
				}
				return "Select Lane!";
			}
			set
			{
			}
		}

		private void ToggleLane(bool IsSelectedLaneDisbled)
		{
			// Enables the selected lanes when the lane is disabled, and disables them otherwise.
			if (IsSelectedLaneDisbled)
			{
				defectsData.Workflow.EnableSelectedLanes();
			}
			else
			{
				defectsData.Workflow.DisableSelectedLanes();
			}
		}

		private void RemoveWorkflowObject()
		{
			// When both waste and ignore zones are selected only the ignore zones are removed; net
			// counters are recomputed only after waste zones are removed.
			if (RemoveWasteZoneEnabled && !RemoveIgnoreZoneEnabled)
			{
				defectsData.Workflow.RemoveSelectedtUserWasteZones();
				recalculateNetCountersAndSendIffOnline();
			}
			else if (RemoveIgnoreZoneEnabled)
			{
				defectsData.Workflow.RemoveSelectedUserIgnoreZones();
			}
		}

		private void SelectNextDefect()
		{
			rollMap.FindAndSelectNextDefect(SelectedDefectEntry);
		}

		private void SelectPreviousDefect()
		{
			rollMap.FindAndSelectPreviousDefect(SelectedDefectEntry);
		}

		private void LoadItem(RollTicket roll)
		{
			// Loading the roll already shown does nothing; otherwise the previous roll's edits are
			// saved and cleared, all tools are turned off, and the ticket fields are copied before
			// the defect file is opened.
			if (!roll.RollId.Equals(CurrentRoll.RollId))
			{
				TubeLog.nqLog.LogInfo("Try to load roll map data from {0}.", roll.AbsoluteDirectory);
				SaveAndClearWorkflowAndRollData(DefectWorkflowData.ClearWorkflowMode.ResetWorkflow);
				SetDraggingUserIgnoreZoneEnabled(value: false);
				SetLaneSelectionEnabled(value: false);
				SetDraggingUserWasteZoneEnabled(value: false);
				CurrentRoll = roll;
				// RollId must be a Guid string; the Guid constructor throws a FormatException
				// otherwise.
				CurrentOrderGuid = new Guid(roll.RollId);
				CurrentOperator = roll.Operator;
				CurrentlyLoadedProductNameOrNoName = roll.ProductName;
				CurrentOrderRelativeDirectoryOrTicketName = roll.RelativeDirectory;
				CurrentOrderAbsoluteDirectory = roll.AbsoluteDirectory;
				CurrentMachineSerialNumber = roll.InspectionMachineSerialNumber;
				RollCounter = roll.RollNumber;
				OfflineSetupRollMap(CurrentOrderAbsoluteDirectory, "rollmap");
				// Net counters are reset for the new roll.
				webNetCounters.SetRollDescription(roll, resetNetCounters: true);
				TubeLog.nqLog.LogInfo("Successfully loaded roll map");
			}
		}

		private TubeScanWorkflow LoadWorkflow(RollTicket roll, DefectsData aDefectsDataInstance)
		{
			// The path comes from the roll's absolute directory only.
			string path = GenerateCompleteWorkflowDataPath(roll);
			return LoadWorkflow(path, aDefectsDataInstance);
		}

		private TubeScanWorkflow LoadWorkflow(string path, DefectsData aDefectsDataInstance)
		{
			// Returns null when the .wxp file is missing; the .wbp file beside it is opened with
			// FileMode.Open, which throws if that file is missing.
			if (!File.Exists(path))
			{
				return null;
			}
			TubeLog.nqLog.LogInfo("Try to load workflow data from ticket {0}.", Path.GetDirectoryName(path));
			// The XML file holds the roll, user waste zones and disabled lanes; the binary file
			// holds the DefectWorkflowData with the accepted defects.
			TubeScanWorkflow tubeScanWorkflow = CustomXmlDeserializer.DeserializeTypeFile<TubeScanWorkflow>(path, TubeXmlDeserializeType.FromFile);
			string path2 = Path.ChangeExtension(path, ".wbp");
            BinaryTypeIO binaryTypeIO = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
			using (FileStream input = new FileStream(path2, FileMode.Open))
			{
				using (BinaryReader reader = new BinaryReader(input))
				{
					binaryTypeIO.ReadStart(reader);
					DefectsData defectsData2 = aDefectsDataInstance;
					DefectWorkflowData workflow = defectsData2.Workflow;
					DefectWorkflowData defectWorkflowData = binaryTypeIO.BinaryRead(reader);
					// For each of 32 channels, live defects whose position matches an accepted
					// defect are removed, so accepted positions 15 and 40 drop the defects at 15
					// and 40 from that channel's list.
					for(short channelIndex = 0; channelIndex<32; channelIndex++){
						List<LaneError> acceptedDefects = defectWorkflowData.AcceptedDefects[channelIndex];
						List<LaneError> list2 = defectsData2.Defects[channelIndex];
						IEnumerable<LaneError> toRemove = 
							from d in list2
							where acceptedDefects.Select(o=>o.DefectPosition).Contains(d.DefectPosition)
							select d;
						list2.RemoveAll(new Predicate<LaneError>(t=>toRemove.Contains(t)));
					}
					// Replaces the target workflow's contents with the data read from the binary
					// file.
					workflow.AssignData(defectWorkflowData);
				}
			}
			// Waste zones and disabled lanes from the XML file are applied after the binary data.
			aDefectsDataInstance.Workflow.SetUserWasteZones(tubeScanWorkflow.UserWasteZones);
			aDefectsDataInstance.Workflow.DisableLanes(tubeScanWorkflow.UserDisabledLanes);
			TubeLog.nqLog.LogInfo("Successfully loaded workflow data.");
			return tubeScanWorkflow;
		}

		private void SaveWorkflow(string aCompletePath)
		{
			// Writes only if the directory exists and some edit exists, i.e. accepted defects,
			// ignore zones, waste zones or disabled lanes. Otherwise any earlier files stay as they are.
			if (Directory.Exists(Path.GetDirectoryName(aCompletePath)) && (defectsData.Workflow.AcceptedDefects.Any((nqListLaneError f) => f.Count > 0) || defectsData.Workflow.UserIgnoreZoneCollection.Count() > 0 || defectsData.Workflow.UserWasteZoneCollection.Count() > 0 || defectsData.Workflow.UserLaneState.Any((nqLaneState f) => f.HasFlag(nqLaneState.UserDisabled))))
			{
				// The XML part always stores CurrentRoll, even when Save Workflow writes to
				// another file, and Load Complete Workflow reopens the roll from it.
				TubeScanWorkflow tubeScanWorkflow = new TubeScanWorkflow
				{
					OrderPart = CurrentRoll,
					UserWasteZones = defectsData.Workflow.UserWasteZoneCollection
				};
				// Disabled lanes are stored as indexes, so UserDisabled flags on lanes 2 and 5
				// give [2, 5].
				tubeScanWorkflow.UserDisabledLanes = (from p in Enumerable.Range(0, defectsData.Workflow.UserLaneState.Length)
				where defectsData.Workflow.UserLaneState[p].HasFlag(nqLaneState.UserDisabled)
				select p).ToArray();
				// The XML is written with FileOptions.WriteThrough; the .wbp file beside it is
				// recreated on each save.
				CustomXmlSerializer.SerializeToFile(tubeScanWorkflow, aCompletePath, TubeXmlSerializeType.ToFile, "TubeScanWorkflow", nqTubeScanVersion.TubeScanAssemblyVersion, FileOptions.WriteThrough);
				string path2 = Path.ChangeExtension(aCompletePath, ".wbp");
                BinaryTypeIO binaryTypeIO = new BinaryTypeIO(nqRegisterKnownBinaryTubeScanTypes.Instance);
				using (FileStream output = new FileStream(path2, FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(output))
					{
						binaryTypeIO.WriteStart(writer);
						DefectWorkflowData value = defectsData.Workflow;
						binaryTypeIO.BinaryWrite(writer, value);
					}
				}
				TubeLog.nqLog.LogInfo("Workflow changes successfully saved");
			}
		}

		private void UpdateJobAndProductData()
		{
			// wcfJob is used without a null check, so CreateJobClient must have run; every job
			// field is copied into the bound properties and currentJobInfo, ActiveLanes goes
			// through its clamping setter, and net counters restart.
			wcfJob.GetAllData(out var currentProductionState, out var machineSerialNumber, out var activeLanes, out var oper, out var orderRelativeDirectory, out var orderAbsoluteDirectory, out var orderGuid, out var productName, out var currentJobDirectory, out var rollCounter);
			CurrentProductionState = currentProductionState;
			CurrentOperator = oper;
			CurrentlyLoadedProductNameOrNoName = productName;
			CurrentJobDirectory = currentJobDirectory;
			RollCounter = rollCounter;
			CurrentOrderGuid = orderGuid;
			CurrentOrderRelativeDirectoryOrTicketName = orderRelativeDirectory;
			CurrentOrderAbsoluteDirectory = orderAbsoluteDirectory;
			CurrentMachineSerialNumber = machineSerialNumber;
			ActiveLanes = activeLanes;
			currentJobInfo.Operator = oper;
			currentJobInfo.ProductName = productName;
			currentJobInfo.RollNumber = rollCounter;
			currentJobInfo.MachineSerialNumber = machineSerialNumber;
			currentJobInfo.SetProductionState(currentProductionState);
			webNetCounters.SetRollDescription(CurrentlyLoadedProductNameOrNoName, RollCounter, CurrentOrderGuid, resetNetCounters: true);
		}

		private void UpdateCurrentTubeScanJobAndProductData()
		{
			// Does nothing before the job client exists.
			if (wcfJob != null)
			{
				wcfJob.GetAllData(out var stateId, out var _, out var _, out var oper, out var _, out var _, out var _, out var productName, out var _, out var rollNumber);
				currentJobInfo.Operator = oper;
				currentJobInfo.ProductName = productName;
				currentJobInfo.RollNumber = rollNumber;
				currentJobInfo.SetProductionState(stateId);
				// Goes online by itself when the server is in production and no roll ticket waits
				// in the input queue.
				if (stateId == ProductionStateId.Production && rollTicketQueues.Input.GetQueueInfo().Enqueued == 0)
				{
					SwitchOfflineToOnline();
				}
			}
		}

		private void ClearRollData()
		{
			defectsData.Clear();
		}

		private void SaveAndClearWorkflowAndRollData(DefectWorkflowData.ClearWorkflowMode aClearWorkflowMode)
		{
			// With no data nothing is saved or cleared, but the tools are still unselected.
			if (defectsData != null)
			{
				// Saves to the current order before clearing, so the edits land in the roll being
				// left.
				string path = GenerateCompleteWorkflowDataPath(CurrentOrderAbsoluteDirectory, CurrentOrderRelativeDirectoryOrTicketName);
				SaveWorkflow(path);
				rollMap.Position = 0.0;
				rollMap.Maximum = 0.0;
				defectsData.Workflow.Clear(aClearWorkflowMode);
				ClearRollData();
			}
			UnselectTools();
		}

		private System.Action CreateButtonPressedActionAnimation(System.Windows.Controls.Primitives.ButtonBase button, double delay)
		{
            // Looks up the non-public IsPressed setter on Button3Image and invokes it on the given
            // button; the async lambda returns at the await, so posting it does not block input.
            var mInfo = typeof(Button3Image).GetMethod("set_IsPressed", BindingFlags.Instance | BindingFlags.NonPublic);
			return new System.Action(async delegate()
			{
				mInfo.Invoke(button, new object[1] { true });
				await Task.Delay(TimeSpan.FromMilliseconds(delay));
				mInfo.Invoke(button, new object[1] { false });
			});
		}

		private void ToggleLaneToState(DefectWorkflowData.ToggleBool state)
		{
			// State_1 enables and State_0 disables the selected lanes; the accept button sends
			// State_0 and the stop button State_1, and any other value does nothing.
			switch (state)
			{
			default:
				return;
			case DefectWorkflowData.ToggleBool.State_1:
				defectsData.Workflow.EnableSelectedLanes();
				return;
			case DefectWorkflowData.ToggleBool.State_0:
				defectsData.Workflow.DisableSelectedLanes();
				return;
			case DefectWorkflowData.ToggleBool.ToggleBool:
				defectsData.Workflow.ToggleSelectedLanes();
				return;
			}
		}

		private bool ToggleOperation()
		{
			// Net counters are recomputed and sent only when something was toggled.
			bool flag = ToggleSomething();
			if (flag)
			{
				recalculateNetCountersAndSendIffOnline();
			}
			return flag;
		}

		private bool ToggleSomething()
		{
			// Priority is lane tool, then ignore zone tool, then a selected defect; with the
			// ignore zone tool on but no zone selected, the defect is not toggled.
			if (IsLaneSelectionEnabled)
			{
				ToggleLaneToState(DefectWorkflowData.ToggleBool.ToggleBool);
				return true;
			}
			if (IsDraggingUserIgnoreZoneEnabled)
			{
				nqUserIgnoreZone firstSelectedUserIgnoreZone = defectsData.Workflow.GetFirstSelectedUserIgnoreZone();
				if (firstSelectedUserIgnoreZone != null)
				{
					defectsData.Workflow.ToggleDefectsInIgnoreZone(firstSelectedUserIgnoreZone);
					defectsData.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
					return true;
				}
			}
			else if (SelectedDefectEntry.DefectPosition >= 0.0)
			{
				// ToggleDefect returns the new state; a state of 0 counts as no change, so nothing
				// is redrawn and false is returned.
				SelectedDefectEntry.State = defectsData.ToggleDefect(SelectedDefectEntry, rollMap.ActiveLanes);
				if (SelectedDefectEntry.State != 0)
				{
					defectsData.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
					rollMap.ResizeDefectSelectionVisual(SelectedDefectEntry);
					return true;
				}
			}
			return false;
		}

		private void SetOrderStatus(WatchingDirectoryQueue<RollTicket> queue, RollTicket roll, nqOrderStatus rollStatus)
		{
			string path = GenerateCompleteWorkflowDataPath(roll);
			// Local and UTC times come from one DateTime.Now, so both stamps describe the same
			// instant.
			DateTime now = DateTime.Now;
			DateTime universalTime = now.ToUniversalTime();
			// Only the roll currently shown is saved first; other rolls keep their files as they
			// are.
			if (roll.RollId == CurrentRoll.RollId)
			{
				SaveWorkflow(path);
			}
			// Each status moves the ticket from its queue to the matching queue after stamping it;
			// any other status only saves.
			if (rollStatus == nqOrderStatus.Sealed)
			{
				queue.Dequeue(roll);
				roll.OrderStatus = nqOrderStatus.Sealed;
				roll.LocalSealedTime = now;
				roll.UtcSealedTime = universalTime;
				rollTicketQueues.Sealed.Enqueue(roll);
			}
			else if (rollStatus == nqOrderStatus.Skipped)
			{
				queue.Dequeue(roll);
				roll.OrderStatus = nqOrderStatus.Skipped;
				roll.LocalSkippedTime = now;
				roll.UtcSkippedTime = universalTime;
				rollTicketQueues.Skipped.Enqueue(roll);
			}
			else if (rollStatus == nqOrderStatus.Deleted)
			{
				queue.Dequeue(roll);
				roll.OrderStatus = nqOrderStatus.Deleted;
				roll.LocalGarbageTime = now;
				roll.UtcGarbageTime = universalTime;
				rollTicketQueues.Deleted.Enqueue(roll);
			}
		}

		private void Button_RollManagement_Click(object sender, RoutedEventArgs e)
		{
            // When the server is up but the editor is offline and not polling, job data is
            // refreshed first, which may switch the editor online.
            if (wasTubeScanServerOnlineAtStartUp && !IsRollMapOnline && !IsRollMapAutoUpdate)
			{
				UpdateCurrentTubeScanJobAndProductData();
			}
			if (rollManagementWindow != null)
			{
				if (rollManagementWindow.IsVisible)
				{
					rollManagementWindow.Activate();
				}
				else
				{
					// ShowDialog blocks until the roll management window closes, while its events
					// still reach the handlers here.
					rollManagementWindow.ShowDialog();
				}
			}
		}

		private void LoadCurrentOfflineWorkflow(RollTicket roll)
		{
			try
			{
				// A null roll from roll management means go online; exceptions are logged and
				// passed to the global handler instead of escaping the event.
				if (roll != null)
				{
					LoadItemAndItsWorkflow(roll);
				}
                else if (!IsRollMapOnline) {
                    SwitchOfflineToOnline();
                }
			}
			catch (Exception ex)
			{
				TubeLog.nqLog.LogException(ex);
				TubeSystem.nqExceptionHandler.HandleException(Dispatcher.CurrentDispatcher.Thread.Name, ex);
			}
		}

		private void Button_Defect_Accept_Click(object sender, RoutedEventArgs e)
		{
			// In lane mode Accept disables the selected lanes; otherwise a selected ignore zone
			// has its defects accepted and is removed, or else the selected defect is accepted.
			if (IsLaneSelectionEnabled)
			{
				ToggleLaneToState(DefectWorkflowData.ToggleBool.State_0);
				return;
			}
			nqUserIgnoreZone firstSelectedUserIgnoreZone = defectsData.Workflow.GetFirstSelectedUserIgnoreZone();
			if (firstSelectedUserIgnoreZone != null)
			{
				defectsData.Workflow.AcceptDefectsInIgnoreZone(firstSelectedUserIgnoreZone);
				defectsData.Workflow.RemoveSelectedUserIgnoreZones();
			}
			else if (SelectedDefectEntry.DefectPosition >= 0.0)
			{
				defectsData.Workflow.AcceptDefect(SelectedDefectEntry);
				defectsData.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
			}
		}

		private void Button_Defect_Stop_Click(object sender, RoutedEventArgs e)
		{
			// Mirror of Accept: lanes are enabled, ignore zone defects are rejected, or the
			// selected defect is rejected.
			if (IsLaneSelectionEnabled)
			{
				ToggleLaneToState(DefectWorkflowData.ToggleBool.State_1);
				return;
			}
			nqUserIgnoreZone firstSelectedUserIgnoreZone = defectsData.Workflow.GetFirstSelectedUserIgnoreZone();
			if (firstSelectedUserIgnoreZone != null)
			{
				defectsData.Workflow.RejectDefectsInIgnoreZone(firstSelectedUserIgnoreZone);
				defectsData.Workflow.RemoveSelectedUserIgnoreZones();
			}
			else if (SelectedDefectEntry.DefectPosition >= 0.0)
			{
				defectsData.Workflow.RejectDefect(SelectedDefectEntry);
				defectsData.ExternalUpdateAllPresenters(NotifyAction.DataChanged);
			}
		}

		private void Button_Jump_Previous(object sender, RoutedEventArgs e)
		{
			SelectPreviousDefect();
		}

		private void Button_Jump_Next(object sender, RoutedEventArgs e)
		{
			SelectNextDefect();
		}

		private void Go_Online_Command(object sender, ExecutedRoutedEventArgs e)
		{
			SwitchOfflineToOnline();
		}

		private void Button_Jump_Previous_Command(object sender, ExecutedRoutedEventArgs e)
		{
			// The animation is posted at background priority, so the selection below runs first.
			Dispatcher.BeginInvoke(DispatcherPriority.Background, JumpPreviousActionAnimation);
			SelectPreviousDefect();
		}

		private void Button_Jump_Next_Command(object sender, ExecutedRoutedEventArgs e)
		{
			Dispatcher.BeginInvoke(DispatcherPriority.Background, JumpNextActionAnimation);
			SelectNextDefect();
		}

		private void Button_Command_Defect_Toggle(object sender, ExecutedRoutedEventArgs e)
		{
			// The animation plays only when editing is allowed and the toggle changed something.
			if (CanEdit && ToggleOperation())
			{
				Dispatcher.BeginInvoke(DispatcherPriority.Background, DefectToggleActionAnimation);
			}
		}

		private void Button_Remove_Ignore_Zone(object sender, RoutedEventArgs e)
		{
			defectsData.Workflow.RemoveSelectedUserIgnoreZones();
		}

		private void Button_Clear_Workflow(object sender, RoutedEventArgs e)
		{
			defectsData.Workflow.Clear(DefectWorkflowData.ClearWorkflowMode.ResetWorkflowUnselectedOnly);
		}

		private void Button_Save_Workflow(object sender, RoutedEventArgs e)
		{
			// Saves to a chosen file; nothing is written on cancel or when there are no edits.
			string saveFileName = nqFileExplorer.GetSaveFileName(".wxp", "Workflow XML files (*.wxp)|*.wxp|All files (*.*)|*.*");
			if (saveFileName != null)
			{
				SaveWorkflow(saveFileName);
			}
		}

		private void Button_Load_Workflow(object sender, RoutedEventArgs e)
		{
			// Loads into the current data instance; the .wbp file must sit beside the chosen .wxp.
			string fileName = nqFileExplorer.GetFileName(nqDirectory.PathProcessData, ".wxp", "Workflow XML files (*.wxp)|*.wxp|All files (*.*)|*.*");
			if (fileName != null)
			{
				LoadWorkflow(fileName, CurrentDefectsDataInstance);
			}
		}

		private void Button_Load_Complete_Workflow(object sender, RoutedEventArgs e)
		{
			// Clears the shown roll, loads the workflow to learn its roll, then opens that roll
			// through OfflineSetupRollMap, passing the offline workflow object.
			string fileName = nqFileExplorer.GetFileName(Path.Combine(nqDirectory.BasePath, nqDirectory.PathProcessData), ".wxp", "Workflow XML files (*.wxp)|*.wxp|All files (*.*)|*.*");
			if (fileName != null)
			{
				SaveAndClearWorkflowAndRollData(DefectWorkflowData.ClearWorkflowMode.ResetWorkflow);
				TubeScanWorkflow tubeScanWorkflow = LoadWorkflow(fileName, CurrentDefectsDataInstance);
				CurrentRoll = tubeScanWorkflow.OrderPart;
				CurrentOrderAbsoluteDirectory = tubeScanWorkflow.OrderPart.AbsoluteDirectory;
				CurrentOrderRelativeDirectoryOrTicketName = tubeScanWorkflow.OrderPart.RelativeDirectory;
				OfflineSetupRollMap(tubeScanWorkflow.OrderPart.AbsoluteDirectory, "rollmap", OfflineDefectsDataInstance.Workflow);
			}
		}

		private void Button_Load_Item(object sender, RoutedEventArgs e)
		{
			// Reads a roll ticket from an .item file and loads its roll map without its workflow.
			string fileName = nqFileExplorer.GetFileName(Path.Combine(nqDirectory.BasePath, nqDirectory.PathProcessData), ".item", "Item XML files (*.item)|*.item|All files (*.*)|*.*");
			if (fileName != null)
			{
				RollTicket roll = CustomXmlDeserializer.DeserializeTypeFile<RollTicket>(fileName, TubeXmlDeserializeType.FromItemFile);
				LoadItem(roll);
			}
		}

		private void Button_Connect_Workflow(object sender, RoutedEventArgs e)
		{
			// Runs online setup directly, without the server probe and the save and clear that
			// SwitchOfflineToOnline performs.
			OnlineSetupRollmap();
		}

		private void Button_Update_Workflow(object sender, RoutedEventArgs e)
		{
			UpdateDataFromServerOpt();
		}

		private void Button_Remove_Waste_Zone(object sender, RoutedEventArgs e)
		{
			defectsData.Workflow.RemoveSelectedtUserWasteZones();
		}

		private void btnRollMapZoomIn_Click(object sender, RoutedEventArgs e)
		{
			RollMap.ZoomIn();
		}

		private void btnRollMapZoom100_Click(object sender, RoutedEventArgs e)
		{
			// Resets the zoom and moves the view to the maximum; ArrangeOverride also calls this
			// once at startup.
			RollMap.Zoom100();
			RollMap.NavigateViewToMaximum();
		}

		private void btnRollMapZoomOut_Click(object sender, RoutedEventArgs e)
		{
			RollMap.ZoomOut();
		}

		private void btnRollMapFreeze_Click(object sender, RoutedEventArgs e)
		{
		}
       

		public ICommand CommandRollMapAutoUpdate
		{
			get
			{
				// Commands are built on first read and cached; the last lambda reports the checked
				// state.
				if (commandRollMapAutoUpdate == null)
				{
					commandRollMapAutoUpdate = new EditorCommands.CheckedRelayCommand(this, null, (object p) => true, delegate(bool p)
					{
						SetRollMapAutoUpdate(p);
					}, (object p) => IsRollMapAutoUpdate);
				}
				return commandRollMapAutoUpdate;
			}
		}

		public ICommand CommandRollMapOnlineStatus
		{
			get
			{
				if (commandRollMapOnlineStatus == null)
				{
					// Executable unless in demo mode; a check change goes through
					// SetRollMapOnline, which only allows going offline.
					commandRollMapOnlineStatus = new EditorCommands.CheckedTextRelayCommand(this, ExecuteCommandRollMapOnlineStatus, (object p) => StartMode != eStartMode.DemoMode, (object p) => StartMode == eStartMode.OfflineMode, "DEMO", "OFFLINE", "ONLINE", delegate(bool p)
					{
						SetRollMapOnline(p);
					}, (object p) => IsRollMapOnline);
				}
				return commandRollMapOnlineStatus;
			}
		}

		public ICommand CommandRollMapRunning
		{
			get
			{
				if (commandRollMapRunning == null)
				{
					commandRollMapRunning = new EditorCommands.CheckedRelayCommand(this, null, (object p) => true, delegate(bool p)
					{
						SetRollMapRunning(p);
					}, (object p) => IsRollMapRunning);
				}
				return commandRollMapRunning;
			}
		}

		public ICommand CommandWasteZone
		{
			get
			{
				if (commandWasteZone == null)
				{
					// The waste and ignore zone tools are available only while CanEdit is true.
					commandWasteZone = new EditorCommands.CheckedRelayCommand(this, null, (object p) => CanEdit, delegate(bool p)
					{
						SetDraggingUserWasteZoneEnabled(p);
					}, (object p) => IsDraggingUserWasteZoneEnabled);
				}
				return commandWasteZone;
			}
		}

		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			MinClose();
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
		}

		private void Command_Toggle_Debug_Buttons_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			// Switches the debug buttons between visible and enabled, and collapsed and disabled.
			if ((Visibility)Resources["DebugVisible"] == Visibility.Visible)
			{
				Resources["DebugVisible"] = Visibility.Collapsed;
				Resources["DebugEnable"] = false;
			}
			else
			{
				Resources["DebugVisible"] = Visibility.Visible;
				Resources["DebugEnable"] = true;
			}
		}

		private void Command_Enable_Debug_Buttons(object sender, ExecutedRoutedEventArgs e)
		{
			Visibility visibility = (Visibility)Resources["DebugVisible"];
			bool flag = false;
			// Enabling toggles only while the buttons are visible; hidden buttons are always
			// disabled.
			flag = ((visibility == Visibility.Visible) ? (!(bool)Resources["DebugEnable"]) : false);
			Resources["DebugEnable"] = flag;
		}

		private void buttonFullScale_Click(object sender, RoutedEventArgs e)
		{
			// Toggling full scale also unfreezes the map.
			rollMap.ToggleFullScale(buttonFullScale);
			rollMap.UnFreeze(true);
		}

		public ICommand CommandIgnoreZone
		{
			get
			{
				if (commandIgnoreZone == null)
				{
					commandIgnoreZone = new EditorCommands.CheckedRelayCommand(this, null, (object p) => CanEdit, delegate(bool p)
					{
						SetDraggingUserIgnoreZoneEnabled(p);
					}, (object p) => IsDraggingUserIgnoreZoneEnabled);
				}
				return commandIgnoreZone;
			}
		}

		public bool RemoveWorkflowObjectEnabled => RemoveWasteZoneEnabled || RemoveIgnoreZoneEnabled;

		public ICommand CommandWorkflowObject
		{
			get
			{
				if (commandWorkflowObject == null)
				{
					commandWorkflowObject = new EditorCommands.RelayCommand(this, delegate(object p)
					{
						RemoveWorkflowObject();
					}, (object p) => RemoveWorkflowObjectEnabled && CanEdit);
				}
				return commandWorkflowObject;
			}
		}

		/// <summary>
		/// Runs ToggleOperation only while CanEdit is true.
		/// </summary>
		public EditorCommands.RelayCommand ToggleRollMapObject => toggleRollMapObject ?? (toggleRollMapObject = new EditorCommands.RelayCommand(this, (object p) => ToggleOperation(), (object p) => CanEdit));

		private void Button_Defect_Toggle_Click(object sender, RoutedEventArgs e)
		{
			ToggleOperation();
		}

		public ICommand CommandLane
		{
			get
			{
				if (commandLane == null)
				{
					// Executing toggles the selected lane and is allowed only with a lane
					// selected; the checked state drives SetLaneSelectionEnabled.
					commandLane = new EditorCommands.CheckedTextRelayCommand(this, delegate(object p)
					{
						ToggleLane(IsSelectedLaneDisabled);
					}, (object p) => HasSelectedLane, (object p) => IsSelectedLaneDisabled && CanEdit, "<X>", "Off", "On", delegate(bool p)
					{
						SetLaneSelectionEnabled(p);
					}, (object p) => IsLaneSelectionEnabled);
				}
				return commandLane;
			}
		}

		private void CommandLane_CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Routed command form of the lane toggle, gated by a selected lane and CanEdit.
			e.CanExecute = (HasSelectedLane && CanEdit);
		}

		private void CommandLane_CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			ToggleLane(IsSelectedLaneDisabled);
		}

		protected enum eStartMode
		{
			/// <summary>
			/// Chosen once in the constructor from the demo and offline start flags.
			/// </summary>
			DemoMode = 0,
			OnlineMode = 1,
			OfflineMode = 2
		}

		[Flags]
		protected enum eStartModeModifier
		{
			None = 0,
			OfflineQueuedItemsTubeScanUpdate = 1,
			OfflineQueuedItems = 2
		}
	}
}
