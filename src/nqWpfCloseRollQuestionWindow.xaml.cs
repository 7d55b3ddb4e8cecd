/*
 * Dialog that asks what to do with a roll and records the answer in CurrentChoice before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace TubeWorkflowEditor
{
    public partial class nqWpfCloseRollQuestionWindow : Window
    {
        public enum Choice
        {
            Undefined,
            SealRoll,
            ContinueRoll,
            SkipRoll,
            GarbageRoll
        }
        /// <summary>
        /// Stays Undefined, the enum's default, if the window is closed without using one of the
        /// four buttons; the caller reads it after the window closes.
        /// </summary>
        public Choice CurrentChoice;

        public nqWpfCloseRollQuestionWindow()
        {
            InitializeComponent();
        }

        private void YesSeal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Set before Close so the choice is already stored when the window closes.
            CurrentChoice = Choice.SealRoll;
            Close();
        }

        private void NoContinue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChoice = Choice.ContinueRoll;
            Close();
        }

        private void NoSkip_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChoice = Choice.SkipRoll;
            Close();
        }

        private void NoGarbage_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChoice = Choice.GarbageRoll;
            Close();
        }
    }
}
