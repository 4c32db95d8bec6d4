using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace HandPunchServiceManager.CSV
{
    /// <summary>
    /// Writes a CsvFile to a stream: the header line, then one line per record. A field holding a
    /// comma, a quote or a line break is quoted, with quotes doubled; a null field is written empty.
    /// The stream is closed when the writer is disposed.
    /// </summary>
    class CsvWriter : IDisposable
    {
        private StreamWriter _Writer;

        public void WriteCsv(CsvFile csvFile, Stream stream, Encoding encoding)
        {
            _Writer = new StreamWriter(stream, encoding);
            WriteLine(csvFile.Headers);
            foreach (var record in csvFile.Records)
                WriteLine(record.Fields);
            _Writer.Flush();
        }

        private void WriteLine(IEnumerable<string> fields)
        {
            _Writer.Write(string.Join(",", fields.Select(Escape)));
            _Writer.Write("\r\n");
        }

        private static string Escape(string field)
        {
            if (field == null)
                return string.Empty;
            if (field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return field;
            return "\"" + field.Replace("\"", "\"\"") + "\"";
        }

        public void Dispose()
        {
            _Writer?.Dispose();
        }
    }
}
