/*
 * Holds six integer counters (repeat and label totals, each with good and defective variants) for
 * data binding. Each setter stores a new value and raises PropertyChanged with its own property
 * name, but only when the value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TubeWorkflowEditor
{
    public class nqWpfMashineCountersModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no subscribers the event is null and nothing is raised. The setters pass their
        /// names explicitly, so the CallerMemberName default is not relied on.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        private int _repeatCounterTotal;
        public int RepeatCounterTotal
        {
            get
            {
                return this._repeatCounterTotal;
            }
            set
            {
                // Assigning the current value raises nothing. For example, with the total at 5,
                // setting 5 is ignored, while setting 6 stores it and raises one event named
                // "RepeatCounterTotal".
                if (value != this._repeatCounterTotal)
                {
                    this._repeatCounterTotal = value;
                    // The string must match the property name exactly, or bound views will not
                    // refresh.
                    this.OnPropertyChanged("RepeatCounterTotal");
                }
            }
        }

        private int _defectiveRepeatCounterTotal;
        public int DefectiveRepeatCounterTotal
        {
            get
            {
                return this._defectiveRepeatCounterTotal;
            }
            set
            {
                if (value != this._defectiveRepeatCounterTotal)
                {
                    this._defectiveRepeatCounterTotal = value;
                    this.OnPropertyChanged("DefectiveRepeatCounterTotal");
                }
            }
        }

        private int _goodRepeatCounterTotal;
        public int GoodRepeatCounterTotal
        {
            get
            {
                return this._goodRepeatCounterTotal;
            }
            set
            {
                if (value != this._goodRepeatCounterTotal)
                {
                    this._goodRepeatCounterTotal = value;
                    this.OnPropertyChanged("GoodRepeatCounterTotal");
                }
            }
        }

        private int _labelCounterTotal;
        public int LabelCounterTotal
        {
            get
            {
                return this._labelCounterTotal;
            }
            set
            {
                if (value != this._labelCounterTotal)
                {
                    this._labelCounterTotal = value;
                    this.OnPropertyChanged("LabelCounterTotal");
                }
            }
        }

        private int _goodLabelCounterTotal;
        public int GoodLabelCounterTotal
        {
            get
            {
                return this._goodLabelCounterTotal;
            }
            set
            {
                if (value != this._goodLabelCounterTotal)
                {
                    this._goodLabelCounterTotal = value;
                    this.OnPropertyChanged("GoodLabelCounterTotal");
                }
            }
        }

        private int _defectiveLabelCounterTotal;
        public int DefectiveLabelCounterTotal
        {
            get
            {
                return this._defectiveLabelCounterTotal;
            }
            set
            {
                if (value != this._defectiveLabelCounterTotal)
                {
                    this._defectiveLabelCounterTotal = value;
                    this.OnPropertyChanged("DefectiveLabelCounterTotal");
                }
            }
        }
    }
}
