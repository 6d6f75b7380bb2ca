/*
 * Client command whose payload is the single ASCII letter "G", carrying no arguments at all.
 */
using ConnectedDevice.NET.Communication.Protocol;
using System.Text;

namespace TalmeLia.Communication.Protocol.Messages.Client.V1 {
    public class DownloadLogMessage : ClientMessage {

        public DownloadLogMessage() : base() {
            this.Data = Encoding.ASCII.GetBytes("G");
        }

    }
}
