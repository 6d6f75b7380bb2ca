/*
 * Installs a license on the device in three steps. A start message is sent, and the device's code
 * request is answered with the code parsed from the given string. A done or error reply then sets
 * the device's license and completes the command.
 */
using System;
using ConnectedDevice.NET.Communication.Protocol;
using TalmeLia.Communication.Protocol.Messages.Client.TalmeLiaOne.V1;
using TalmeLia.Communication.Protocol.Messages.Server.V1;
using TalmeLia.Licensing;
using TalmeLia.Models;

namespace TalmeLia.Communication.Protocol.Processor.V1
{
    public class SetDeviceLicenseCommandProcessor : CommandProcessor<CommandResultData>
    {
        public SetDeviceLicenseCommandProcessor(string licenseString)
        {
            // The string is trimmed once here, and a null string throws at this point.
            this.licenseString = licenseString.Trim();
        }

        private string licenseString;
        private SparkLicense license;

        protected override void Process()
        {
            ClientApi.Send(new SetDeviceLicenseMessage_Start());
        }

        protected override void OnMessageReceived(SparkDevice dev, ServerMessage m)
        {
            if (m is SetDeviceLicenseMessage_CodeRequest)
            {
                // Parsed against the device only when the device asks, and kept until the done
                // reply assigns it.
                license = SparkLicense.FromString(dev, licenseString);

                // A parse error completes the command with that error and sends nothing further.
                if (license.Error != null)
                {
                    SendResultAndComplete(null, license.Error);

                    return;
                }

                ClientApi.Send(new SetDeviceLicenseMessage_Code(license.Code));
            }
            else if (m is SetDeviceLicenseMessage_Done)
            {
                dev.License = license;
                SendResultAndComplete(null);
            }
            else if (m is SetDeviceLicenseMessage_Error)
            {
                // On a device error the device gets an empty license object rather than the parsed
                // one.
                dev.License = new SparkLicense();
                SendResultAndComplete(null, new LicenseSetException());
            }
        }
    }
}
