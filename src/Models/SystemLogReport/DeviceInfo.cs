/*
 * Takes the device's model, hardware revision, firmware and serial as strings when it is built.
 * Later changes to the device do not show up here.
 */
namespace TalmeLia.Models.SystemLogReport
{
    public class DeviceInfo
    {
        public string ModelType { get; private set; }
        public string HardwareRevision { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }

        public DeviceInfo(SparkDevice d)
        {
            ModelType = d.ModelType.ToString();
            HardwareRevision = d.HardwareRevision.ToString();
            FirmwareVersion = d.FirmwareVersion.ToString();
            SerialNumber = d.Serial.ToString();
        }
    }
}
