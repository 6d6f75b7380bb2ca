using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    /// <summary>
    /// Carries no fields. The type alone signals that quick-shift is on.
    /// </summary>
    public class QuickShiftStateOnMessage() : ServerMessage()
    {
	}
}
