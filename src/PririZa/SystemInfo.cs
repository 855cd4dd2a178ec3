/*
 * Lazily creates one shared instance that collects machine identity (model, serial, brand,
 * sub-brand, family, device id) and locale details when it is built. The identity values are taken
 * from an OOBE registry cache when all six are present there. Otherwise they are read from
 * machine-info registry values, with SMBIOS as a fallback, and written back to the cache. The
 * constructor swallows every exception, so any property can be left null.
 */
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.DeviceInformation;
using System;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Reflection;

namespace PririZa
{
    public class SystemInfo
    {
        #region Init

        private static readonly object MLock = new object();
        private static SystemInfo mInstance = null;

        private const byte NULL = 0;

        /// <summary>
        /// GetInstance uses the default, so the shared instance always writes rebuilt values back
        /// to the registry.
        /// </summary>
        private SystemInfo(bool saveInRegistry = true)
        {
            try
            {
                ModelNumber = null;
                SerialNumber = null;
                Brand = null;
                Subbrand = null;
                Family = null;
                DeviceId = null;
                // Country, locale, location and geo id are read on every construction, independent
                // of the registry cache.
                Country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                Locale = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                Location = SafeNativeMethods.GetLocationFriendlyName();
                LoationGeoId = SafeNativeMethods.GetLocationGeoIDToString();
                // Version.ToString() gives the four-part "major.minor.build.revision" form of the
                // executing assembly version.
                OobeVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                Os = "Windows 10";

                //should check if there has data existed in the registry then using the info in registry directly.
                if (!ReadInfoFromRegistry())
                {
                    // Reached only when the cache lacks at least one of its six values; all
                    // identity values are then rebuilt rather than only the missing ones.
                    string iMtm = null;
                    string iBrand = null;
                    string iSubbrand = null;
                    string iFamily = null;
                    string iSerialNumber = null;

                    //get machine info from key in registry directly.
                    iMtm = RegistryAccessEx.ReadRegistryFromMachineInfo("MTM");
                    iSerialNumber = RegistryAccessEx.ReadRegistryFromMachineInfo("SerialNumber");
                    // The family string comes from the machine-info value named Version.
                    iFamily = RegistryAccessEx.ReadRegistryFromMachineInfo("Version");

                    iBrand =RegistryAccessEx.ReadRegistryFromMachineInfo("BrandName");

                    // The sub-brand is the first space-separated word of the family; for example
                    // "Alpha Beta 3" gives "Alpha".
                    if (iFamily != null)
                        iSubbrand = iFamily.Split(' ')[0];
                    else
                        iSubbrand = string.Empty;

                    // If any of these four is empty, all four are replaced by SMBIOS values
                    // together. The brand is not part of the check and keeps its registry value.
                    if (string.IsNullOrEmpty(iMtm) || string.IsNullOrEmpty(iSerialNumber) || string.IsNullOrEmpty(iFamily) || string.IsNullOrEmpty(iSubbrand))
                    {
                        //if win registry can't retrive information run through the old flow get infomation from device.Smbios.
                        iMtm = Device.Smbios.Mtm;
                        iSerialNumber = Device.Smbios.EvritraSerialNumber;
                        iFamily = Device.Smbios.Family;
                        iSubbrand = Device.Smbios.SubBrand;
                    }

                    // Only non-empty values are assigned, so a property whose sources are all
                    // empty stays null.
                    if (!string.IsNullOrEmpty(iMtm))
                        ModelNumber = iMtm;
                    if (!string.IsNullOrEmpty(iSerialNumber))
                        SerialNumber = iSerialNumber;
                    if (!string.IsNullOrEmpty(iBrand))
                        Brand = iBrand;
                    if (!string.IsNullOrEmpty(iSubbrand))
                        Subbrand = iSubbrand;
                    if (!string.IsNullOrEmpty(iFamily))
                        Family = iFamily;

                    // The device id comes from SMBIOS only, whichever path supplied the other
                    // values.
                    DeviceId = Device.Smbios.EvritraDeviceId;

                    if (saveInRegistry)
                    {
                        // The result is not checked. If any value is still empty, the next
                        // construction will fail the cache read again and rebuild everything.
                        SaveInfoToRegistry();
                    }
                }
            }
            catch
            {
            }
        }

        public string ModelNumber { get; private set; }
        public string SerialNumber { get; private set; }
        public string Brand { get; private set; }
        public string Family { get; private set; }
        public string Subbrand { get; private set; }
        public string Os { get; private set; }
        public string Locale { get; private set; }
        public string Country { get; private set; }
        public string Location { get; private set; }
        public string LoationGeoId { get; private set; }
        public string DeviceId { get; private set; }
        public string OobeVersion { get; private set; }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once an instance exists, and the
        /// inner check stops two racing threads from both constructing one.
        /// </summary>
        public static SystemInfo GetInstance()
        {
            if (mInstance == null)
            {
                lock (MLock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new SystemInfo();
                    }
                }
            }
            return mInstance;
        }

        #endregion Init

        /// <summary>
        /// The key order must match the positions read in ReadInfoFromRegistry; Serial maps to
        /// SerialNumber and SystemID to DeviceId.
        /// </summary>
        private bool SaveInfoToRegistry()
        {
            return RegistryAccessEx.SetRegistryValueInOOBESys(
                new string[]{
                    "MTM",
                    "Brand",
                    "Subbrand",
                    "Family",
                    "Serial",
                    "SystemID"},
                new string[]{
                    ModelNumber,
                    Brand,
                    Subbrand,
                    Family,
                    SerialNumber,
                    DeviceId});
        }

        /// <summary>
        /// Values are matched by position, so a shorter array leaves the later properties with
        /// their previous values. Returns true only when all six properties end up non-empty.
        /// </summary>
        private bool ReadInfoFromRegistry()
        {
            string[] info = RegistryAccessEx.ReadRegistryValueFromOOBESys(new string[] {
                "MTM",
                    "Brand",
                    "Subbrand",
                    "Family",
                    "Serial",
                    "SystemID"});

            if (info != null)
            {
                if (info.Length > 0)
                    ModelNumber = info[0];

                if (info.Length > 1)
                    Brand = info[1];

                if (info.Length > 2)
                    Subbrand = info[2];

                if (info.Length > 3)
                    Family = info[3];

                if (info.Length > 4)
                    SerialNumber = info[4];

                if (info.Length > 5)
                    DeviceId = info[5];
            }

            return !string.IsNullOrEmpty(ModelNumber) && !string.IsNullOrEmpty(Brand) &&
                !string.IsNullOrEmpty(Subbrand) && !string.IsNullOrEmpty(Family) && 
                !string.IsNullOrEmpty(SerialNumber) && !string.IsNullOrEmpty(DeviceId);
        }

        private bool IsIdeaPad(byte brandType, byte enclosureType)
        {
            return brandType == (byte)SystemInfoConstants.SmBios.BrandType.Consumer &&
                enclosureType == (byte)SystemInfoConstants.SmBios.EnclosureType.Notebook;
        }
    }
}
