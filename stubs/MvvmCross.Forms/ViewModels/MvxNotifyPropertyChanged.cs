// Stand-in for MvvmCross' MvxNotifyPropertyChanged: INotifyPropertyChanged whose events are
// raised on the UI thread, SetProperty, RaisePropertyChanged and InvokeOnMainThread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;

            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = null)
        {
            var args = new PropertyChangedEventArgs(whichProperty);
            // MvvmCross raises PropertyChanged through the main-thread dispatcher only when
            // ShouldAlwaysRaiseInpcOnUserInterfaceThread says so, and lets an interceptor cancel
            // it; this stub always posts the event through MvxMainThread.RunAsync.
            return MvxMainThread.RunAsync(() => PropertyChanged?.Invoke(this, args));
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            var member = body as MemberExpression
                ?? throw new ArgumentException("Expected a property expression", nameof(property));
            return RaisePropertyChanged(member.Member.Name);
        }

        /// <summary>Runs inline on the UI thread, otherwise posts to it.</summary>
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            MvxMainThread.Run(() =>
            {
                if (!maskExceptions)
                {
                    action();
                    return;
                }
                try
                {
                    action();
                }
                catch (Exception exception)
                {
                    Debug.WriteLine($"Exception masked in InvokeOnMainThread: {exception}");
                }
            });
        }
    }
}
