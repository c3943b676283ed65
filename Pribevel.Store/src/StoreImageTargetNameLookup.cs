/*
 * Answers IImageTargetNameLookup from the local store: each method fetches the workspace, dataset,
 * imagery type, image type or collection with the given id through IStoreManager and returns its
 * Name. Nothing is cached here, so every call is a store query.
 */
using Pribevel.Utils;
using System;
using System.Threading.Tasks;

namespace Pribevel.Store
{
    /// <summary>
    /// Resolves target ids to names from the store's own records; an unknown id gives null.
    /// </summary>
    internal class StoreImageTargetNameLookup : IImageTargetNameLookup
    {
        /// <summary>
        /// Held for the lookup's lifetime; only read methods are called on it.
        /// </summary>
        private readonly IStoreManager _store;

        public StoreImageTargetNameLookup(IStoreManager store)
        {
            _store = store;
        }

        public async Task<string> GetWorkspaceNameByIdAsync(Guid id)
        {
            return (await _store.GetLocalWorkspaceByIdAsync(id))?.Name;
        }

        public async Task<string> GetDatasetNameByIdAsync(Guid id)
        {
            return (await _store.GetLocalDatasetByIdAsync(id))?.Name;
        }

        public async Task<string> GetImageryTypeNameByIdAsync(Guid id)
        {
            return (await _store.GetLocalImageryTypeByIdAsync(id))?.Name;
        }

        public async Task<string> GetImageTypeNameByIdAsync(Guid id)
        {
            return (await _store.GetLocalImageTypeByIdAsync(id))?.Name;
        }

        public async Task<string> GetCollectionNameByIdAsync(Guid id)
        {
            return (await _store.GetLocalCollectionByIdAsync(id))?.Name;
        }
    }
}
