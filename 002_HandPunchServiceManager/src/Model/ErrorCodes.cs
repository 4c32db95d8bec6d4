namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// Error numbers carried by DeviceConnectionException.
    /// </summary>
    public enum ErrorCodes
    {
        InvalidDeviceName = 1,
        InvalidPortNumber,
        InvalidDeviceAddress,
        InvalidComPortName
    }
}
