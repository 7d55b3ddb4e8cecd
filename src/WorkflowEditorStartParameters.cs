namespace TubeWorkflowEditor
{
    using System;
    using EditorCommands;



    /// <summary> Recieves, parses command line parameters and provides editor start parameters</summary>
    public class WorkflowEditorStartParameters
    {
        /// <summary> Editor starts its debugger window </summary>
        public readonly bool StartDebugger;
        /// <summary> debug/test buttom controls (File Editor, refresh controls) button controls are visible</summary>
        public readonly bool DebugButtonsVisible;
        public readonly bool MaximizeNoBorder;
        /// <summary> In this demo mode probe emulator is used rather than real productinon probes and controls</summary>
        public readonly bool DemoMode;
        /// <summary> real (production) probe and controls are added, but operator data are emukated </summary>
        public readonly bool OfflineMode;
        public readonly string OfflineModePath;
        /// <summary> doubling of the tube image </summary>
        public readonly bool ZoomWindow;
        public readonly bool AutoConnect;
        /// <summary> For example 500 ms. This is an interval between monitoring control system states. Dispatcher based timer. May be long,
        /// for example 3 sec, due to new monitoring states window "Monitoring states window"</summary>
        public readonly bool AutoUpdate;
        /// <summary>
        /// Field defaults apply only to the private constructor's default Instance.
        /// CreateFromArguments always replaces them with its own defaults of 1 and 10.0.
        /// </summary>
        public readonly double UpdateInterval = 500;
        public readonly int WidthCuttOff;
        public readonly bool StartFromTubeScan;
        public readonly bool ShowTabIfHidden, StartVisible;

        public readonly string AcceptedDefectColor;
        public readonly bool AutoSave;
        public readonly double AutoSaveInterval_min = 5;
        public readonly bool CanEditAnyRoll;

        /// <summary>
        /// Holds field defaults until CreateFromArguments replaces it. Code that reads Instance
        /// earlier sees every flag false and empty strings as null.
        /// </summary>
        public static WorkflowEditorStartParameters Instance = new WorkflowEditorStartParameters();

        /// <summary>
        /// class instance
        /// </summary>
        private WorkflowEditorStartParameters() { }

        protected WorkflowEditorStartParameters(bool aStartDebugger, bool aStartVisible, bool aDebugButtonsVisible, bool aMaximizeNoBorder, bool aDemoMode,
            bool aZoomWindow, bool aAutoConnect, bool aAutoUpdate, double aUpdateInterval, int aWidthCuttOff,
            bool aStartFromTubeScan,
            bool aShowTabIfHidden, bool aOfflineMode, string aOfflineModePath, string aAcceptedDefectColor,
            bool aAutoSave, double aAutoSaveInterval, bool canEditAnyRoll)
        {
            StartDebugger = aStartDebugger;
            StartVisible = aStartVisible;
            DemoMode = aDemoMode;
            MaximizeNoBorder = aMaximizeNoBorder;
            DebugButtonsVisible = aDebugButtonsVisible;
            ZoomWindow = aZoomWindow;
            AutoConnect = aAutoConnect;
            AutoUpdate = aAutoUpdate;
            UpdateInterval = aUpdateInterval;
            WidthCuttOff = aWidthCuttOff;
            StartFromTubeScan = aStartFromTubeScan;
            ShowTabIfHidden = aShowTabIfHidden;
            OfflineMode = aOfflineMode;
            OfflineModePath = aOfflineModePath;
            AcceptedDefectColor = aAcceptedDefectColor;
            AutoSave = aAutoSave;
            AutoSaveInterval_min = aAutoSaveInterval;
            CanEditAnyRoll = canEditAnyRoll;
        }

        /// <summary>
        /// creates the instance of the class by parsing the command line
        /// parameters and converting these parameters to values of the instance class members 
        /// </summary>
        public static void CreateFromArguments(string[] args)
        {
            // editor start parameters

            // debugger
            bool startDebugger = false; // Start Debugger window
            bool startVisible = false;

            // debug tests controlls visible or not
            bool debugButtonsVisible = false; // Debug buttons visibility

            bool maximizeNoBorder = false; // Maximize no border

            bool demoMode = false; // demo mode

            bool startFromTubeScan = false;
            bool showTabIfHidden = false;   // Show tab if hidden. Two of the last paramers are maid for turning on demo mode from the data base.
            // If the running programm editor(remotely. For example from the database) disables (sets 0) the VisibleToUser,
            // then if no "ShowTabIfHidden" TubeWorkflowEditor (remotely) sets VisibleInMenu = "1" and opened segments and
            // forbids closing of the tabs. So debug mode is turned only if VisibleInMenu is set "1"

            bool zoomWondow = false, autoConnect = false, offlineMode = false;
            string offlineModePath = string.Empty;
            double updateInterval = 1;
            int widthcuttOff = 0;
            string acceptedDefectColor = string.Empty;

            bool autoUpdate = false;
            bool autoSave = false;
            double autoSaveInterval = 10.0;
            bool canEditAnyRoll = false;

            // Arguments are compared without case against exact names. Unknown ones, and value
            // tokens that follow a switch, are skipped because they match no name.
            for (int i = 0; i < args.Length; i++)
            {
                string argName = args[i];

                if (argName.Equals("/StartDebugger", StringComparison.InvariantCultureIgnoreCase))
                    startDebugger = true;
                if (argName.Equals("/StartVisible", StringComparison.InvariantCultureIgnoreCase))
                    startVisible = true;

                if (argName.Equals("/StartFromTubeScan", StringComparison.InvariantCultureIgnoreCase))
                    startFromTubeScan = true;
                if (argName.Equals("/ShowTabIfHidden", StringComparison.InvariantCultureIgnoreCase))
                    showTabIfHidden = true;

                if (argName.Equals("/DemoMode", StringComparison.InvariantCultureIgnoreCase))
                    demoMode = true;

                if (argName.Equals("/DebugButtonsVisible", StringComparison.InvariantCultureIgnoreCase))
                    debugButtonsVisible = true;

                if (argName.Equals("/MaximizeNoBorder", StringComparison.InvariantCultureIgnoreCase))
                    maximizeNoBorder = true;

                // The chain from here on is else-if. The switches above are tested on their own,
                // so any argument is checked against every name without a problem.
                if (argName.Equals("/ZoomWindow", StringComparison.InvariantCultureIgnoreCase))
                    zoomWondow = true;
                else if (argName.Equals("/AutoConnect", StringComparison.InvariantCultureIgnoreCase))
                {
                    autoConnect = true;
                }
                else if (argName.Equals("/AutoUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The value after /AutoUpdate is optional. "/AutoUpdate 3" sets the interval
                    // to 3, while "/AutoUpdate /AutoSave" leaves it at 1. The number is parsed
                    // with the current culture.
                    autoUpdate = true; double value;
                    if (i + 1 < args.Length && double.TryParse(args[i + 1], out value))
                        updateInterval = value;
                }
                else if (argName.Equals("/UpdateInterval", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i + 1 < args.Length && double.TryParse(args[i + 1], out double value))
                        updateInterval = value;
                }
                else if (argName.Equals("/WidthCuttOff", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i + 1 < args.Length && int.TryParse(args[i + 1], out int value))
                        widthcuttOff = value;
                }
                else if (argName.Equals("/OfflineMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    offlineMode = true;
                    // The path is read only when an argument follows, so /OfflineMode may come last.
                    if (i + 1 < args.Length)
                    {
                        offlineModePath = args[i + 1];
                    }
                }
                else if (argName.Equals("/AcceptedDefectColor", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (i + 1 < args.Length)
                    {
                        acceptedDefectColor = args[i + 1];
                    }
                }
                else if (argName.Equals("/AutoSave", StringComparison.InvariantCultureIgnoreCase))
                {
                    autoSave = true;
                    // "/AutoSave 2" gives an interval of 2; without a number the interval stays
                    // 10.0.
                    if (i + 1 < args.Length && double.TryParse(args[i + 1], out double value))
                        autoSaveInterval = value;
                }
                else if (argName.Equals("/CanEditAnyRoll", StringComparison.InvariantCultureIgnoreCase))
                    canEditAnyRoll = true;
            }

            // Instance is replaced as a whole rather than updated field by field, so readers see
            // either the old set of options or the new one.
            Instance = new WorkflowEditorStartParameters(startDebugger, startVisible, debugButtonsVisible, maximizeNoBorder, demoMode, zoomWondow, autoConnect,
                autoUpdate, updateInterval, widthcuttOff,
                startFromTubeScan, showTabIfHidden, offlineMode, offlineModePath, acceptedDefectColor, autoSave, autoSaveInterval, canEditAnyRoll);
        }
    }
}
