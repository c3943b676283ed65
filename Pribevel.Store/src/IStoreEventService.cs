using System;

namespace Pribevel.Store
{
    /// <summary>
    /// Forwards the current store's notices as app-wide events; the app registers it so that the
    /// service is created and keeps forwarding.
    /// </summary>
    public interface IStoreEventService : IDisposable
    {
    }
}
