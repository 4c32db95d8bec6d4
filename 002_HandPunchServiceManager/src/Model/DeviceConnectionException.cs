using System;

namespace HandPunchServiceManager.Model
{
    /// <summary>
    /// Invalid connection settings of a device; ErrorNum holds an ErrorCodes value.
    /// </summary>
    class DeviceConnectionException : Exception
    {
        public int ErrorNum { get; }

        public DeviceConnectionException(int errorNum, string message) : base(message)
        {
            ErrorNum = errorNum;
        }
    }
}
