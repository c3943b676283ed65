using System;
using System.Collections.Generic;
using System.IO;

namespace Pribevel.Utils.IO
{
    /// <summary>
    /// Abstraction around CSV writer/push service.  Can be expanded upon in future to also support reading/parsing.
    /// </summary>
    public interface ICsvWriter : IDisposable
    {
        /// <summary>
        /// Writes to a new CSV file
        /// </summary>
        void Initialize(string filePath);

        /// <summary>
        /// Attaches CSV writer to an existing stream using default text encoding
        /// </summary>
        void Initialize(Stream stream);

        /// <summary>
        /// Writes a field (cell) in the current row
        /// </summary>
        void WriteField(string value);

        /// <summary>
        /// Writes an entire row (writer builds cells and automatically writes the line break).
        /// </summary>
        void WriteRow(IEnumerable<string> values);

        /// <summary>
        /// Skips to the next line, losing any columns in the current line.
        /// </summary>
        void NewLine();
    }
}
