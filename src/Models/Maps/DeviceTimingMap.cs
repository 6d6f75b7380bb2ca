/*
 * Timing map as kept on the device: it adds a RequestRefresh flag and equality by type and Id, and
 * builds the single-point fixed map that DeviceState stores under id 0 when it is cleared.
 */
using System;

using TalmeLia.Models.State;

namespace TalmeLia.Models.Maps
{
    public class DeviceTimingMap : TimingMap, IDeviceMap, IEquatable<IDeviceMap>
    {
        uint IDeviceMap.Id => (uint)Id;
        public bool RequestRefresh { get; set; }

        public DeviceTimingMap(uint id, uint points, decimal baseTiming)
                    : base(points, baseTiming)
        {
            Id = id;
            RequestRefresh = false;
        }

        public override string ToString()
        {
            return "Map " + Id;
        }

        public bool Equals(IDeviceMap? other)
        {
            return other is DeviceTimingMap dtm && Id == dtm.Id;
        }

        /// <summary>
        /// The map has id 0 and one point, so IsFixed is true; SetEmpty gives that point the angle
        /// baseTiming.
        /// </summary>
        public static DeviceTimingMap GetFixedTimingMap(decimal baseTiming)
        {
            return new DeviceTimingMap(0, 1, baseTiming);
        }
    }
}
