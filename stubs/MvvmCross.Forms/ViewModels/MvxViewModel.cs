// Stand-in for MvvmCross' MvxViewModel classes. No class constraints on the type arguments, as
// the app uses Guid and bool.
using System.Threading.Tasks;

namespace MvvmCross.ViewModels
{
    /// <summary>
    /// MvvmCross's MvxViewModel also has ViewCreated and Start; this stub offers only the hooks
    /// below.
    /// </summary>
    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void Prepare()
        {
        }

        public virtual Task Initialize()
        {
            return Task.CompletedTask;
        }

        public virtual void ViewAppearing()
        {
        }

        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDisappearing()
        {
        }

        public virtual void ViewDisappeared()
        {
        }

        public virtual void ViewDestroy()
        {
        }
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel<TParameter, TResult> : MvxViewModel<TParameter>, IMvxViewModel<TParameter, TResult>
    {
    }
}
