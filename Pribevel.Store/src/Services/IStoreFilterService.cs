/*
 * Tests workspaces, datasets, collections, images and imagery against options set through
 * SetFilter, giving a bool per item; SetFilter and Refresh are both asynchronous.
 */
using Pribevel.Store.Models;
using Pribevel.Store.Models.Filters;
using System.Threading.Tasks;

namespace Pribevel.Store.Services
{
    public interface IStoreFilterService
    {
        bool ApplyFilter(LocalWorkspaceModel workspace);
        bool ApplyFilter(LocalDatasetModel dataset);
        bool ApplyFilter(LocalCollectionModel collection);
        bool ApplyFilter(LocalImageModel image);
        bool ApplyFilter(LocalImageryModel imagery);
        Task SetFilter(StoreFilterOptions options);
        Task Refresh();
    }
}
