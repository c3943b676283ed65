/*
 * Records named events and exceptions, each with an optional dictionary of string properties.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Utils
{
    public interface IEventLogger
    {
        void TrackEvent(string name, IDictionary<string, string> properties = null);
        void TrackError(Exception ex, IDictionary<string, string> properties = null);
    }
}
