/*
 * Holds the field values of one CSV data row, in column order.
 */
using System.Collections.Generic;

namespace HandPunchServiceManager.CSV
{
    class CsvRecord
    {
        public readonly List<string> Fields = new List<string>();
    }
}
