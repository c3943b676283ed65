// Stand-in for MvvmCross' command interfaces.
using System.Threading.Tasks;
using System.Windows.Input;

namespace MvvmCross.Commands
{
    public interface IMvxCommand : ICommand
    {
        void Execute();

        bool CanExecute();

        void RaiseCanExecuteChanged();
    }

    public interface IMvxCommand<T> : ICommand
    {
        void Execute(T parameter);

        bool CanExecute(T parameter);

        void RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Declares no Cancel, which MvvmCross's IMvxAsyncCommand also has.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    public interface IMvxAsyncCommand<T> : IMvxCommand<T>
    {
        Task ExecuteAsync(T parameter);
    }
}
