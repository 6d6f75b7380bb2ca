/*
 * Takes LogsCount from field 1 when at least two fields arrive and otherwise leaves it at zero, so
 * a one-field reply reads as zero logs.
 */
using ConnectedDevice.NET.Communication.Protocol;

namespace TalmeLia.Communication.Protocol.Messages.Server.V1
{
    public class LogDownloadMessage_Started : ServerMessage
    {
        public LogDownloadMessage_Started(string[] p) {
            LogsCount = 0;
            if (p.Length >= 2) {
                LogsCount = uint.Parse(p[1]);
            }
        }
        public LogDownloadMessage_Started(uint logsCount) {
            LogsCount = logsCount;
        }

        public uint LogsCount { get; }
    }
}
