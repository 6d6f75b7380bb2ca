
/*
 * Pairs a rev limiter state with an unsigned RPM value, both settable.
 */
namespace TalmeLia.Models.State;

public class RevLimiterConfiguration {

    public RevLimiterConfiguration() {}

    public RevLimiterState State { get; set; } 

    public uint RPM { get; set; }
}
