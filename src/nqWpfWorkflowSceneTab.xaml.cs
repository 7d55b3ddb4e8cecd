/*
 * Small tab window that stands in for the main window while it is hidden. The tab sits in the
 * bottom-right corner of the work area, and clicking it hides the tab and asks for the main window
 * back.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace TubeWorkflowEditor
{
    public partial class nqWpfWorkflowSceneTab : Window
    {
        protected internal Action ActivateMainWindow;

        public nqWpfWorkflowSceneTab()
        {
            this.InitializeComponent();
            this.Loaded += this.NqWpfWorkflowSceneTab_Loaded;
            this.MouseDown += this.NqWpfWorkflowSceneTab_MouseDown;
        }

        private void NqWpfWorkflowSceneTab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
            // Invokes the main window's reactivation handler, if one was assigned.
            ActivateMainWindow?.Invoke();
        }

        private void NqWpfWorkflowSceneTab_Loaded(object sender, RoutedEventArgs e)
        {
            var desktopWorkingArea = SystemParameters.WorkArea;
            // Places the tab flush with the bottom-right corner. For example, work area right 1920
            // and bottom 1040 with a 200×50 tab gives Left 1720 and Top 990.
            this.Left = desktopWorkingArea.Right - this.Width;
            this.Top = desktopWorkingArea.Bottom - this.Height;
        }

        /// <summary>
        /// Despite its name, this hides the tab, because it runs when the main window is
        /// reactivated.
        /// </summary>
        protected internal void ReactiveMainWindow()
        {
            this.Hide();
        }

        /// <summary>
        /// Despite its name, this shows the tab, because it runs when the main window is hidden.
        /// </summary>
        protected internal void HideMainWindow()
        {
            this.Visibility = Visibility.Visible;
        }
    }
}
