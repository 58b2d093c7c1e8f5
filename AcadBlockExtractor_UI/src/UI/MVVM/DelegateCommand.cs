/*
 * Adapts a parameterless action, plus an optional enabled check, to ICommand for WPF bindings. The
 * command parameter is ignored in both.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;

namespace AcadBlockExtractor_UI.UI.MVVM
{
    class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public DelegateCommand(Action execute)
            : this(execute, null)
        {
        }

        public DelegateCommand(Action execute, Func<bool> canExecute)
        {
            _execute = execute ?? throw new ArgumentNullException("execute");
            _canExecute = canExecute;
        }

        /// <summary>
        /// The explicit interface event forwards to the public event, so bindings subscribe to the
        /// same event that RaiseCanExecuteChanged fires.
        /// </summary>
        event EventHandler ICommand.CanExecuteChanged
        {
            add
            {
                CanExecuteChanged += value;
            }
            remove
            {
                CanExecuteChanged -= value;
            }
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Nothing raises this automatically. Callers must invoke it after the state behind
        /// canExecute changes, or bound controls keep their old enabled state.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        [DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // With no check supplied, the command is always enabled.
            return _canExecute == null || _canExecute();
        }

        public void Execute(object parameter)
        {
            // Checked again here, so calling Execute directly while the command is disabled does
            // nothing.
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }
}
