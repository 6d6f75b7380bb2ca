/*
 * Holds an ignition timing table as parallel RPM and angle arrays, plus an RPM limit. A table with
 * a single point counts as fixed. A private base angle seeds every angle whenever the table is
 * reset. The table is exchanged with SharedTimingMap by reference, and Clone also shares the
 * arrays.
 */
using System;
using System.Linq;

namespace TalmeLia.Models.Maps
{
    public class TimingMap : BaseEngineMap, ShareableObject<SharedTimingMap>, ICloneable
    {
        public uint[] RPM { get; set; }
        public decimal[] TimingAngle { get; set; }
        public uint RpmLimit { get; set; }

        public decimal MinTiming { get => TimingAngle.Length > 0 ? TimingAngle.Min() : 0; }
        public decimal MaxTiming { get => TimingAngle.Length > 0 ? TimingAngle.Max() : 0; }

        /// <summary>
        /// This is read only by SetEmpty and Clone. Changing it does not alter angles that are
        /// already stored.
        /// </summary>
        private decimal BaseTiming { get; set; }

        public override uint PointsCount => (uint)RPM.Length;

        public TimingMap(uint points, decimal baseTiming)
                    : base(MapType.MAP_TIMING)
        {
            RPM = new uint[points];
            TimingAngle = new decimal[points];
            BaseTiming = baseTiming;

            SetEmpty();
        }

        /// <summary>
        /// Takes effect only at the next SetEmpty; the current TimingAngle values stay as they are.
        /// </summary>
        public void UpdateBaseTiming(decimal t)
        {
            BaseTiming = t;
        }

        public override void SetEmpty()
        {
            if (PointsCount == 0)
            {
                return;
            }

            // This spaces the RPM axis the same way as the powervalve map. With one point, the
            // spacing is the whole maximum and the single RPM becomes the minimum, rounded down to
            // the step.
            uint step = App.TIMINGMAP_RPM_EDIT_MAX / PointsCount;
            for (uint i = 0; i < PointsCount; ++i)
            {
                uint point = step * i;
                point = Math.Max(point, App.TIMINGMAP_RPM_EDIT_MIN);
                point -= point % App.TIMINGMAP_RPM_EDIT_STEP;
                RPM[i] = point;
                TimingAngle[i] = BaseTiming;
            }
        }

        public override void SetPoint(uint pointId, object[] data)
        {
            if (data.Length != 2 ||
                data[0] is not uint ||
                data[1] is not decimal)
            {
                throw new ArgumentException();
            }
            // pointId is one-based: point 1 writes index 0.
            RPM[pointId - 1] = (uint)data[0];
            TimingAngle[pointId - 1] = (decimal)data[1];
        }

        public bool IsFixed()
        {
            return PointsCount == 1;
        }

        /// <summary>
        /// Shares the arrays by reference. Name is not copied.
        /// </summary>
        public SharedTimingMap GetShareableInstance()
        {
            return new SharedTimingMap()
            {
                RPM = RPM,
                TimingAngle = TimingAngle,
                RpmLimit = RpmLimit,
                PointsCount = PointsCount,
            };
        }

        /// <summary>
        /// RpmLimit and PointsCount on the instance are not read back; PointsCount then follows the
        /// length of the incoming RPM array.
        /// </summary>
        public void SetFromSharedInstance(SharedTimingMap instance)
        {
            RPM = instance.RPM;
            TimingAngle = instance.TimingAngle;
        }

        public object Clone()
        {
            // The clone shares RPM and TimingAngle with this map, so SetPoint on either one
            // changes both.
            var clone = new TimingMap(PointsCount, BaseTiming)
            {
                RPM = RPM,
                TimingAngle = TimingAngle,
                RpmLimit = RpmLimit,
            };
            return clone;
        }
    }
}
