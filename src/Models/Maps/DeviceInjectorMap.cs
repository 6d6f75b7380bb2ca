/*
 * Injector map as kept on the device, with a numeric Id and a RequestRefresh flag that starts
 * false. Equality looks only at the type and the Id, so two maps with the same Id but different
 * points are equal. GetDefaultMap builds map 0 with ten points, all zero.
 */
using System;

using TalmeLia.Models.State;

namespace TalmeLia.Models.Maps
{
	public class DeviceInjectorMap : InjectorMap, IDeviceMap, IEquatable<IDeviceMap>
    {
		public uint Id { get; set; }
        public bool RequestRefresh { get; set; }

        public DeviceInjectorMap(uint id, uint points)
					: base(points)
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
            // A map of another device-map type with the same Id is never equal, because the type
            // test fails first.
            return other is DeviceInjectorMap && Id == other.Id;
        }

        /// <summary>
        /// The new map has copies of the arrays, so editing a point in one leaves the other as it
        /// is.
        /// </summary>
        public object? Clone()
        {
            // The constructor makes fresh zeroed arrays; the lines below replace them with the
            // copies.
            var clone = new DeviceInjectorMap(Id, PointsCount);
            clone.RPM = (uint[])RPM.Clone();
            clone.TPS = (byte[])TPS.Clone();
            clone.InjectorWidth = (byte[])InjectorWidth.Clone();
            return clone;
        }

        public static DeviceInjectorMap GetDefaultMap()
        {
            uint points = 10;
            return new DeviceInjectorMap(0, points);
        }
	}
}
