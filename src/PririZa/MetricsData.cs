/*
 * Collects manufacturing metrics from the machine-info registry area: the OOBE date from
 * DateCheck, preload and manufacturing dates converted from MM-dd-yyyy to yyyy-MM-dd, the day gap
 * between OOBE and manufacture, and the location. OOBEDate must be set before InitDevicesMerics
 * runs, because that method parses it.
 */
using System;
using System.Globalization;

namespace PririZa
{
    class MetricsData
    {
        public string PreloadData;
        public string MFGDate;
        public string Latency;
        public string OOBEDate;
        public string MfgLocation;

        public MetricsData()
        {
            DateCheck datecheck = new DateCheck();
            OOBEDate = datecheck.GetOOBEDate();
            InitDevicesMerics();
            MfgLocation = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGLOC");
        }

        private void InitDevicesMerics()
        {
            string strDate = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGDATE");
            string strPreloads = RegistryAccessEx.ReadRegistryFromMachineInfo("CSUP");
            // Both strings are required; otherwise PreloadData, MFGDate and Latency stay null.
            if (!String.IsNullOrEmpty(strPreloads) && !String.IsNullOrEmpty(strDate))
            {
                try
                {
                    DateTime datepreloads = DateTime.ParseExact(strPreloads, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                    DateTime datemfg = DateTime.ParseExact(strDate, "MM-dd-yyyy", CultureInfo.InvariantCulture);
                    PreloadData = datepreloads.ToString("yyyy-MM-dd");
                    MFGDate = datemfg.ToString("yyyy-MM-dd");
                    DateTime dateOOBE = DateTime.ParseExact(OOBEDate, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    // Math.Abs makes the gap independent of direction: an OOBE date 15 days before
                    // manufacture still gives "15".
                    int latency = Math.Abs((dateOOBE - datemfg).Days);
                    Latency = latency.ToString();
                }
                catch (Exception)
                {
                    // Any parse failure, including an OOBEDate not in yyyy-MM-dd, empties only
                    // Latency; dates already converted keep their values.
                    Latency = string.Empty;
                }
            }

        }
    }
}
