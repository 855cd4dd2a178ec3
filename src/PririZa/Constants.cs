/*
 * Holds the fixed values for the PririZa library: product and install names, account-service
 * endpoints and request defaults, metrics endpoints with the outcome strings reported to them, and
 * registry paths and value names. Every member is a compile-time const, so its value is built into
 * each place that uses it. The three internal classes can be reached only inside this assembly.
 * RegistryConstants is public, so another assembly keeps the values it was compiled with until it
 * is rebuilt. None of these classes holds state or methods.
 */
using System;

namespace PririZa
{
    /// <summary>
    /// Product identity and install names, visible only inside this assembly.
    /// </summary>
    internal static class Constants
    {
        internal const string DefaultCompany = "Evritra";
        internal const string DefaultTitle = "Pririza plug-in";
        internal const string DefaultEXEName = "Pririza plug-in dll";
        /// <summary>
        /// Equals DefaultUpdateBaseUrl followed by "TrackedApps.xml", so moving that folder means
        /// changing both constants.
        /// </summary>
        internal const string DefaultTrackedAppUrl = "http://download.vendor.example/pccbbs/thinkvantage_en/metroapps/Metrics/TrackedApps.xml";
        /// <summary>
        /// Ends with '/', so appending DefaultUpdateXMLFile gives the full address of Update.xml
        /// without adding a separator.
        /// </summary>
        internal const string DefaultUpdateBaseUrl = "http://download.vendor.example/pccbbs/thinkvantage_en/metroapps/Metrics/";
        internal const string DefaultUpdateXMLFile = "Update.xml";
        internal const string SWWORK = "SWWork";
        internal const string InstallDir = "Pririzaplugin";
        internal const string CSUPTXT = "CSUP.TXT";
        /// <summary>
        /// A regular, not verbatim, string: the "\\" escape becomes one backslash, so the prefix is
        /// 17 characters long, and in "MicrosoftAccount\x" the part after it starts at index 17.
        /// </summary>
        internal const string LIVEACCOUNTPREFIX = "MicrosoftAccount\\";
    }

    /// <summary>
    /// Each base address below ends with '/' and no path constant starts with one, so base plus
    /// path concatenation gives a single separator.
    /// </summary>
    internal static class EvritraIDConstants
    {
        public const string DefaultProdUrl = "https://passport.vendor.example/";
        public const string CreateProdID = "interserver/accounts/1.2/user/new/alldevice";
        public const string LoginProdID = "interserver/authen/1.2/st/user/getustbypwd";

        public const string DefaultPUKIUrl = "http://rest.registration.vendor.example:8089/";
        /// <summary>
        /// This path and CreatePUKIIDV2 end with '/', unlike the login and create paths above, so
        /// anything appended to them needs no leading separator.
        /// </summary>
        public const string CreatePUKIID = "win8/proxy/lid_oobe/";
        public const string DefaultPUKIUrlV2 = "https://registration-v2.vendor.example/";
        public const string CreatePUKIIDV2 = "lps/win8/oobe/1.0/";
        /// <summary>
        /// A complete address with its own path, not a base to combine with a separate path
        /// constant.
        /// </summary>
        public const string Win10OOBEUrl = "https://account.vendor.example/lps/win10/oobe/2.0/";

        public const string DeviceIDTypeUUID = "uuid";
        public const string DeviceIDTypeMTM = "imei";
        /// <summary>
        /// Locale in language_REGION form with an underscore, not the hyphenated form that .NET
        /// culture names use.
        /// </summary>
        public const string DefaultLang = "en_US";
        /// <summary>
        /// Ends with ':', so a value appended directly forms a colon-separated tag.
        /// </summary>
        public const string DefaultSource = "windows:evritra_ecs:OobeAuthAddin:";
        /// <summary>
        /// Differs from both the "uuid" and "imei" values above.
        /// </summary>
        public const string DefaultDeviceIDType = "evritra";
        /// <summary>
        /// A one-letter string flag, not a bool; compare it as text.
        /// </summary>
        public const string DefaultAutoLogin = "n";
        public const string DefaultRealm = "YOUR_REALM";
    }

