/*
 * Groups the devices downloaded on one date and can copy that grouping.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace HandPunchServiceManager.Model
{
    public class BackupDateDevices
    {
        public DateTime DownloadDate { get; set; }
        public List<DeviceModel> Devices { get; set; }

        public BackupDateDevices()
        {
            // Starting with an empty list lets Clone and callers enumerate Devices without a null
            // check.
            Devices = new List<DeviceModel>();
        }

        /// <summary>
        /// Returns a new instance with the same date and a new list holding each device's
        /// CloneShort copy, so adding to or removing from the copy's list leaves the original list
        /// unchanged.
        /// </summary>
        public BackupDateDevices Clone()
        {
            return new BackupDateDevices()
            {
                DownloadDate = DownloadDate,
                Devices = Devices.Select(d=>d.CloneShort()).ToList()
            };
        }
    }
}
