/*
 * Builds named telemetry events from the results of the setup flow and submits them through one
 * shared ReportMetrics reporter. GetInstance lazily creates a single instance, and the constructor
 * builds the reporter from the OOBE version that SystemInfo reports. Each Post method copies its
 * string arguments into a new dictionary under fixed field names. It then passes that dictionary,
 * with one of the event tags, to CallLogEventWaited and returns that call's boolean result. If
 * building the reporter throws, the error is only logged and the instance is kept with no
 * reporter.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.LogUtil;
using OblaVan.Shared;

namespace PririZa
{
    public class OOBEMetricsEx
    {
        /// <summary>
        /// Guards creation of the shared instance. It is static, so every thread calling
        /// GetInstance locks the same object.
        /// </summary>
        private static readonly object MLock = new object();
        /// <summary>
        /// The shared instance, null until the first GetInstance call creates it.
        /// </summary>
        private static OOBEMetricsEx mInstance = null;
        /// <summary>
        /// The reporter that ResetData and every Post method forward to. It is set only in the
        /// constructor and stays null if construction failed.
        /// </summary>
        private ReportMetrics _mMetrics;

        //Event Tags
        private readonly string _strFirstBootComplete = "FirstBootComplete";
        private readonly string _strRegistrationComplete = "RegistrationComplete";
        private readonly string _strEvritraIDComplete = "EvritraIDComplete";
        private readonly string _strDeviceActivated = "DeviceActivated";
        /// <summary>
        /// The field name and its value differ: PostOOBEPluginUpdateQl reports under the tag
        /// "OOBEAddinUpdated".
        /// </summary>
        private readonly string _strOOBEAddinUpdate = "OOBEAddinUpdated";

        /// <summary>
        /// Any exception from SystemInfo or from the ReportMetrics constructor is caught and logged
        /// here, not rethrown, so callers always get an instance.
        /// </summary>
        public OOBEMetricsEx()
        {
            try
            {
                if (_mMetrics == null)
                {
                    bool isForMF = false;
                    _mMetrics = new ReportMetrics(SystemInfo.GetInstance().OobeVersion, isForMF);
                }
            }
            catch (Exception e)
            {
                Logger.Error("OOBEMetricsEx(), exception=" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists. The
        /// inner test stops a second thread that also saw null from building another instance after
        /// the first one releases the lock.
        /// </summary>
        public static OOBEMetricsEx GetInstance()
        {
            // Support Multithreaded
            if (mInstance == null)
            {
                lock (MLock)
                {
                    if (mInstance == null)
                    {
                        mInstance = new OOBEMetricsEx();
                    }
                }
            }

            return mInstance;
        }

        /// <summary>
        /// Forwards to the reporter; what gets cleared is decided inside ReportMetrics.
        /// </summary>
        public void ResetData()
        {
            _mMetrics.ResetData();
        }

        /// <summary>
        /// Sends the first-boot event with eleven fields. Dictionary values may be null, so a null
        /// argument is sent as a null field rather than failing. The keys are fixed literals, so
        /// Add never meets a duplicate.
        /// </summary>
        public bool PostFirstBootCompleteQl(string age,
            string loginType,
            string lIDStatus,
            string registerStatus,
            string trdPartyStatus,
            string mktStatus,
            string emailStatus,
            string oobeVersion,
            string nameStatus,
            string zipCodeStatus,
            string oobeDate,
            string dataCollectionStatus)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("WindowsLoginType", loginType);
            dictionary.Add("EvritraIDStatus", lIDStatus);
            dictionary.Add("RegistrationStatus", registerStatus);
            dictionary.Add("3rdPartyStatus", trdPartyStatus);
            dictionary.Add("EvritraMktgStatus", mktStatus);
            dictionary.Add("EmailStatus", emailStatus);
            dictionary.Add("OOBEVersion", oobeVersion);
            dictionary.Add("NameStatus", nameStatus);
            dictionary.Add("ZipcodeStatus", zipCodeStatus);
            dictionary.Add("OOBEDate", oobeDate);
            dictionary.Add("DataCollectionStatus", dataCollectionStatus);

            // The caller gets CallLogEventWaited's success flag unchanged.
            return _mMetrics.CallLogEventWaited(_strFirstBootComplete, dictionary);
        }

        /// <summary>
        /// Sends the registration event with three fields: result, version and date.
        /// </summary>
        public bool PostRegistrationCompleteQl(string registrationResult, string oobeVersion, string oobeDate)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("RegistrationResult", registrationResult);
            dictionary.Add("OOBEVersion", oobeVersion);
            dictionary.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strRegistrationComplete, dictionary);
        }

        /// <summary>
        /// Has the same three-field shape as PostRegistrationCompleteQl, but the status goes under
        /// its own result key and is sent with a different event tag.
        /// </summary>
        public bool PostEvritraIDCompleteQl(string lIDStatus, string oobeVersion, string oobeDate)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("EvritraIDResult", lIDStatus);
            dictionary.Add("OOBEVersion", oobeVersion);
            dictionary.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strEvritraIDComplete, dictionary);
        }

        /// <summary>
        /// Sends the device-activation event with eight manufacturing and timing fields. The
        /// shorter overload below uses the same tag but sends only two of these fields.
        /// </summary>
        public bool PostDeviceActivedQl(string latency,
            string mfgdate, string mfgLocation, string preloadDate,
            string mfgFreeDiskSpace, string mfgSoftwarePNList,
            string oSSource, string oobeDate)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("Latency", latency);
            dictionary.Add("MfgDate", mfgdate);
            dictionary.Add("MfgLocation", mfgLocation);
            dictionary.Add("PreloadDate", preloadDate);

            dictionary.Add("MfgFreeDiskSpace", mfgFreeDiskSpace);
            dictionary.Add("MfgSoftwarePNList", mfgSoftwarePNList);
            dictionary.Add("OSSource", oSSource);
            dictionary.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strDeviceActivated, dictionary);
        }

        /// <summary>
        /// Sends the device-activation tag with only the manufacturing date and the OOBE date.
        /// </summary>
        public bool PostDeviceActivedQl(string mfgdate, string strOptInStatus, string oobeDate)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("MfgDate", mfgdate);
            dictionary.Add("OOBEDate", oobeDate);
            return _mMetrics.CallLogEventWaited(_strDeviceActivated, dictionary);
        }

        /// <summary>
        /// Combines six fields from the caller with four read from a new MetricsData, ten in all.
        /// Each key appears once, so Add cannot throw for duplicates.
        /// </summary>
        public bool PostOOBEPluginUpdateQl(string fromVersion, string lIDSend,
            string auditDate, string preloadActivationType, string pluginSource, string oobeDate)
        {
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // A fresh MetricsData supplies the latency, manufacturing date, location and preload
            // values. How it fills them is decided inside MetricsData.
            MetricsData mFirstBootData = new MetricsData();
            dictionary.Add("FromVersion", fromVersion);
            dictionary.Add("LIDSent", lIDSend);
            dictionary.Add("AuditDate", auditDate);
            dictionary.Add("PreloadActivationType", preloadActivationType);
            dictionary.Add("PluginSource", pluginSource);
            dictionary.Add("OOBEDate", oobeDate);
            dictionary.Add("Latency", mFirstBootData.Latency);
            dictionary.Add("MfgDate", mFirstBootData.MFGDate);
            dictionary.Add("MfgLocation", mFirstBootData.MfgLocation);
            dictionary.Add("PreloadDate", mFirstBootData.PreloadData);
            return _mMetrics.CallLogEventWaited(_strOOBEAddinUpdate, dictionary);
        }
    }
}
