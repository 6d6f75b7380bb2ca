/*
 * Map jump settings: an on or off switch, an alternate map id and a step.
 */
namespace TalmeLia.Models.State
{
    public class MapJumpConfiguration
    {
        public bool Enabled { get; set; }
        public uint AlternateMapId { get; set; }
        public uint Step { get; set; }
    }
}
