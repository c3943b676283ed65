/*
 * Sends events, errors and exceptions to Application Insights, stamping each with the source name,
 * the app version and any global properties. The constructor stores the offline log directory in a
 * static field before ConfigureNewClient runs, because the processor factory registered there
 * reads that field; swapping the two lines would build the file processor with the previous
 * directory. The client and the directory are static, so constructing a second logger replaces the
 * client for every instance, while global properties stay per instance. Each log method fills in a
 * default event level, merges globals through AddGlobals, then calls the matching Track method.
 */
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Pribevel.Telemetry.Logs;

namespace Pribevel.Telemetry
{
    public class AppInsightsLogger : ITelemetryLogger
    {
        /// <summary>
        /// Public and mutable; AddGlobals reads it on every call, so a change affects all later
        /// items.
        /// </summary>
        public static String SourceName = "Application";

        #region Fields

        private static TelemetryClient _Client;
        private Dictionary<string, string> _GlobalProperties;
        private static string _OfflineLogDirectory;

        #endregion

        #region Properties

        /// <summary>
        /// The log methods go through this property and throw before any client is configured;
        /// Flush reads the field instead and simply does nothing.
        /// </summary>
        private static TelemetryClient Client
        {
            get
            {
                if(_Client == null)
                {
                    throw new NullReferenceException("Telemetry has not been initialized,");
                }
                return _Client;
            }
        }

        #endregion

        #region Constructor

        public AppInsightsLogger(string key, string version = null, string offlineLogDirectory = null)
        {
            _GlobalProperties = new Dictionary<string, string>();
            _OfflineLogDirectory = offlineLogDirectory;
            ConfigureNewClient(key, version);
        }

        // ILogEventManager Interface Implementation
        private Lazy<ILogEventManager> _LogEventManager = new Lazy<ILogEventManager>(() => new LogEventManager());
        /// <summary>
        /// Each logger instance creates its own LogEventManager on first access; calling Initialize
        /// on it is still left to the caller.
        /// </summary>
        public ILogEventManager LogEventManager => _LogEventManager.Value;

        #endregion

        #region Methods

        private static TelemetryClient ConfigureNewClient(string key, string version = null)
        {
            TelemetryConfiguration config = new TelemetryConfiguration { InstrumentationKey = key };
            TelemetryProcessorChainBuilder logToFileBuilder = config.TelemetryProcessorChainBuilder;
            logToFileBuilder.Use(next => new AppInsightsLogFileProcessor(next, _OfflineLogDirectory));
            // Build runs the factory, so the file processor and its choice of log file are created
            // during this call.
            logToFileBuilder.Build();
            TelemetryClient client = new TelemetryClient(config);

            if (string.IsNullOrWhiteSpace(version))
            {
                // Falls back to the entry assembly's version; this can still be null, for example
                // when there is no entry assembly.
                version = Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString();
            }

            // Each configured client gets a fresh session id.
            client.Context.Session.Id = Guid.NewGuid().ToString();
            client.Context.Component.Version = version;
            client.Context.Device.OperatingSystem = Environment.OSVersion.ToString();

            _Client = client;
            return client;
        }

        /// <summary>
        /// Mutates and returns the caller's dictionary, or a new one when given null. Precedence,
        /// lowest first: caller values, then source and version, then globals. Example: the caller
        /// passes pribevelSource = "X" and a global Region = "EU" exists; the result has
        /// pribevelSource = SourceName and Region = "EU", and a caller-supplied Region would also
        /// be replaced.
        /// </summary>
        private IDictionary<string, string> AddGlobals(IDictionary<string, string> properties = null)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            if (properties.ContainsKey(TelemetryPropertyNames.IMAGOSOURCE))
            {
                properties[TelemetryPropertyNames.IMAGOSOURCE] = SourceName;
            }
            else
            {
                properties.Add(TelemetryPropertyNames.IMAGOSOURCE, SourceName);
            }