    /// <summary>
    /// Each post URL ends in a report-suite name followed by "/6", and its matching
    /// EvritraReportSuite constant repeats that name, so each pair must change together.
    /// </summary>
    internal static class MetricsConstants
    {
        public const string DefaultPostDataUrl = "https://metrics.vendor.example/b/ss/YOUR_REPORT_SUITE_PROD/6";
        //Used to confirm live data whether success send to advisor.
        public const string DefaultPostDataUrlDEV = "https://metrics.vendor.example/b/ss/YOUR_REPORT_SUITE_DEV/6";
        public const string EvritraReportSuite = "YOUR_REPORT_SUITE_PROD";
        //Used to confirm live data whether success send to advisor.
        public const string EvritraReportSuiteDEV = "YOUR_REPORT_SUITE_DEV";

        /// <summary>
        /// DefaultPostPreloadUrl2 pairs with EvritraReportPreload, whose name drops the trailing 2.
        /// </summary>
        public const string DefaultPostDataUrl2 = "https://metrics.vendor.example/b/ss/YOUR_REPORT_SUITE_PLUGINS/6";
        public const string EvritraReportSuite2 = "YOUR_REPORT_SUITE_PLUGINS";
        public const string DefaultPostPreloadUrl2 = "https://metrics.vendor.example/b/ss/YOUR_REPORT_SUITE_PRELOAD/6";
        public const string EvritraReportPreload = "YOUR_REPORT_SUITE_PRELOAD";
        public const string PageName = "AdvMetrics";
        public const string PageName2 = "OOBE";
        /// <summary>
        /// APPACTIONERROR is the APPACTIONUNINSTALL text followed by " - Error", so a prefix test
        /// on "Uninstalled" matches both; only exact comparison tells them apart.
        /// </summary>
        public const string APPACTIONCOMPLETE = "MetricsComplete";
        public const string APPACTIONUNINSTALL = "Uninstalled";
        public const string APPACTIONERROR = "Uninstalled - Error";
        /// <summary>
        /// Only SELFUPDATESUCCESS lacks the "Failed-" prefix, so a StartsWith("Failed-") test
        /// separates success from the six failure reasons below.
        /// </summary>
        public const string SELFUPDATESUCCESS = "Success";
        public const string SELFUPDATEBADCHECKSUM = "Failed-Bad checksum";
        public const string SELFUPDATEBADSIGNATURE = "Failed-Bad signature";
        public const string SELFUPDATEBADCOPY = "Failed-Copy upgrade";
        public const string SELFUPDATEBADREGUPGRADE = "Failed-Registry Key Upgrade";
        public const string SELFUPDATEBADTASKDELETE = "Failed-Task Delete";
        public const string SELFUPDATEBADTASKCREATE = "Failed-Task Create";

        /// <summary>
        /// Login kinds: "local" for a local account and "liveid" for the other kind.
        /// </summary>
        public const string OOBECOMPLETELOGINLOCAL = "local";
        public const string OOBECOMPLETELOGINLIVE = "liveid";
        /// <summary>
        /// Checkbox states, all in lower case; NOTFOUND is the two-word text "not offered".
        /// </summary>
        public const string OOBECOMPLETECHECKBOXENABLE = "enabled";
        public const string OOBECOMPLETECHECKBOXAUTOENABLE = "auto-enabled";
        public const string OOBECOMPLETECHECKBOXDISABLE = "disabled";
        public const string OOBECOMPLETECHECKBOXNOTFOUND = "not offered";
        public const string OOBECOMPLETECHECKBOXUNKNOWN = "unknown";
        /// <summary>
        /// FAILEXISTS and FAILNOTFOUND contain spaces and FAILUSSER is mostly upper case, so
        /// comparisons must match spacing and case exactly.
        /// </summary>
        public const string OOBECOMPLETESUCCESS = "success";
        public const string OOBECOMPLETESTARTER = "starter";
        public const string OOBECOMPLETEFAIL = "failure";
        public const string OOBECOMPLETEFAILTIMEOUT = "timeout";
        public const string OOBECOMPLETEFAILEXISTS = "already exists";
        public const string OOBECOMPLETEFAILUSSER = "USS Error";
        public const string OOBECOMPLETEFAILNOTFOUND = "server not found";
        public const string OOBECOMPLETEFAILGOVERNMENT = "gov";
        /// <summary>
        /// OOBECOMPLETENONE and OOBECOMPLETEUNKNOWN below both hold "NA-unknown", so a received
        /// value cannot tell them apart. The four NA- constants have only three distinct values.
        /// </summary>
        public const string OOBECOMPLETENONE = "NA-unknown";
        /// <summary>
        /// These two repeat CHECKBOXDISABLE and CHECKBOXNOTFOUND with "NA-" in front, for example
        /// "disabled" becomes "NA-disabled".
        /// </summary>
        public const string OOBECOMPLETENONEDISABLED = "NA-disabled";
        public const string OOBECOMPLETENONENOTFOUND = "NA-not offered";
        public const string OOBECOMPLETEUNKNOWN = "NA-unknown";

