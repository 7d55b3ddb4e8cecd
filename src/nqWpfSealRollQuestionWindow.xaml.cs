/*
 * Dialog that asks whether to seal the roll or continue it, storing the answer in CurrentChoice
 * before closing.
 */
using System.Windows;
using System.Windows.Controls;

namespace TubeWorkflowEditor
{
    public partial class nqWpfSealRollQuestionWindow : Window
    {
        public enum Choice
        {
            Undefined,
            SealRoll,
            ContinueRoll,
        }
        /// <summary>
        /// Left as Undefined when the window is closed without either button.
        /// </summary>
        public Choice CurrentChoice;

        public nqWpfSealRollQuestionWindow()
        {
            this.InitializeComponent();
        }

        private void YesSeal_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChoice = Choice.SealRoll;
            Close();
        }

        private void NoContinue_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            CurrentChoice = Choice.ContinueRoll;
            Close();
        }
    }
}
