// Stand-in for the host service's device information: the machine's DMI values from
// /sys/class/dmi/id, empty where missing.
using System.IO;

namespace Evritra.VantageService.Utilities.DeviceInformation
{
    public static class Device
    {
        public static SmbiosInfo Smbios { get; } = new SmbiosInfo();
    }

    public class SmbiosInfo
    {
        public string Mtm { get { return Read("product_name"); } }

        public string EvritraSerialNumber { get { return Read("product_serial"); } }

        public string Family { get { return Read("product_version"); } }

        public string SubBrand { get { return Family.Split(' ')[0]; } }

        public string EvritraDeviceId { get { return Read("product_uuid"); } }

        private static string Read(string name)
        {
            try
            {
                return File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    public static class SystemInfoConstants
    {
        public static class SmBios
        {
            public enum BrandType : byte
            {
                Commercial = 0,
                Consumer = 1
            }

            public enum EnclosureType : byte
            {
                Notebook = 0x0A
            }
        }
    }
}
