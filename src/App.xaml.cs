/*
 * Starts the workflow editor. It names the UI thread, sends logging to its own file, writes
 * start-up lines and reads the command-line start parameters. It then builds the main window and a
 * hidden message-only window that passes outside requests on to it. When ShowTabIfHidden is set, a
 * small tab window is wired in: hiding the main window shows the tab, and reactivating the main
 * window hides the tab again. Any exception during setup is logged and passed to the exception
 * handler rather than leaving Application_Startup.
 */
using System;
using System.Drawing;
using System.Windows;
using TubeLog;
using TubeSystem;
using TubeWpfControls;
using Screen = System.Windows.Forms.Screen;

namespace TubeWorkflowEditor
{
    public partial class App
    {
        

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The thread name is reused below as the context string passed to HandleException.
            Dispatcher.Thread.Name = "TubeWorkflowEditor main thread";
            // Hooked up before the first LogInfo call below.
            nqLogNameProvider.ReplaceLogFileName += this.NqLog_ReplaceLogFileName;


            nqLog.LogInfo("TubeWorkflowEditor started.");
            nqLog.LogInfo("Current local time: {0}.", DateTime.Now.ToString("HH:mm:ss"));
            nqLog.LogInfo("Current UTC time: {0}.", DateTime.UtcNow.ToString("HH:mm:ss"));
            nqLog.LogInfo("TubeScan Version: " + nqTubeScanVersion.TubeScanVersion);


            try
            {
                // Parses e.Args. Every later decision in this method and in ShowMainWindow reads
                // WorkflowEditorStartParameters.Instance.
                WorkflowEditorStartParameters.CreateFromArguments(e.Args);
                if (WorkflowEditorStartParameters.Instance.StartDebugger)
                {
                    System.Diagnostics.Debugger.Launch();
                }

                var myMainWindow = new WorkflowEditorMainWindow();

                // ReactiveMainWindow starts as the main window's own handler. With the tab
                // enabled, the tab's handler is appended below, so one reactivate request runs
                // both, main window first.
                var messageOnlyWindow = new nqWpfMessageOnlyWindow() {ShutDownMainWindow = myMainWindow.Close, ReactiveMainWindow = myMainWindow.ReactiveMainWindow};
                
                nqWpfWorkflowSceneTab workflowSceneTab = null;

                if (WorkflowEditorStartParameters.Instance.ShowTabIfHidden)
                {
                    workflowSceneTab = new nqWpfWorkflowSceneTab();

                    messageOnlyWindow.ReactiveMainWindow += workflowSceneTab.ReactiveMainWindow;
                    myMainWindow.HideMainWindow += workflowSceneTab.HideMainWindow;
                    workflowSceneTab.ActivateMainWindow += myMainWindow.ReactiveMainWindow;
                }

                // Showing it creates its window handle, which runs OnSourceInitialized and
                // installs the message hook; the tab is shown only after that.
                messageOnlyWindow.Show();

                if (WorkflowEditorStartParameters.Instance.ShowTabIfHidden)
                {
                    workflowSceneTab.Show();
                }
                else if (!WorkflowEditorStartParameters.Instance.StartFromTubeScan || WorkflowEditorStartParameters.Instance.StartVisible)
                {
                    ShowMainWindow(myMainWindow);
                }
            }
            catch (Exception ex)
            {
                nqLog.LogException(ex);
                nqExceptionHandler.HandleException(Dispatcher.Thread.Name, ex);
            }
        }

        private void ShowMainWindow(WorkflowEditorMainWindow mw)
        {
            //Maximize without border
            if (WorkflowEditorStartParameters.Instance.MaximizeNoBorder)
            {
                mw.WindowStyle = System.Windows.WindowStyle.None;
            }

            //display on external monitor
            Screen[] sc = System.Windows.Forms.Screen.AllScreens;

            // With several screens the window goes to the top-left of the second entry's working
            // area. For example, a working area starting at Left 1920, Top 0 places it at (1920,
            // 0); otherwise it uses the first entry.
            if (sc.Length > 1)
            {
                Rectangle workingArea = System.Windows.Forms.Screen.AllScreens[1].WorkingArea;
                mw.Top = workingArea.Top;
                mw.Left = workingArea.Left;
            }
            else
            {
                Rectangle workingArea = System.Windows.Forms.Screen.AllScreens[0].WorkingArea;
                mw.Top = workingArea.Top;
                mw.Left = workingArea.Left;
            }

            // Maximized only after Top and Left are set, so it maximizes on the screen it was
            // moved to.
            if (WorkflowEditorStartParameters.Instance.MaximizeNoBorder)
            {
                mw.WindowState = System.Windows.WindowState.Maximized;
            }

            mw.Show();
        }

        private string NqLog_ReplaceLogFileName()
        {
            return "TubeWorkflowEditor.log";
        }
    }
}
