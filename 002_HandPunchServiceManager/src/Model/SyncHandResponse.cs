/*
 * Reports syncing one user from a source device to target devices, with the overall result.
 */
using System.Collections.Generic;

namespace HandPunchServiceManager.Model
{
    public class SyncHandResponse
    {
        public DeviceModel FromDevice { get; set; }
        public IEnumerable<DeviceModel> ToDevices { get; set; } 

        public long UserID { get; set; }
        public ActionResultModalWindow CompleteResultSynchronize { get; set; }
    }
}
