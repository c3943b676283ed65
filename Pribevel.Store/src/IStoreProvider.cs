/*
 * Exposes the current IStoreManager, loads one for a user Guid with optional paths, and raises
 * change events.
 */
using System;

namespace Pribevel.Store
{
    public interface IStoreProvider
    {
        IStoreManager Store { get; }

        event EventHandler StoreChanged;
        event EventHandler StoreChanging;

        void LoadStoreForUser(Guid userId, string dbPath = null, 
                              string storagePath = null, bool relativePathing = false);
    }
}
