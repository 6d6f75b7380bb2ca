/*
 * Carrier for an injector table in shared form: three parallel arrays, a points count and a name.
 * AxisFields lists the array property names in order. InjectorMap fills this object and reads it
 * back.
 */
namespace TalmeLia.Models.Maps
{
    public class SharedInjectorMap : SharedSparkObject
    {
        public string Name { get; set; } = string.Empty;
        public string[] AxisFields { get; set; } = [];

        public uint PointsCount { get; set; }
        public uint[] RPM { get; set; } = [];
        public byte[] TPS { get; set; } = [];
        public byte[] InjectorWidth { get; set; } = [];

        public SharedInjectorMap() : base(SparkObjectType.ENGINE_MAP_INJECTOR, 1)
        {
            AxisFields = ["RPM", "TPS", "InjectorWidth"];
        }
    }
}
