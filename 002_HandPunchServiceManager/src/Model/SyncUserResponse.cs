/*
 * Pairs a device user with the result of synchronizing that user.
 */
namespace HandPunchServiceManager.Model
{
    public class SyncUserResponse
    {
        public DeviceUserCurrent DeviceUser { get; set; }
        public ActionResultModalWindow CompleteResultSynchronize { get; set; }
    }
}
