/*
 * Copies each telemetry item as one JSON line into a local log file when a directory is given,
 * then passes the item on to the next processor in the Application Insights chain. The constructor
 * chooses one of ten slot files, opens a writer on it and builds the SDK's JSON serialization
 * writer over that writer; Process uses that pair for every item. Any setup failure leaves the
 * writer null, and then Process only forwards items.
 */
using Microsoft.ApplicationInsights.Extensibility;
using System;
using System.IO;
using Microsoft.ApplicationInsights.Channel;

namespace Pribevel.Telemetry
{
    public class AppInsightsLogFileProcessor : ITelemetryProcessor
    {
        private readonly ITelemetryProcessor _next;
        private string _logDirectory;

        private StreamWriter _LogWriter;
        private ISerializationWriter _serializationWriter;

        public AppInsightsLogFileProcessor(ITelemetryProcessor next, string logDirectory)
        {
            _next = next;
            _logDirectory = logDirectory;

            if (_logDirectory != null)
            {
                try
                {
                    string filename = Path.Combine(logDirectory, $"appinsights-0.log");
                    // Rotation picks the slot after the most recently written file, wrapping at 10.
                    // Example: files 0 to 3 exist, so slot 4 is written; if file 9 is the newest,
                    // slot 0 is reused.
                    int lastIndex = 0;
                    int limit = 10;
                    DateTime newestWrite = DateTime.MinValue;
                    for (int i = 0; i < limit; ++i)
                    {
                        filename = Path.Combine(logDirectory, $"appinsights-{i}.log");
                        if (File.Exists(filename))
                        {
                            DateTime writeTime = File.GetLastWriteTimeUtc(filename);
                            // Using >= means the higher index wins when write times are equal; if
                            // no slot file exists, lastIndex stays 0 and slot 0 is written.
                            if (writeTime >= newestWrite)
                            {
                                newestWrite = writeTime;
                                lastIndex = ((i + 1) % limit);
                            }
                        }
                    }
                    filename = Path.Combine(logDirectory, $"appinsights-{lastIndex}.log");
                    if(File.Exists(filename))
                    {
                        File.Delete(filename);
                    }    
                    _LogWriter = new StreamWriter(filename);
                    _serializationWriter = CreateSerializationWriter(_LogWriter);
                }
                catch
                {
                    // Clearing the writer turns off file output for this instance's lifetime,
                    // because Process checks only _LogWriter.
                    _LogWriter = null;
                    _logDirectory = null;
                }
            }
        }

        private static ISerializationWriter CreateSerializationWriter(TextWriter textWriter)
        {
            // The type is looked up by assembly-qualified name with throwOnError true, so if the
            // SDK assembly lacks it this throws and the constructor's catch turns file logging
            // off.
            return (ISerializationWriter)Activator.CreateInstance(
                Type.GetType(
                    "Microsoft.ApplicationInsights.Extensibility.Implementation.JsonSerializationWriter, Microsoft.ApplicationInsights",
                    true, false
                ), textWriter);
        }

        void ITelemetryProcessor.Process(ITelemetry item)
        {
            try
            {
                if (_LogWriter != null)
                {
                    _serializationWriter.WriteStartObject();
                    item.SerializeData(_serializationWriter);
                    _serializationWriter.WriteEndObject();
                    // The newline after each object keeps one item per line, and flushing per item
                    // puts it on disk before the next one arrives.
                    _LogWriter.WriteLine();
                    _LogWriter.Flush();
                }
            }
            catch (Exception) { }
            // This sits outside the try, so a failed file write never stops the item from reaching
            // the rest of the chain.
            _next.Process(item);
        }

    }
}
