/*
 * Holds one CSV document as a header row plus data records.
 */
using System.Collections.Generic;

namespace HandPunchServiceManager.CSV
{
    class CsvFile
    {
        public readonly List<string> Headers = new List<string>();
        public readonly List<CsvRecord> Records = new List<CsvRecord>();
    }
}
