/*
 * Wraps a stored collection as a list row, exposing its id and name and a bindable Selected flag.
 */
using System;
using Pribevel.Store.Models;
using MvvmCross.ViewModels;

namespace Pribevel.Mobile.Core.ViewModels
{
    /// <summary>
    /// One row in a collection list; Selected starts from the given test.
    /// </summary>
    public class SelectableCollectionViewModel : MvxNotifyPropertyChanged
    {
        public LocalCollectionModel Collection { get; }

        public Guid Id => Collection.Id;

        public string Name => Collection.Name;

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set => SetProperty(ref _selected, value);
        }

        public SelectableCollectionViewModel(LocalCollectionModel collection, Func<bool> isSelected)
        {
            Collection = collection;
            // The test runs only once, here; the field is set directly, so construction raises no
            // change.
            _selected = isSelected();
        }
    }
}