        /// <summary>
        /// "invalid" is a prefix of "invalidemail", so StartsWith("invalid") matches both format
        /// results.
        /// </summary>
        public const string OOBECOMPLETEEMPTY = "empty";
        public const string OOBECOMPLETEFORMATVALID = "valid";
        public const string OOBECOMPLETEFORMATINVALID = "invalid";
        public const string OOBECOMPLETEFORMATINVALIDEMAIL = "invalidemail";
        /// <summary>
        /// Results are strings with a third "queue" state, so bool.Parse would throw
        /// FormatException on that value.
        /// </summary>
        public const string OOBECOMPLETERESULTTRUE = "true";
        public const string OOBECOMPLETERESULTFALSE = "false";
        public const string OOBECOMPLETERESULTQUEUE = "queue";

        public const string OOBEVERSIONDOWNLOADLEVEL = "downlevel";
        public const string OOBEVERSIONNEVERSIONINSTALLED = "neverinstalled";
        /// <summary>
        /// OOBEISUPDRAGE and OOBEPRELOADTYPEUPGRADE both hold "upgrade"; the value alone does not
        /// show which group it came from.
        /// </summary>
        public const string OOBEISFIRSTINSTALL = "firstinstall";
        public const string OOBEISUPDRAGE = "upgrade";
        public const string OOBEPRELOADTYPESHRINKWRAP = "shrinkwrap";
        public const string OOBEPRELOADTYPEUPGRADE = "upgrade";
        public const string OOBEPRELOADTYPEPRELOAD = "preload";

        /// <summary>
        /// OOBELIDSENDSTARTER holds the same "starter" text as OOBECOMPLETESTARTER.
        /// </summary>
        public const string OOBELIDSENDYES = "yes";
        public const string OOBELIDSENDNO = "no";
        public const string OOBELIDSENDRESEND = "resend";
        public const string OOBELIDSENDSTARTER = "starter";
    }

    /// <summary>
    /// Registry Constanst used for reading / writing of registry values
    /// </summary>
    public static class RegistryConstants
    {
        #region OOBELib--The constant values initialized in OOBELib
        /// <summary>
        /// The only numeric constant in the file; every other member is a string.
        /// </summary>
        public const int REGISTRYCHUNKSIZE = 131068;
        /// <summary>
        /// This is the registry parent node for imcontroller.
        /// </summary>
        public const string REGISTRYPATHPARENTIMC = @"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin";

        /// <summary>
        /// This is the registry parent node for VantageService.
        /// </summary>
        public const string REGISTRYPATHPARENTVSC = @"SOFTWARE\Evritra\VantageService\AddinData\OblaVan";
        /// <summary>
        /// This is the registry parent node for OOBE version.
        /// </summary>
        public const string REGISTRYPATHOOBEVERSION = @"SOFTWARE\Evritra\OOBE";
        /// <summary>
        /// This is the registry parent node.
        /// </summary>
        public const string REGISTRYPATHPARENT = @"SOFTWARE\Evritra";
        /// <summary>
        /// This is the registry main node.
        /// </summary>
        public const string REGISTRYPATHMAIN = @"OOBEPluginInfo";
        /// <summary>
        /// This is the sysinfo node.
        /// </summary>
        public const string REGISTRYPATHSYSINFO = @"SysInfo";
        /// <summary>
        /// This is the toProcess node.
        /// </summary>
        public const string REGISTRYPATHTOPROCESS = @"ToProcess";
        /// <summary>
        /// This is the toSend node.
        /// </summary>
        public const string REGISTRYPATHTOSEND = @"ToSend";
        /// <summary>
        /// This is the toSend v2 node.
        /// </summary>
        public const string REGISTRYPATHTOSEND2 = @"ToSendv2";
        /// <summary>
        /// This is the sent node.
        /// </summary>
        public const string REGISTRYPATHSENT = @"Sent";

