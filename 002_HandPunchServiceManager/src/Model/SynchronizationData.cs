/*
 * Holds a synchronization schedule: weekday strings, a time, and a "with" setting string.
 */
using System;

namespace HandPunchServiceManager.Model
{
    public class SynchronizationData
    {
        public string[] SynchronizationDayOfWeek { get; set; }
        public TimeSpan SynchronizeTimeAt { get; set; }
        public string SynchronizeTimeWith { get; set; }
    }
}
