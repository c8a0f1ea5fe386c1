namespace Gen3Gui
{
    using System;
    using System.Windows.Input;
    using System.Windows.Threading;

    /// <summary>
    /// ICommand whose enabled state is a stored flag rather than a predicate; the command parameter
    /// is ignored.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        // Custom method/action to run when command is raised/exeucted
        private readonly Action m_Action;
        private Dispatcher m_UiDispatcher;

        // Event handler required by the interface
        public event EventHandler CanExecuteChanged;

        // Controls whether the button/menu item that uses this command is enabled
        private bool m_CanExecute = true;

        // Note this constructor also takes a controlDispatcher, as we need a dispatcher for the GUI thread
        // this is required as it is possible to run commands from a different thread
        public DelegateCommand(Action action, bool CanExecute, Dispatcher UiDispatcher)
        {
            m_Action = action;
            m_CanExecute = CanExecute;
            m_UiDispatcher = UiDispatcher;
        }

        // Simply invokes the specified action when executed.
        public void Execute(object parameter)
        {
            // AllowExecute is not checked here, so a direct call runs the action even while
            // disabled.
            m_Action.Invoke();
        }

        // Returns whether command can be executed at it's current state
        public bool CanExecute(object parameter)
        {
            return m_CanExecute;
        }

        public Dispatcher UiDispatcher
        {
            set
            {
                m_UiDispatcher = value;
            }
        }

        public bool AllowExecute
        {
            get
            {
                return m_CanExecute;
            }
            set
            {
                // The event is raised even when the value is unchanged.
                m_CanExecute = value;
                // we need to raise can exeuction changed event to communicate back to the button
                RaiseCanExecuteChanged();
            }
        }

        private void RaiseCanExecuteChanged()
        {
            // if we have any canexeuchanged event, raise on the GUI thread
            if (CanExecuteChanged != null && m_UiDispatcher != null)
            {
                // Invoke blocks the calling thread until the handlers have run on the UI thread.
                m_UiDispatcher.Invoke(() => CanExecuteChanged(this, EventArgs.Empty));
            }
        }
    }
}
