/*
 * Wraps a delegate as an ICommand whose parameterless actions are adapted to take the command
 * parameter. An optional predicate decides availability. After each Execute the command raises
 * CanExecuteChanged, so bound controls query CanExecute again.
 */
using System;
using System.Windows.Input;

namespace WELBETOR.Plugins.Intergration
{
    public class Command : ICommand
    {
        private Action<object> _ac;
        private Predicate<object> _canExecuteCallback;

        public Command(Action ac)
        {
            // The discarded parameter lets both constructor kinds share one Action<object> field.
            _ac = _ => ac();
        }

        public Command(Action<object> ac)
        {
            _ac = ac;
        }

        public Command(Action ac, Predicate<object> canExecuteCallback) : this(ac)
        {
            _canExecuteCallback = canExecuteCallback;
        }

        public Command(Action<object> ac, Predicate<object> canExecuteCallback) : this(ac)
        {
            _canExecuteCallback = canExecuteCallback;
        }

        /// <summary>
        /// Without a predicate, availability depends only on whether the stored action is non-null.
        /// </summary>
        public virtual bool CanExecute(object parameter) => _canExecuteCallback?.Invoke(parameter) ?? _ac != null;
        public virtual void Execute(object parameter)
        {
            _ac?.Invoke(parameter);
            FireCanExecuteChanged();
        }

        public void FireCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler CanExecuteChanged;
    }
}
