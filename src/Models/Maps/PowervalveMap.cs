/*
 * Holds a powervalve table as parallel RPM and aperture arrays, with the RPM axis spread evenly at
 * construction. SetPoint fills one point at a time. Clone hands out a second map over the same
 * arrays. SharedPowervalveMap is the matching shared form of the table.
 */
using System;
using System.Linq;

namespace TalmeLia.Models.Maps
{
    public class PowervalveMap : BaseEngineMap, ICloneable
    {
        public uint[] RPM { get; set; }
        public int[] AperturePercent { get; set; }

        public override uint PointsCount => (uint)RPM.Length;

        /// <summary>
        /// An empty table reports 0 for both the minimum and the maximum.
        /// </summary>
        public decimal MinAperture => AperturePercent.Length > 0 ? AperturePercent.Min() : 0;
        public decimal MaxAperture => AperturePercent.Length > 0 ? AperturePercent.Max() : 0;

        public PowervalveMap(uint points)
                    : base(MapType.MAP_POWERVALVE)
        {
            RPM = new uint[points];
            AperturePercent = new int[points];

            SetEmpty();
        }

        public override void SetEmpty()
        {
            if (PointsCount == 0)
            {
                return;
            }

            // Integer division gives the spacing. For example, with a maximum of 14000, a minimum
            // of 1000, a step of 250 and 12 points, the spacing is 1166. Point 0 is raised from 0
            // to 1000. Point 1 is 1166, rounded down to 1000. Point 2 is 2332, rounded down to
            // 2250.
            uint step = App.POWERVALVEMAP_RPM_EDIT_MAX / PointsCount;
            for (uint i = 0; i < PointsCount; i++)
            {
                uint point = step * i;
                point = Math.Max(point, App.POWERVALVEMAP_RPM_EDIT_MIN);
                point -= point % App.POWERVALVEMAP_RPM_EDIT_STEP;
                RPM[i] = point;
                AperturePercent[i] = 0;
            }
        }

        public override void SetPoint(uint pointId, object[] data)
        {
            if (data.Length != 2 ||
                data[0] is not uint ||
                data[1] is not int)
            {
                throw new ArgumentException();
            }
            // pointId is one-based: point 1 writes index 0, and pointId must run from 1 to
            // PointsCount.
            RPM[pointId - 1] = (uint)data[0];
            AperturePercent[pointId -1] = (int)data[1];
        }

        public static DevicePowervalveMap GetDefaultMap()
        {
            uint points = 10;
            return new DevicePowervalveMap(0, points);
        }

        #region ICloneable

        public object Clone()
        {
            // The initializer puts the source's own arrays in place of the new ones, so the clone
            // shares them. The result is a plain PowervalveMap, even when it is cloned from a
            // DevicePowervalveMap.
            var clone = new PowervalveMap(PointsCount)
            {
                RPM = RPM,
                AperturePercent = AperturePercent,
            };
            return clone;
        }
        #endregion
    }

    /// <summary>
    /// Shared form of the powervalve table; AxisFields names its two array properties in order.
    /// </summary>
    public class SharedPowervalveMap : SharedSparkObject
    {
        public string Name { get; set; } = string.Empty;
        public string[] AxisFields { get; set; } = [];

        public uint PointsCount { get; set; }
        public uint[] RPM { get; set; } = [];
        public int[] AperturePercent { get; set; } = [];

        public SharedPowervalveMap() : base(SparkObjectType.ENGINE_MAP_POWERVALVE, 1)
        {
            AxisFields = ["RPM", "AperturePercent"];
        }
    }
}
