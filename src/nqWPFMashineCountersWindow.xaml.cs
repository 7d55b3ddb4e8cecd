/*
 * Window whose code only loads its XAML layout.
 */
using System.Windows;

namespace TubeWorkflowEditor
{
    /// <summary>
    /// Interaktionslogik für nqWPFMashineCountersWindow.xaml
    /// </summary>
    public partial class nqWpfMashineCountersWindow : Window
    {
        public nqWpfMashineCountersWindow()
        {
            InitializeComponent();
        }
    }
}