            if(properties.ContainsKey(TelemetryPropertyNames.IMAGOSOURCEVERSION))
            {
                properties[TelemetryPropertyNames.IMAGOSOURCEVERSION] = Client?.Context?.Component?.Version;
            }
            else
            {
                properties.Add(TelemetryPropertyNames.IMAGOSOURCEVERSION, Client?.Context?.Component?.Version);
            }     

            foreach (var property in _GlobalProperties)
            {
                if (properties.ContainsKey(property.Key))
                {
                    properties[property.Key] = property.Value;
                }
                else
                {
                    properties.Add(property.Key, property.Value);
                }
            }

            return properties;
        }

        /// <summary>
        /// Later values overwrite earlier ones, and null values are stored as given. The client's
        /// user id changes only when this call includes the username key, and it takes that value
        /// even when it is null.
        /// </summary>
        public virtual void AddOrUpdateGlobalProperties(IDictionary<string, string> properties)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    if (_GlobalProperties.ContainsKey(property.Key))
                    {
                        _GlobalProperties[property.Key] = property.Value;
                    }
                    else
                    {
                        _GlobalProperties.Add(property.Key, property.Value);
                    }
                }

                // Set User
                if (properties.ContainsKey(TelemetryPropertyNames.IMAGOUSERNAME))
                {
                    Client.Context.User.Id = properties[TelemetryPropertyNames.IMAGOUSERNAME];
                }
            }
        }

        public virtual void LogException(Exception ex)
        {
            // Records the exception's type name under the key "Exception" before delegating.
            var properties = new Dictionary<string, string> { { "Exception", ex.GetType().Name } };
            LogException(ex, properties);
        }

        public virtual void LogException(Exception ex, IDictionary<string, string> properties = null)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            // A level already set by the caller is kept; otherwise exceptions are tagged Error.
            if(!properties.ContainsKey(TelemetryPropertyNames.EVENT_LEVEL))
            {
                properties.Add(TelemetryPropertyNames.EVENT_LEVEL, TelemetryPropertyValues.EVENT_LEVEL.Error.ToString());
            }

            properties = AddGlobals(properties);

            Client.TrackException(ex, properties);
        }

        public virtual void Flush()
        {
            if(_Client != null)
            {
                _Client.Flush();

                // Blocks the calling thread for one second after flushing; when no client was ever
                // configured, the method returns at once.
                Thread.Sleep(1000);
            }
           
        }

        public virtual void LogError(string eventName, string info)
        {
            var properties = new Dictionary<string, string> { { "Info", info } };
            LogError(eventName, properties);
        }

        public virtual void LogError(string eventName, IDictionary<string, string> properties = null)
        {
            if(properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            if (!properties.ContainsKey(TelemetryPropertyNames.EVENT_LEVEL))
            {
                properties.Add(TelemetryPropertyNames.EVENT_LEVEL, TelemetryPropertyValues.EVENT_LEVEL.Error.ToString());
            }

            properties = AddGlobals(properties);

            // Errors are sent as traces with Error severity rather than as exceptions or custom
            // events.
            Client.TrackTrace(eventName, SeverityLevel.Error, properties);
        }

        public virtual void LogEvent(string eventName, string info)
        {
            var properties = new Dictionary<string, string> { { "Info", info } };
            LogEvent(eventName, properties);
        }

        public virtual void LogEvent(string eventName, IDictionary<string, string> properties = null)
        {
            if (properties == null)
            {
                properties = new Dictionary<string, string>();
            }

            if (!properties.ContainsKey(TelemetryPropertyNames.EVENT_LEVEL))
            {
                // Events default to the Information level, unlike errors and exceptions.
                properties.Add(TelemetryPropertyNames.EVENT_LEVEL, TelemetryPropertyValues.EVENT_LEVEL.Information.ToString());
            }

            properties = AddGlobals(properties);
            Client.TrackEvent(eventName, properties);
        }

        #endregion
    }
}
