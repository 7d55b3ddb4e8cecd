/*
 * Code-behind of a WPF UserControl: the constructor loads its XAML through InitializeComponent,
 * and the class exposes one fixed string for one-way binding.
 */
namespace TubeWorkflowEditor
{using System.ComponentModel;using System.Windows;using System.Windows.Controls;using System.Windows.Media;
    /// <summary>
    /// Interaction logic for nqWpfMashineCountersControl.xaml
    /// </summary>
    public partial class nqWpfMashineCountersControl : UserControl
    {
        /// <summary>
        /// InitializeComponent must run before any named element from the XAML is used.
        /// </summary>
        public nqWpfMashineCountersControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The property is read-only and has no change notification. The getter always returns the
        /// same run of dots, so a binding gets one value that never updates. Bindable only marks it
        /// for designers as a one-way binding source.
        /// </summary>
        [Bindable(true, BindingDirection.OneWay)]
        public string FillingText
        {// this property provides integer part of text string. Due to this part the image graphics is not changed when numbers(speed values) are changed
            get { return "........................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................................."; }
        }
    }
}
