/*
 * Holds the process-wide logger. Create installs an AppInsightsLogger without flushing any
 * previous instance, while the setter flushes the old instance first, which for AppInsightsLogger
 * blocks about a second; the getter throws until one of the two has run.
 */
using System;

namespace Pribevel.Telemetry
{
    public static class TelemetryLogger
    {
        private static ITelemetryLogger _instance;
        public static ITelemetryLogger Instance
        {
            get
            {
                if(_instance == null)
                {
                    throw new NullReferenceException("Telemetry has not been initialized");
                }

                return _instance;
            }
            set
            {
                if(_instance != null)
                {
                    _instance.Flush();
                }
                _instance = value;
            }
        }

        public static void Create(string key, string version = null, string offlineLogDirectory = null)
        {
            _instance = new AppInsightsLogger(key, version, offlineLogDirectory);
        }
    }
}