        /// <summary>
        /// Contains no backslash, so it names one entry, not a path below ToSendv2.
        /// </summary>
        public const string REGISTRYPATHTOSEND2URL = @"ToSendv2-URL";
        /// <summary>
        /// This is the Mfg Email and FullName registry node
        /// </summary>
        public const string REGISTRYPATHMCAFEE = @"SOFTWARE\PartnerShared\Evritra\registration";
        /// <summary>
        /// This is the mfg email node.
        /// </summary>
        public const string REGISTRYPATHMCAFEEEMAIL = @"Email";
        /// <summary>
        /// This is the mfg fullname node.
        /// </summary>
        public const string REGISTRYPATHMCAFEEFULLNAME = @"FullName";
        /// <summary>
        /// This is the IsAlreadySendData of PartnerShared flag node.
        /// </summary>
        public const string REGISTRYPATHMCAFEEISALREADYSENDDATA = @"IsAlreadySendData";
        /// <summary>
        /// This is the fourth checkbox node
        /// </summary>
        public const string REGISTRYPATHFOURTHCHECKBOX = @"SOFTWARE\Evritra\AnonymousMetrics";

        /// <summary>
        /// No path here starts with a hive, so the hive is chosen wherever a key is opened. The
        /// names from here on have no backslash except the Uninstall, WinLogon and IdentityCRL
        /// paths.
        /// </summary>
        public const string REGISTRYKEYCOMPLETED = @"OOBEComplete";
        public const string REGISTRYKEYFOURTHVALUE = @"Enabled";
        public const string REGISTRYKEYFOURTHSTRINGSVALUE = @"OOBEStatus";

        public const string REGISTRYKEYMODEL = @"MTM";
        public const string REGISTRYKEYSERIAL = @"Serial";
        public const string REGISTRYKEYBRAND = @"Brand";
        public const string REGISTRYKEYSUBBRAND = @"Subbrand";
        public const string REGISTRYKEYFAMILY = @"Family";

        /// <summary>
        /// The Wow6432Node path is the 32-bit registry view on 64-bit Windows; reading only one of
        /// the two paths misses entries registered in the other view.
        /// </summary>
        public const string REGISTRYKEYUNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string REGISTRYKEYUNINSTALL32 = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        public const string REGISTRYKEYDISPLAYNAME = @"DisplayName";
        public const string REGISTRYKEYPARENTNAME = @"ParentDisplayName";
        public const string REGISTRYKEYDISPLAYICO = @"DisplayIcon";
        public const string REGISTRYKEYDISPLAYVER = @"DisplayVersion";
        public const string REGISTRYKEYPUBLISHER = @"Publisher";
        /// <summary>
        /// Registry names compare without regard to case, so the lower-case 's' does not affect
        /// lookups.
        /// </summary>
        public const string REGISTRYKEYUNINSTALLSTRING = @"Uninstallstring";

        //Email activate registry key
        public const string REGISTRYKEYISDELETEREGISTER = @"IsDeleteRegister";
        public const string REGISTRYKEYREGISTRYEXISTTIME = @"RegisterExistTime";

        /// <summary>
        /// Version and OOBEVersion are separate value names; REGISTRYPATHOOBEVERSION above is a key
        /// path, not a value name.
        /// </summary>
        public const string REGISTRYKEYVERSION = @"Version";
        public const string REGISTRYKEYOOBEVERSION = @"OOBEVersion";
        /// <summary>
        /// REGISTRYKEYSYSTEMID and REGISTRYKEYSYSTEMIDNAME below both hold "SystemID", so under a
        /// given key either constant reads the same value.
        /// </summary>
        public const string REGISTRYKEYVISITORID = @"VisitorID";
        public const string REGISTRYKEYSYSTEMID = @"SystemID";
        public const string REGISTRYKEYPOSTURL = @"PostDataURL";
        public const string REGISTRYKEYPOSTDATA = @"PostData";
        public const string REGISTRYKEYTRACKEDURL = @"DownloadTracked";
        public const string REGISTRYKEYREPORTSUITE = @"EvritraReportSuite";
        public const string REGISTRYKEYPAGENAME = @"PageName";
        public const string REGISTRYKEYUPDATEURL = @"UpdateBaseURL";
        public const string REGISTRYKEYUPDATEXML = @"UpdateXMLFile";
        public const string REGISTRYKEYDEBUG = @"Debug";

