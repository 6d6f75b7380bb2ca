/*
 * Map switch settings: two map ids and the switch type, which defaults to TWOSTATE.
 */
namespace TalmeLia.Models.State
{
    public class MapSwitchConfiguration
    {
        public bool Enabled { get; set; }
        public uint FirstMapId { get; set; }
        public uint SecondMapId { get; set; }
        public SparkDevice.SwitchType SwitchType { get; set; } = SparkDevice.SwitchType.TWOSTATE;
    }
}
