/*
 * Holds only the on or off switch for the lambda sensor.
 */
namespace TalmeLia.Models.State
{
    public class LambdaSensorConfiguration
    {
        public bool Enabled { get; set; }
    }
}
