/*
 * Wraps delegates as a WPF ICommand. When no predicate is supplied, the command can always
 * execute.
 */
using System;
using System.Windows.Input;

namespace AcadBlockExtractor_UI.Helpers
{
    public class RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) : ICommand
    {
        private readonly Action<object> _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        private readonly Func<object, bool> _canExecute = canExecute;

        /// <summary>
        /// With a null predicate, the null-conditional call yields null, and ?? turns that into
        /// true.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute?.Invoke(parameter) ?? true;
        public void Execute(object parameter) => _execute(parameter);
        public event EventHandler CanExecuteChanged;
    }
}
