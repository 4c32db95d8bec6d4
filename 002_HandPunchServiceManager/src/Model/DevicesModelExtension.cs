/*
 * Clones each device lazily: Clone runs per element each time the returned sequence is enumerated.
 */
using System.Collections.Generic;
using System.Linq;

namespace HandPunchServiceManager.Model
{
    public static class DevicesModelExtension
    {
        public static IEnumerable<DeviceModel> CloneDevicesModel(this IEnumerable<DeviceModel> devices)
        {
            return devices.Select(d => d.Clone());
        }
    }
}
