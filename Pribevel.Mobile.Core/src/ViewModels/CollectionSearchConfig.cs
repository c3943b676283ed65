/*
 * Holds the dataset id and preselected collection id that CollectionSearchViewModel.Prepare reads
 * before the search screen loads.
 */
using System;
namespace Pribevel.Mobile.Core.ViewModels
{
    public class CollectionSearchConfig
    {
        public Guid DataSetId
        {
            get;
            set;
        }

        public Guid SelectedId
        {
            get;
            set;
        }
    }
}
