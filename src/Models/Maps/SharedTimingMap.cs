/*
 * Carrier for a timing table in shared form, with RPM and angle arrays, a points count, an RPM
 * limit and a name. AxisFields lists the two array property names.
 */
namespace TalmeLia.Models.Maps
{
    public class SharedTimingMap : SharedSparkObject
    {
        public string Name { get; set; } = string.Empty;
        public string[] AxisFields { get; set; } = [];

        public uint PointsCount { get; set; }
        public uint[] RPM { get; set; } = [];
        public decimal[] TimingAngle { get; set; } = [];

        public SharedTimingMap() : base(SparkObjectType.ENGINE_MAP_TIMING, 1)
        {
            AxisFields = ["RPM", "TimingAngle"];
        }

        /// <summary>
        /// This is a decimal, and TimingMap fills it from its own uint RpmLimit.
        /// </summary>
        public decimal RpmLimit { get; set; }
    }
}
