/*
 * P/Invoke wrappers over kernel32 that read the raw SMBIOS firmware table and the user's
 * geographic location. GetSMBiosTable uses the two-call pattern: it first asks for the table size,
 * then fills an unmanaged buffer, and frees that buffer on both the success and the failure paths.
 * The location helpers get the user's nation-level GeoID and, from it, a display name in the
 * user's default locale. The two string helpers return an empty string when the native call
 * throws.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Evritra.VantageService.Utilities.LogUtil;

namespace PririZa
{
    internal static class SafeNativeMethods
    {
        public const uint RSMB = 0x52534D42; // 'RSMB'

        /// <summary>
        /// GEOCLASS_NATION asks GetUserGeoID for a country-level location. The GEO_ values select
        /// which field GetGeoInfo returns, and only the friendly name is used in this class.
        /// </summary>
        private const int GEOCLASS_NATION = 16;
        private const int GEO_NATION = 0x0001;
        private const int GEO_LATITUDE = 0x0002;
        private const int GEO_LONGITUDE = 0x0003;
        private const int GEO_ISO2 = 0x0004;
        private const int GEO_ISO3 = 0x0005;
        private const int GEO_RFC1766 = 0x0006;
        private const int GEO_LCID = 0x0007;
        private const int GEO_FRIENDLYNAME = 0x0008;
        private const int GEO_OFFICIALNAME = 0x0009;
        private const int GEO_TIMEZONES = 0x000A;
        private const int GEO_OFFICIALLANGUAGES = 0x000B;

        /// <summary>
        /// Returns the number of bytes needed or written, or 0 on failure. Called with a null
        /// buffer and a size of zero, it reports the size it needs.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetSystemFirmwareTable([In] uint signature,
                                          [In] uint tableID,
                                          [Out] IntPtr buffer,
                                          [In] uint bufferSize);

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID(int geoId);

        [DllImport("kernel32.dll")]
        private static extern int GetGeoInfo(int geoid, int GeoType, StringBuilder lpGeoData, int cchData, int langid);

        [DllImport("kernel32.dll")]
        private static extern int GetUserDefaultLCID();

        public static byte[] GetSMBiosTable()
        {
            byte[] rawSmBiosTable = null;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // This first call has no buffer and only asks for the size.
                uint len = GetSystemFirmwareTable(RSMB, 0x0, IntPtr.Zero, 0);
                if (len > 0)
                {
                    buffer = Marshal.AllocHGlobal((int)len);
                    uint rc = GetSystemFirmwareTable(RSMB, 0x0, buffer, len);
                    // The copy is kept only when the second call wrote exactly the size the first
                    // call reported; otherwise null is returned.
                    if (rc > 0 && len == rc)
                    {
                        // The buffer starts with an 8-byte header (calling method, major and minor
                        // version, DMI revision, table length), so only the table after it is
                        // copied. For example, a 1,032-byte result gives a 1,024-byte array.
                        rawSmBiosTable = new byte[len - 8];
                        Marshal.Copy(buffer + 8, rawSmBiosTable, 0, (int)len - 8);
                    }
                    // The buffer is freed and then zeroed so the finally does not free it twice.
                    // The finally still frees it if Copy throws.
                    Marshal.FreeHGlobal(buffer);
                    buffer = IntPtr.Zero;
                }
            }
            catch
            {
                rawSmBiosTable = null;
            }
            finally
            {
                try
                {
                    if (buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                        buffer = IntPtr.Zero;
                    }
                }
                catch
                {
                }
            }
            return rawSmBiosTable;
        }

        public static int GetLocationGeoID()
        {
            return GetUserGeoID(GEOCLASS_NATION);
        }

        public static string GetLocationGeoIDToString()
        {
            string geoid = string.Empty;

            try
            {
                // The catch covers a failure to load or bind the native function. An error code
                // returned by GetUserGeoID comes back as text.
                geoid = GetUserGeoID(GEOCLASS_NATION).ToString();
            }
            catch (Exception)
            {
            }
            return geoid;
        }

        public static string GetLocationFriendlyName()
        {
            return GetGeoFriendlyName(GetLocationGeoID());
        }

        private static string GetGeoFriendlyName(int geoId)
        {
            // The builder holds 128 characters, and GetGeoInfo's return value is not checked. If
            // nothing is written, the method returns an empty string.
            StringBuilder geoData = new StringBuilder(128);
            try
            {
                // The name is localized to the user's default LCID.
                int lcid = GetUserDefaultLCID();
                GetGeoInfo(geoId, GEO_FRIENDLYNAME, geoData, geoData.Capacity, lcid);
            }
            catch (Exception)
            {
            }

            return geoData.ToString();
        }
    }
}
