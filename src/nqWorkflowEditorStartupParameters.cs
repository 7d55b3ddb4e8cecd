/*
 * Turns command-line switches into a process-wide, read-only settings object. CreateFromArguments
 * scans the arguments, builds a new instance and replaces the static Instance. Until it runs,
 * Instance holds the private default, with all flags false and UpdateInterval 0.
 */
using System;

namespace TubeWorkflowEditor
{
    public class nqWorkflowEditorStartupParameters
    {
        public readonly bool DemoMode;
        public readonly bool ZoomWindow;
        public readonly bool AutoConnect;
        public readonly bool AutoUpdate;
        public readonly double UpdateInterval;
        /// <summary>
        /// Public and writable, so code reading it before CreateFromArguments sees the zeroed
        /// default, not the 1.0 interval.
        /// </summary>
        public static nqWorkflowEditorStartupParameters Instance = new nqWorkflowEditorStartupParameters();
        private nqWorkflowEditorStartupParameters()
        {

        }

        protected nqWorkflowEditorStartupParameters(bool aDemoMode,
                                                    bool aZoomWindow,
                                                    bool aAutoConnect,
                                                    bool aAutoUpdate,
                                                    double aUpdateInterval)
        {
            DemoMode = aDemoMode;
            ZoomWindow = aZoomWindow;
            AutoConnect = aAutoConnect;
            AutoUpdate = aAutoUpdate;
            UpdateInterval = aUpdateInterval;
        }

        public static void CreateFromArguments(string[] args)
        {
            bool aEnterDemoMode = false;
            bool aZoomWindow = false;
            bool aAutoConnect = false;
            bool aAutoUpdate = false;
            // Used when /UpdateInterval is absent, is the last argument or is followed by a value
            // that does not parse.
            double aUpdateInterval = 1.0;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];

                // Switch names are matched without regard to case, so "/demomode" works too.
                if (arg.Equals("/DemoMode", StringComparison.InvariantCultureIgnoreCase))
                {
                    aEnterDemoMode = true;
                }

                if (arg.Equals("/ZoomWindow", StringComparison.InvariantCultureIgnoreCase))
                {
                    aZoomWindow = true;
                }
                else if(arg.Equals("/AutoConnect", StringComparison.InvariantCultureIgnoreCase))
                {
                    aAutoConnect = true;
                }
                else if(arg.Equals("/AutoUpdate", StringComparison.InvariantCultureIgnoreCase))
                {
                    aAutoUpdate = true;
                }
                else if(arg.Equals("/UpdateInterval", StringComparison.InvariantCultureIgnoreCase) && i + 1 < args.Length && double.TryParse(args[i + 1], out double lNewUpdateInterval))
                {
                    aUpdateInterval = lNewUpdateInterval;
                }
            }

            // Each call replaces Instance, so later calls discard earlier results.
            Instance = new nqWorkflowEditorStartupParameters(aEnterDemoMode, aZoomWindow, aAutoConnect, aAutoUpdate, aUpdateInterval);
        }
    }
}
