/*
 * Holds only the on or off switch for the fuel pump.
 */
namespace TalmeLia.Models.State
{
    public class FuelPumpConfiguration
    {
        public bool Enabled { get; set; }
    }
}