        public const string REGISTRYKEYISALREADYRUNTODAY = @"IsAlreadyRunToday";
        public const string REGISTRYKEYMACHINEINFOPART = @"MFGPART";
        public const string REGISTRYKEYMACHINEINFOANDITDATE = @"AuditDate";
        public const string REGISTRYKEYMACHINEINFOMFGLOC = @"MFGLOC";
        public const string REGISTRYKEYMACHINEINFOMFGDATE = @"MFGDATE";
        public const string REGISTRYKEYMACHINEINFOCSUP = @"CSUP";
        public const string REGISTRYKEYMACHINEINFOPFS = @"PFS";
        public const string REGISTRYKEYMACHINEINFOPBRRF = @"PBRRF";
        public const string REGISTRYKEYMACHINEINFOPBRRT = @"PBRRT";

        /// <summary>
        /// "MFGApps" is a prefix of "MFGAppsOld", so enumerated names must be matched exactly to
        /// keep the two apart.
        /// </summary>
        public const string REGISTRYKEYTRACKEDAPPS = @"TrackedApps";
        public const string REGISTRYKEYMFGAPPS = @"MFGApps";
        public const string REGISTRYKEYMFGAPPSOLD = @"MFGAppsOld";
        public const string REGISTRYKEYMILESTONEAPPLIST = @"AppList_Day";
        //Manufacture date of the PC, used in (dateinstalled - manufacturedate)
        public const string REGISTRYKEYLASTRUN = @"LastRun";
        /// <summary>
        /// Differs from the "MFGDATE" value of REGISTRYKEYMACHINEINFOMFGDATE only in letter case,
        /// so both name the same value when read under the same key.
        /// </summary>
        public const string REGISTRYKEYMFGDATE = @"MFGDate";
        public const string REGISTRYKEYFIRSTBOOT = @"FirstBoot";
        public const string REGISTRYKEYLASTMILESTONE = @"LastMilestone";

        /// <summary>
        /// The four checkbox names share the "UserChoice_Checkbox" prefix and differ only in their
        /// suffix.
        /// </summary>
        public const string REGISTRYKEYOOBECHECKBOXTelemetry = @"UserChoice_CheckboxDataCollection";
        public const string REGISTRYKEYOOBECHECKBOXLID = @"UserChoice_CheckboxLID";
        public const string REGISTRYKEYOOBECHECKBOXMkOpt = @"UserChoice_CheckboxMarkOpt";
        public const string REGISTRYKEYOOBECHECKBOXProtectStuff = @"UserChoice_CheckboxProtectStuff";

        
        public const string REGISTRYKEYOOBEADDINUPDATED = @"DoneOOBEAddinUpdated";
        public const string REGISTRYKEYOOBEDAYONE = @"Day1DeviceActivated";
        public const string REGISTRYKEYOOBENEWDAYONE = @"UpdateDay1DeviceActived";
        public const string REGISTRYKEYOOBEPROCESSED = @"OOBEProcessed";
        public const string REGISTRYKEYOOBEISSENDBLOB = @"IsAlreadySendBlob";
        /// <summary>
        /// "EvritraID" is also the prefix of EvritraIDStatus, EvritraIDResult, EvritraIDURL and
        /// other names here, so names must be matched exactly.
        /// </summary>
        public const string REGISTRYKEYOOBEEMAIL = @"EvritraID";
        public const string REGISTRYKEYOOBESTARTEREMAIL = @"StarterAccount";
        public const string REGISTRYKEYOOBEEMAILACTION = @"EvritraIDStatus";
        public const string REGISTRYKEYOOBEEMAILRESULT = @"EvritraIDResult";
        public const string REGISTRYKEYOOBEEMAILCONTACTONCE = @"LIDConnect";//connect to liduap once
        public const string REGISTRYKEYOOBERESEND = @"OOBEResend";
        public const string REGISTRYKEYOOBEFROMVERSION = @"FromVersion";
        public const string REGISTRYKEYLENOVOIDCOMPLETE = @"DoneEvritraIDComplete";
        public const string REGISTRYKEYLIVEIDTOPROCESS = @"LiveIDToProcess";
        public const string REGISTRYKEYLIVEIDCOMPLETE = @"LiveIDComplete";
        public const string REGISTRYKEYREGISTRATIONCOMPLETE = @"DoneRegistrationComplete";
        public const string REGISTRYKEYSYSTEMIDNAME = @"SystemID";
        public const string REGISTRYKEYLIDRESPONSE = @"CreateLIDResponse";
        public const string REGISTRYKEYDEVICE = @"RegistrationDevice";
        public const string REGISTRYKEYMARKETRESPONSE = @"MarketOptResponse";
        public const string REGISTRYKEYMARKETPROCESSRESULT = @"MarketOptProcessResult";
        public const string REGISTRYKEYMARKETPROCESSSTATUS = @"MarketOptProcessStatus";
        public const string REGISTRYKEYMARKETEMAIL = @"MarketOptEmail";
        public const string REGISTRYKEYINOOBEFULLNAME = @"InOOBEFullName";

