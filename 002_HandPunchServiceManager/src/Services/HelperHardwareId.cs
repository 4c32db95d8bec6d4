/*
 * Builds a machine identifier string from WMI: the first processor's ProcessorId plus a fixed
 * suffix, then "/", the first CIM_Card serial number and another fixed suffix. Each query sits in
 * its own try with an empty catch, so a failing part is skipped. If both fail the result is empty,
 * and if only the first fails it starts with "/".
 */
using System;
using System.Management;

namespace HandPunchServiceManager.Services
{
    public static class HelperHardwareId
    {

        private static string _Placeholder1 = "T61C";
        private static string _Placeholder2 = "2G9R";

        public static string GetHardwareId()
        {
            var computerId = string.Empty;

            try
            {
                ManagementObjectSearcher processorId = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
                foreach (ManagementObject mo in processorId.Get())
                {
                    computerId += mo["ProcessorId"].ToString().Trim() + _Placeholder1;
                    break;
                }
            }
            catch { }

            try
            {
                //Nearly NON Unique Computer Manufacturer’s Unit Serial Number:
                ManagementObjectSearcher cimObject = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM CIM_Card");
                foreach (ManagementObject mo in cimObject.Get())
                {
                    computerId += "/" + mo["SerialNumber"].ToString().Trim() + _Placeholder2;
                    break;
                }
            }
            catch { }

            return computerId;
        }
    }
}
