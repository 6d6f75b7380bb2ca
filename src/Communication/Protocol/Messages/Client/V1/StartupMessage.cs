using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    /// <summary>
    /// Asks the unit to stream its startup state.
    /// </summary>
    public class StartupMessage : ClientMessage {
        public StartupMessage() : base() {
            Data = Encoding.ASCII.GetBytes("z");
        }
    }

    public class TurnOffEngineMessage : ClientMessage {
        public TurnOffEngineMessage() : base() {
            Data = Encoding.ASCII.GetBytes("o");
        }
    }

    /// <summary>
    /// Starts the data logger; V3 StopLogRecordMessage stops it.
    /// </summary>
    public class StartLogRecordMessage : ClientMessage {
        public StartLogRecordMessage() : base() {
            Data = Encoding.ASCII.GetBytes("I");
        }
    }

    /// <summary>
    /// The PIN sent bare, in reply to the unit's PIN request.
    /// </summary>
    public class UnlockPinMessage_Pin : ClientMessage {
        public UnlockPinMessage_Pin(string pin) : base() {
            Data = Encoding.ASCII.GetBytes(pin);
        }
    }
}
