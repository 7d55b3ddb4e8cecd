/*
 * Dialog offering to continue offline or seal the roll; the clicked answer is stored in
 * CurrentChoice before the window closes.
 */
using System.Windows;
using System.Windows.Controls;

namespace TubeWorkflowEditor
{
    public partial class nqWpfContinueOfflineRollQuestionWindow : Window
    {
        public enum Choice
        {
            Undefined,
            ContinueOffline,
            SealRoll
        }
        /// <summary>
        /// Remains Undefined if the window is closed any other way.
        /// </summary>
        public Choice CurrentChoice;



        public nqWpfContinueOfflineRollQuestionWindow()
        {
            this.InitializeComponent();
        }

        private void YesContinueOffline(object sender, RoutedEventArgs e)
        {
            CurrentChoice = Choice.ContinueOffline;
            this.Close();
        }

        private void NoSealRoll(object sender, RoutedEventArgs e)
        {
            CurrentChoice = Choice.SealRoll;
            this.Close();
        }
    }
}
