// Stand-in for MvvmCross' MvxCommand and MvxCommand<T>: Execute runs only when CanExecute is true.
// The generic form takes the ICommand parameter as T (default(T) when it is null or not a T).
using System;
using MvvmCross.Base;

namespace MvvmCross.Commands
{
    public abstract class MvxCommandBase
    {
        /// <summary>
        /// A plain event, so it keeps strong references to its handlers; MvvmCross's commands by
        /// default hold CanExecuteChanged handlers weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void RaiseCanExecuteChanged()
        {
            MvxMainThread.Run(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
        }

        protected static T ToParameter<T>(object parameter)
        {
            return parameter is T typed ? typed : default;
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return _canExecute?.Invoke() ?? true;
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public void Execute()
        {
            if (CanExecute())
                _execute();
        }

        public void Execute(object parameter)
        {
            Execute();
        }
    }

    public class MvxCommand<T> : MvxCommandBase, IMvxCommand<T>
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return _canExecute?.Invoke(parameter) ?? true;
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute(ToParameter<T>(parameter));
        }

        public void Execute(T parameter)
        {
            if (CanExecute(parameter))
                _execute(parameter);
        }

        public void Execute(object parameter)
        {
            Execute(ToParameter<T>(parameter));
        }
    }
}
