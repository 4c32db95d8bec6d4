/*
 * Signals a device data error, passing its number and message straight to the
 * DeviceConnectionException base.
 */
namespace HandPunchServiceManager.Model
{
    class DeviceDataException : DeviceConnectionException
    {
        public DeviceDataException(int errorNum, string message) : base(errorNum, message)
        {
        }
    }
}
