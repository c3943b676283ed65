/*
 * Contract for a shared image list exposed read-only as ImageItemViewModel items, with a selected
 * id and a last-added id.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Pribevel.Mobile.Core.ViewModels;

namespace Pribevel.Mobile.Core.Services
{
    public interface IImagesService
    {
        /// <summary>
        /// ImagesChanged is raised when the list changes; LoadImages fills the list asynchronously.
        /// </summary>
        event EventHandler ImagesChanged;

        ReadOnlyObservableCollection<ImageItemViewModel> Images { get; }
        Guid SelectedImageId { get; }
        Guid LastImageAdded { get; }

        void SelectImage(Guid imageId);
        Task LoadImages();
        void Clear();
        void ClearLastImageAddedId();
    }
}
