using System;
using System.Collections.Generic;

namespace Pribevel.Shared.IO
{
    /// <summary>
    /// Receives errors and events from the client library.
    /// </summary>
    public interface IEventLogger
    {
        void TrackError(Exception ex, IDictionary<string, string> properties);

        void TrackEvent(string name, IDictionary<string, string> properties);
    }
}
