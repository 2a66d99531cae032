/*
 * Wraps a parameterless action as an ICommand and ignores the command parameter. CanExecute uses
 * the optional predicate and is true when none is given. CanExecuteChanged fires only through
 * RaiseCanExecuteChanged.
 */
using System;
using System.Windows.Input;
namespace RENRENOR.Infrastructure
{
    public sealed class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool>? _canExecute;

        public RelayCommand(Action execute, Func<bool>? canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;
        public void Execute(object? parameter) => _execute();

        public event EventHandler? CanExecuteChanged;
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}
