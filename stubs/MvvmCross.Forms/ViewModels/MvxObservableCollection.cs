// Stand-in for MvvmCross' MvxObservableCollection<T>: an ObservableCollection the pages bind to.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
