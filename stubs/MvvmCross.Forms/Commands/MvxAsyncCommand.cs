// Stand-in for MvvmCross' MvxAsyncCommand and MvxAsyncCommand<T>: ExecuteAsync awaits the
// delegate; unless concurrent executions are allowed, CanExecute is false while it runs.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MvvmCross.Commands
{
    /// <summary>
    /// Unlike MvvmCross, whose async commands can take a CancellationToken and offer Cancel, this
    /// stub has no way to cancel a running execution.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        protected bool IsFree => _allowConcurrentExecutions || Volatile.Read(ref _running) == 0;

        protected async Task Run(Func<Task> execute)
        {
            Interlocked.Increment(ref _running);
            RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase, IMvxAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute()
        {
            return IsFree && (_canExecute?.Invoke() ?? true);
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public Task ExecuteAsync(object parameter = null)
        {
            return CanExecute() ? Run(_execute) : Task.CompletedTask;
        }

        public void Execute()
        {
            // The task is discarded, so an exception from the delegate stays on it, whereas
            // MvvmCross's Execute awaits in an async void method and lets the exception escape.
            _ = ExecuteAsync();
        }

        public void Execute(object parameter)
        {
            _ = ExecuteAsync(parameter);
        }
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase, IMvxAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(T parameter)
        {
            return IsFree && (_canExecute?.Invoke(parameter) ?? true);
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute(ToParameter<T>(parameter));
        }

        public Task ExecuteAsync(T parameter)
        {
            return CanExecute(parameter) ? Run(() => _execute(parameter)) : Task.CompletedTask;
        }

        public void Execute(T parameter)
        {
            _ = ExecuteAsync(parameter);
        }

        public void Execute(object parameter)
        {
            _ = ExecuteAsync(ToParameter<T>(parameter));
        }
    }
}