        /// <summary>
        /// Starts with "Software" rather than "SOFTWARE"; key names ignore case, so it opens the
        /// same path either way.
        /// </summary>
        public const string REGISTRYKEYLOGONSESSION = @"Software\Microsoft\Windows NT\CurrentVersion\WinLogon";
        public const string REGISTRYKEYLOGGEDONUSER = @"DefaultUserName";
        /// <summary>
        /// A full key path despite the REGISTRYKEY prefix; the two names after it are plain value
        /// names.
        /// </summary>
        public const string REGISTRYKEYLIVEEMAIL = @"SOFTWARE\Microsoft\IdentityCRL\UserExtendedProperties";
        public const string REGISTRYKEYLOCALACCOUNT = @"IsLocalAccount";
        public const string REGISTRYKEYLIVEIDEMAIL = @"LiveIDEmail";

        public const string REGISTRYKEYLENOVOIDPROD = @"EvritraIDURL";
        public const string REGISTRYKEYLENOVOIDPRODCREATE = @"EvritraIDCreate";
        public const string REGISTRYKEYLENOVOIDPRODLOGIN = @"EvritraIDLogin";

        public const string REGISTRYKEYLENOVOIDPUKI = @"EvritraIDPUKIURL";
        public const string REGISTRYKEYLENOVOIDPUKICREATE = @"EvritraIDPUKICreate";
        /// <summary>
        /// The _V2 names are the first-version names with a "_V2" suffix, so stripping that suffix
        /// would merge each pair.
        /// </summary>
        public const string REGISTRYKEYLENOVOIDPUKIV2 = @"EvritraIDPUKIURL_V2";
        public const string REGISTRYKEYLENOVOIDPUKICREATEV2 = @"EvritraIDPUKICreate_V2";
        public const string REGISTRYKEYLENOVOIDREALM = @"EvritraIDRealm";
        #endregion

        /// <summary>
        ///0825 Add resend XML Machine info name key
        /// </summary>
        public const string REGISTRYPATHMACHINEINFO = @"SOFTWARE\Evritra\MachineInfo";
        /// <summary>
        /// The first two names share the "SuccessTo" prefix, and the first and third share
        /// "ToLIDUAP"; each is a distinct value name.
        /// </summary>
        public const string REGISTRYKEYXMLTOLIDUAPSUCCESS = @"SuccessToLIDUAP";
        public const string REGISTRYKEYXMLTOCOMPANIONSUCCESS = @"SuccessToCompanion";
        public const string REGISTRYKEYXMLTOLIDUAPFILE = @"XmlFileToLIDUAP";

        /// <summary>
        ///0826 Refactor LIDUAP dll
        /// </summary>
        public const string REGISTRYKEYOOBEFIRSTLAUNCH = @"AddinFirstLaunch";
    
    }
}
