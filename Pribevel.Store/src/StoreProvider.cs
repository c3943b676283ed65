/*
 * Holds the one current store manager and replaces it when a user's store is loaded.
 * LoadStoreForUser raises StoreChanging, disposes the previous store, asks StoreManagerInstance
 * for a new one built from the shared app configuration, then raises StoreChanged. Because the
 * configuration object is kept and written to, a storage path passed here stays in its DataFolder
 * for later loads that pass none.
 */
using System;
using Pribevel.Utils;

namespace Pribevel.Store
{
    public class StoreProvider : IStoreProvider
    {
        private readonly INativeSupport _nativeSupport;
        private readonly IAppConfiguration _appConfig;

        public event EventHandler StoreChanged;
        public event EventHandler StoreChanging;
        public IStoreManager Store { get; private set; }

        public StoreProvider(INativeSupport nativeSupport, IAppConfiguration appConfiguration)
        {            
            _nativeSupport = nativeSupport;
            _appConfig = appConfiguration;
        }

        public void LoadStoreForUser(Guid userId, 
                                     string dbPath = null, 
                                     string storagePath = null,
                                     bool relativePathing = false)
        {          
            StoreChanging?.Invoke(this, EventArgs.Empty);

            // The old store is disposed before its replacement exists; an empty user id makes the
            // factory return null, so Store can end up null after a load.
            Store?.Dispose();
            // A given storage path is where the store keeps uploaded files.
            if (!string.IsNullOrWhiteSpace(storagePath)) { _appConfig.DataFolder = storagePath; }
            Store = StoreManagerInstance.GetStoreForUser(userId, 
                                                         _nativeSupport,
                                                         _appConfig,
                                                         dbPath, 
                                                         relativePathing);
            
            StoreChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
