/*
 * Holds an injector table as three parallel arrays, one entry per point; PointsCount is read from
 * the length of the RPM array. SetPoint writes one point at a time. GetShareableInstance and
 * SetFromSharedInstance pass the same array objects to and from a SharedInjectorMap, so an edit
 * made through either side shows in the other.
 */
using System;

namespace TalmeLia.Models.Maps
{
    public class InjectorMap : BaseEngineMap, ShareableObject<SharedInjectorMap>
    {
        public uint[] RPM { get; protected set; }
        public byte[] TPS { get; protected set; }
        public byte[] InjectorWidth { get; protected set; }

        public override uint PointsCount => (uint)RPM.Length;

        public InjectorMap(uint points)
                    : base(MapType.MAP_INJECTOR)
        {
            RPM = new uint[points];
            TPS = new byte[points];
            InjectorWidth = new byte[points];

            SetEmpty();
        }

        public override void SetEmpty()
        {
            for (uint i = 0; i < PointsCount; ++i)
            {
                RPM[i] = 0;
                TPS[i] = 0;
                InjectorWidth[i] = 0;
            }
        }

        public override void SetPoint(uint pointId, object[] data)
        {
            // Each value must be boxed with exactly this type: a boxed int 5000 for RPM fails the
            // uint test and throws ArgumentException.
            if (data.Length != 3 ||
                data[0] is not uint ||
                data[1] is not byte ||
                data[2] is not byte)
            {
                throw new ArgumentException();
            }
            // pointId is a zero-based index here, unlike in the powervalve and timing maps; a
            // pointId of PointsCount or more throws IndexOutOfRangeException.
            RPM[pointId] = (uint)data[0];
            TPS[pointId] = (byte)data[1];
            InjectorWidth[pointId] = (byte)data[2];
        }

        public SharedInjectorMap GetShareableInstance()
        {
            // Name and PointsCount are not set on the shared object.
            return new SharedInjectorMap()
            {
                RPM = RPM,
                TPS = TPS,
                InjectorWidth = InjectorWidth,
            };
        }

        public void SetFromSharedInstance(SharedInjectorMap instance)
        {
            // After this, PointsCount follows the length of the incoming RPM array.
            RPM = instance.RPM;
            TPS = instance.TPS;
            InjectorWidth = instance.InjectorWidth;
        }
    }
}
