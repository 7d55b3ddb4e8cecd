/*
 * Provides WPF ICommand implementations that wrap caller-supplied delegates. RelayCommand runs an
 * action and asks a predicate whether it may run; subclasses add a checked state, a state text, or
 * both. CanExecuteChanged is tied to CommandManager.RequerySuggested, so WPF decides when
 * CanExecute is asked again. TextRelayCommand recomputes its Text inside each CanExecute call, so
 * the text updates on those requeries. IsChecked is read through a getter delegate whenever one
 * was given, and a cached field is used otherwise.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using EditorCommands;

namespace EditorCommands
{
    /// <summary> 
    /// command that can run action 
    /// </summary> 


    public class RelayCommand : ICommand, INotifyPropertyChanged
    {
        #region Properties

        /// <summary> 
        /// object which contains action methods
        /// </summary> 
        protected readonly object _model;
        /// <summary>
        /// Null is allowed, and Execute then does nothing.
        /// </summary>
        protected readonly System.Action<object> _execute;
        /// <summary>
        /// Null means the command can always run. TextRelayCommand.GetText calls this predicate
        /// directly with the model, so those subclasses need it set.
        /// </summary>
        protected readonly System.Predicate<object> _canExecute;
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private bool _isEnabled = true;
        /// <summary>
        /// Enabled is only stored and announced. CanExecute here does not consult it, so setting it
        /// false does not stop Execute. Each set raises PropertyChanged, even when the value is
        /// unchanged.
        /// </summary>
        public bool Enabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                OnPropertyChanged("Enabled");
            }
        }
        #endregion

        /// <summary> 
        /// CanExecuteChanged event 
        /// </summary> 
        public event System.EventHandler CanExecuteChanged
        {
            // Handlers go straight to CommandManager.RequerySuggested, so the command never raises
            // this event itself. WPF requeries on input and focus changes, or when
            // CommandManager.InvalidateRequerySuggested is called. CommandManager holds these
            // handlers only weakly.
            add { System.Windows.Input.CommandManager.RequerySuggested += value; }
            remove { System.Windows.Input.CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// The model is kept for TextRelayCommand, which passes it to its predicates in place of
        /// the command parameter.
        /// </summary>
        public RelayCommand(
            object model,
            System.Action<object> execute,
            System.Predicate<object> canExecute)
        {
            _model = model;
            _execute = execute;
            _canExecute = canExecute;
        }
        /// <summary> 
        /// CanExecute method 
        /// </summary> 
        public virtual bool CanExecute(object parameter)
        {
            // Example: with canExecute p => p != null, CanExecute(null) is false and CanExecute(5)
            // is true.
            return (_canExecute == null) ? (true) : (_canExecute(parameter));			
        }

        /// <summary> 
        /// Execute method 
        /// </summary> 
        public virtual void Execute(object parameter)
        {
            // Execute does not call CanExecute, so a direct call runs the action even when the
            // predicate is false.
            if (_execute != null)
            {
                _execute(parameter);
            }
        }
    }

    // Checked relay command
    public class CheckedRelayCommand : RelayCommand
    {
        /// <summary>
        /// Holds the last value set or read, and stays false until the setter or the getter
        /// delegate supplies one.
        /// </summary>
        private bool _isCheckedResult;
        protected readonly System.Action<bool> _isChecked_setter;
        protected readonly System.Predicate<object> _isChecked_getter;
        
        public bool IsChecked
        {
            get
            {
                // The getter delegate is called with null rather than the model. Its answer
                // overrides any value stored by the setter.
                if(_isChecked_getter != null)
                    _isCheckedResult = _isChecked_getter(null);

                return _isCheckedResult;
            }
            set
            {
                _isCheckedResult = value;

                if(_isChecked_setter!=null)
                    _isChecked_setter(_isCheckedResult);
                
                OnPropertyChanged("IsChecked");
            }
        }

        public CheckedRelayCommand(
            object model,
            System.Action<object> execute,
            System.Predicate<object> canExecute,
            System.Action<bool> isChecked_setter,
            System.Predicate<object> isChecked_getter
            )
            :base(model, execute, canExecute)
        {
            _isChecked_setter= isChecked_setter;
            _isChecked_getter = isChecked_getter;
        }
    }

    /// <summary> 
	/// command that can run given action. Text of the button or menu item, connected with this command, is changed by the command to show the state of the command
	/// (to show state of the object-target, controlled by the command)
    /// </summary> 
    public class TextRelayCommand : RelayCommand
    {
        /// <summary>
        /// This is a placeholder only; the constructor replaces it with the unknown-state text.
        /// </summary>
        private string _text = "X";
        /// <summary>
        /// For example  menu item header text connected to the command
        /// </summary>
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
                 OnPropertyChanged("Text");
            }
        }

        protected readonly System.Predicate<object> _isObjectDisabled;
        /// <summary>
        /// The enabled text is private, while the disabled text is protected so that
        /// CheckedTextRelayCommand can substitute it.
        /// </summary>
        private readonly string objectUnknownStateText, objectEnabledStateText;
        protected readonly string objectDisabledStateText;

        public TextRelayCommand(
            object model,
            System.Action<object> execute, // action causing the command
            System.Predicate<object> canExecute, // is command enabled condition
            System.Predicate<object> isObjectDisabled, // is target object disabled
            string objectUnknownStateText,
            string objectDisabledStateText,
            string objectEnabledStateText
            )
            : base(model, execute, canExecute)
        {
            _isObjectDisabled = isObjectDisabled;
            this.objectUnknownStateText = objectUnknownStateText; // unknown to the command
            this.objectDisabledStateText = objectDisabledStateText; // object is disabled
            this.objectEnabledStateText = objectEnabledStateText; // object is enabled
            
            _text = this.objectUnknownStateText;
        }

        /// <summary> 
        /// CanExecute method 
        /// </summary> 
        public override bool CanExecute(object parameter)
        {
            // Text is recomputed and announced on every requery, so a bound header follows the
            // target's state without needing its own notification.
            Text = GetText();
            return base.CanExecute(parameter);
        }

        public virtual string GetText()
        {
            // Both predicates get the stored model, not the command parameter. Example: canExecute
            // true and isObjectDisabled true gives the disabled text. canExecute false gives the
            // unknown text, whatever the object state.
            if (!(_canExecute(this._model)))
                return (this.objectUnknownStateText);
            if(_isObjectDisabled(this._model))
                return (this.objectDisabledStateText);
            else
                return (this.objectEnabledStateText);
        }
    }


    public class CheckedTextRelayCommand : TextRelayCommand // cheked + visibl +enabled !!
    {
        private bool _isCheckedResult; // cashed value of IsChecked
        protected readonly System.Action<bool> _isChecked_setter;
        protected readonly System.Predicate<object> _isChecked_getter;

        public bool IsChecked
        {
            get
            {
                if (_isChecked_getter != null)
                    _isCheckedResult = _isChecked_getter(null);

                return _isCheckedResult;
            }
            set
            {
                _isCheckedResult = value;

                if(_isChecked_setter != null)
                    _isChecked_setter(_isCheckedResult);
                
                OnPropertyChanged("IsChecked");
            }
        }

        public override string GetText()
        {
            string text = base.GetText();
            // Example: canExecute false, object not disabled, IsChecked false. The base returns
            // the unknown text, then this branch replaces it with the disabled text. With
            // IsChecked true, the base text stays. Reading IsChecked calls the getter delegate on
            // each requery.
            if(!_isObjectDisabled(_model))
            {
                if(!IsChecked)
                    text = objectDisabledStateText; // common button for the checked and unchecked condition
            }

            return text;
        }

            /// <summary>
            /// The base constructor only sets Text and does not call GetText, so the checked
            /// delegates are in place before the first CanExecute.
            /// </summary>
            public CheckedTextRelayCommand(
            object model,
            System.Action<object> execute, // action causing the command
            System.Predicate<object> canExecute, // is command enabled condition
            System.Predicate<object> isObjectDisabled, // is target object disabled
            string objectUnknownStateText,
            string objectDisabledStateText,
            string objectEnabledStateText,
            System.Action<bool> isChecked_setter,
            System.Predicate<object> isChecked_getter
            )
            : base(model, execute, canExecute, isObjectDisabled, objectUnknownStateText, objectDisabledStateText, objectEnabledStateText)
        {
            _isChecked_setter = isChecked_setter;
            _isChecked_getter = isChecked_getter;
        }
    }
}
