/*
 * Powervalve map as kept on the device: it adds a RequestRefresh flag that starts false, and
 * equality by type and Id only, so the points play no part in a comparison.
 */
using System;

namespace TalmeLia.Models.Maps
{
    public class DevicePowervalveMap : PowervalveMap, IDeviceMap, IEquatable<IDeviceMap>
    {
        /// <summary>
        /// The Id is exposed to IDeviceMap through an explicit cast to uint.
        /// </summary>
        uint IDeviceMap.Id => (uint)Id;
        public bool RequestRefresh { get; set; }

        public DevicePowervalveMap(uint id, uint points)
                    : base(points)
        {
            Id = id;
            RequestRefresh = false;
        }

        public override string ToString()
        {
            return "PowerValve Map " + Id;
        }

        public bool Equals(IDeviceMap? other)
        {
            return other is DevicePowervalveMap && Id == other.Id;
        }
    }
}
