/*
 * Supplies a no-op logger, a settable static default that starts as that no-op logger, and a
 * decorator that adds fixed properties to every event and error before forwarding them. The
 * extension methods build the decorator from either a logger or a logger factory. The decorator
 * asks its factory for the target logger on each call, so which logger receives the data can
 * change after wrapping.
 */
using System;
using System.Collections.Generic;

namespace Pribevel.Utils
{
    /// <summary>
    /// Discards every event and error, so callers can log without checking whether a real logger is
    /// configured.
    /// </summary>
    public class DoNothingLogTracer : IEventLogger
    {
        public void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {

        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {

        }
    }

    [Obsolete("Use Telemetry.TelemetryLogger.Instance")]
    public static class EventLogger
    {
        public static IEventLogger Default { get; set; } = new DoNothingLogTracer();

    }

    public static class EventLoggerExtensions
    {
        public static IEventLogger WithProperties(this IEventLogger tracer, IDictionary<string, string> properties)
        {
            return new EventLoggerWithProperties(() => tracer, properties);
        }

        /// <summary>
        /// The factory is called on every TrackEvent and TrackError rather than here, so a logger
        /// swapped in later still receives the data.
        /// </summary>
        public static IEventLogger WithProperties(this Func<IEventLogger> tracer, IDictionary<string, string> properties)
        {
            return new EventLoggerWithProperties(tracer, properties);
        }
    }

    public class EventLoggerWithProperties : IEventLogger
    {
        Func<IEventLogger> inner;
        Dictionary<string, string> extraProperties;

        public EventLoggerWithProperties(Func<IEventLogger> logger, IDictionary<string, string> properties)
        {
            inner = logger;
            // The properties are copied, so later changes to the caller's dictionary do not affect
            // logging; a null dictionary makes this constructor throw.
            extraProperties = new Dictionary<string, string>(properties);
        }

        public void TrackError(Exception ex, IDictionary<string, string> properties = null)
        {
            var newProps = ResolveExtraProperties(properties);

            inner().TrackError(ex, newProps);
        }

        public void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var newProps = ResolveExtraProperties(properties);

            inner().TrackEvent(name, newProps);
        }

        private IDictionary<string, string> ResolveExtraProperties(IDictionary<string, string> properties)
        {
            IDictionary<string, string> result = null;

            // Call properties override extras on duplicate keys, so extras {A=1} and call {A=2,
            // B=3} give {A=2, B=3}. With no call properties, the stored extras dictionary itself
            // is passed on. With no extras, the call's own dictionary, possibly null, is passed on
            // unchanged.
            if (extraProperties.Count > 0 && properties?.Count > 0)
            {
                // We must not write to this.extraProperties, so we create a new
                // dictionary when we need to merge things.
                result = new Dictionary<string, string>(extraProperties);

                if (properties != null)
                {
                    foreach (var kvp in properties)
                    {
                        result[kvp.Key] = kvp.Value;
                    }
                }
            }
            else if (extraProperties.Count > 0)
            {
                result = extraProperties;
            }
            else
            {
                result = properties;
            }

            return result;
        }
    }
}
