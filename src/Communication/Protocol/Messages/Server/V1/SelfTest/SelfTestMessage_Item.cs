/*
 * The base type for self-test results. The array constructor reads TestId from p[0] and sets the
 * Error flag from p[1], and subclasses may add Value or override PerformedTestName.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1.SelfTest;

public class SelfTestMessage_Item : ServerMessage
{
    public SelfTestMessage_Item(string[] p) {
        TestId = int.Parse(p[0]);
        Error = p[1] == "0";
    }

    public int TestId;
    public bool Error;
    public object Value;

    /// <summary>
    /// Leaves TestId at 0, so the default name reads "TEST 0".
    /// </summary>
    public SelfTestMessage_Item(object value, bool error) {
        Value = value;
        Error = error;
    }

    /// <summary>
    /// A fallback name built from the id. For example, TestId 7 gives "TEST 7".
    /// </summary>
    public virtual string PerformedTestName => "TEST " + TestId.ToString();
}
