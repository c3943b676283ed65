/*
 * Writes CSV through CsvHelper with invariant culture, so numbers use a dot as the decimal
 * separator. One of the Initialize overloads must run before any writing. Fields build up in the
 * current record until NewLine ends it, and WriteRow writes every value and then ends the record.
 * Dispose releases the CSV writer before its underlying StreamWriter.
 */
using Pribevel.Utils.IO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper;

namespace Pribevel.Mobile.Core.Helper
{
    public class CsvHelperWriter : ICsvWriter, IDisposable
    {
        private StreamWriter _writer;
        private CsvWriter _csv;
        public void Initialize(string filePath)
        {
            // Creates any missing parent folders so the StreamWriter can open the file.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            _writer = new StreamWriter(filePath);
            _csv = new CsvWriter(_writer, CultureInfo.InvariantCulture, false);
        }

        public void Initialize(Stream stream)
        {
            _writer = new StreamWriter(stream);
            _csv = new CsvWriter(_writer, CultureInfo.InvariantCulture, false);
        }

        public void Dispose()
        {
            _csv?.Dispose();
            _writer?.Dispose();
        }

        public void NewLine()
        {
            _csv.NextRecord();
        }

        public void WriteField(string value)
        {
            _csv.WriteField(value);
        }

        public void WriteRow(IEnumerable<string> values)
        {
            foreach(var v in values)
            {
                WriteField(v);
            }
            NewLine();
        }
    }
}
