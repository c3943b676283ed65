/*
 * Logging contract with two calls, one for an exception and one for a named event, each taking
 * optional string properties.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Mobile.Core.Logging
{
    public interface IAppCenterLogTracer
    {
        void TrackError(Exception ex, IDictionary<string, string> properties = null);
        void TrackEvent(string name, IDictionary<string, string> properties = null);
    }
}
