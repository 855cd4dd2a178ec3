/*
 * Gathers the user's OOBE checkbox choices from registry values or from XML files in the OOBE Info
 * folder, and exposes them both as raw strings and as OOBEXmlResult states. The constructor sets
 * defaults and, unless this is a first launch without userchoices.xml, starts Init. Every choice
 * getter blocks on Init's background task. When reload is requested, LoadOOBEXml merges
 * userchoices.xml with oobe.xml, or falls back to userchoices.xml alone. It remaps two checkboxes
 * for older layouts, converts the strings to states and writes them back to the registry. The
 * class also reads blob files and stores caller-supplied status values.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Xml;
using Shared = OblaVan.Shared;

namespace PririZa
{
    /// <summary>
    /// The data and info written by OOBE's JS code
    /// </summary>
    public class OOBEInfo
    {
        #region Public property
        /// <summary>
        /// SetOOBEXMlValues maps strings to these states, ignoring case: "true" gives Checked,
        /// "false" Unchecked, "not offered" NotFound, and anything else Unknown.
        /// </summary>
        public enum OOBEXmlResult
        {
            Checked = 0,
            Unchecked = 1,
            NotFound = 2,
            Unknown = 3
        }
        #endregion
        /// <summary>
        /// Static, and overwritten by every constructor, so the most recently built instance
        /// decides the file paths for all instances and for the static UserChoicesXMLFile.
        /// </summary>
        private static bool mIsDebug = false;
        /// <summary>
        /// Static and only ever set to true, so once one constructor detects the case it holds for
        /// the rest of the process.
        /// </summary>
        private static bool _is32BitRunOnArm64 = false;

        /// <summary>
        /// True if re-Initialize all info from Registry and File, when the valus are empty.
        /// </summary>
        private readonly bool _mReloadIfEmpty;
        /// <summary>
        /// These states are derived from the raw string fields by SetOOBEXMlValues and stay Unknown
        /// until that runs.
        /// </summary>
        private OOBEXmlResult _mUserChoiceCheckboxLID = OOBEXmlResult.Unknown;
        private OOBEXmlResult _mUserChoiceCheckboxMarketOpt = OOBEXmlResult.Unknown;
        private OOBEXmlResult _mUserChoiceCheckboxProtect = OOBEXmlResult.Unknown;
        private OOBEXmlResult _mUserChoiceCheckboxTelemetry = OOBEXmlResult.Unknown;

        /// <summary>
        /// Holds parsed userchoices.xml only while a load runs; both loaders reset it to null
        /// afterwards.
        /// </summary>
        private XmlDocument _xmlChoices = null;

        /// <summary>
        /// Assigned only by Init. Getters call Wait on it, so they need Init to have started and
        /// then block until it finishes.
        /// </summary>
        private Task<bool> _initOobeInfoTask;

        /// <summary>
        /// Starts as "W10_WW_1.0" and changes to "W10_WW_1.1" only when LoadOOBEXml detects the
        /// older file layout.
        /// </summary>
        private string _oobePageVersion;

        #region Public property
        /// <summary>
        /// Compares with "true", ignoring case. Any exception, including one from the wait, gives
        /// false, whereas the UserChoice_Checkbox_* getters let exceptions through.
        /// </summary>
        public bool IsChecked_UserChoice_CheckboxLID
        {
            get
            {
                try
                {
                    _initOobeInfoTask.Wait();
                    return (0 == String.Compare("true", _userChoiceCheckboxLIDValue, true, CultureInfo.InvariantCulture));
                }
                catch { return false; }
            }
        }
        public bool IsChecked_UserChoice_CheckboxMkOpt
        {
            get
            {
                try
                {
                    _initOobeInfoTask.Wait();
                    return (0 == String.Compare("true", _userChoiceCheckboxMarketOptValue, true, CultureInfo.InvariantCulture));
                }
                catch { return false; }
            }
        }
        public bool IsChecked_UserChoice_ProtectStuff
        {
            get
            {
                try
                {
                    _initOobeInfoTask.Wait();
                    return (0 == String.Compare("true", _userChoiceCheckboxProtectStuffValue, true, CultureInfo.InvariantCulture));
                }
                catch { return false; }
            }
        }
        public OOBEXmlResult UserChoice_Checkbox_LID
        {
            get
            {
                // Blocks the caller until the init task completes. The private setter does not
                // wait, so code running inside that task can assign it.
                _initOobeInfoTask.Wait();
                return _mUserChoiceCheckboxLID;
            }
            private set
            {
                _mUserChoiceCheckboxLID = value;
            }
        }
        public OOBEXmlResult UserChoice_Checkbox_MarketOpt
        {
            get
            {
                _initOobeInfoTask.Wait();
                return _mUserChoiceCheckboxMarketOpt;
            }
            private set
            {
                _mUserChoiceCheckboxMarketOpt = value;
            }
        }
        public OOBEXmlResult UserChoice_Checkbox_Protect
        {
            get
            {
                _initOobeInfoTask.Wait();
                return _mUserChoiceCheckboxProtect;
            }
            private set
            {
                _mUserChoiceCheckboxProtect = value;
            }
        }
        public OOBEXmlResult UserChoice_Checkbox_Telemetry
        {
            get
            {
                _initOobeInfoTask.Wait();
                return _mUserChoiceCheckboxTelemetry;
            }
            private set
            {
                _mUserChoiceCheckboxTelemetry = value;
            }
        }

        public string UserOOBEXmlFile
        {
            get
            {
                try
                {
                    if (mIsDebug)
                    {
                        return "C:\\info\\oobe.xml";
                    }
                    else
                    {
                        // In debug mode the path is fixed; otherwise it is the Windows folder,
                        // then System32 or Sysnative, then OOBE\Info. If building the path throws,
                        // a hard-coded C:\Windows path with the same folder name is used. The two
                        // blob paths below follow the same pattern.
                        return Path.Combine(Path.Combine(Shared.CurrentUserDirectory.GetWindowsDir, System32FolderName, "OOBE", "Info"), "oobe.xml");
                    }
                }
                catch
                {
                    return "C:\\Windows\\" + System32FolderName + "\\OOBE\\Info\\oobe.xml";
                }
            }
        }

        public string UserDataBlobFile
        {
            get
            {
                try
                {
                    if (mIsDebug)
                    {
                        return "C:\\info\\userdata.blob";
                    }
                    else
                    {
                        return Path.Combine(Path.Combine(Shared.CurrentUserDirectory.GetWindowsDir, System32FolderName, "OOBE", "Info"), "userdata.blob");
                    }
                }
                catch
                {
                    return "C:\\Windows\\" + System32FolderName + "\\OOBE\\Info\\userdata.blob";
                }
            }
        }

        public string SessionKeyBlobFile
        {
            get
            {
                try
                {
                    if (mIsDebug)
                    {
                        return "C:\\info\\sessionkey.blob";
                    }
                    else
                    {
                        return Path.Combine(Path.Combine(Shared.CurrentUserDirectory.GetWindowsDir, System32FolderName, "OOBE", "Info"), "sessionkey.blob");
                    }
                }
                catch
                {
                    return "C:\\Windows\\" + System32FolderName + "\\OOBE\\Info\\sessionkey.blob";
                }
            }
        }

        public static string System32FolderName
        {
            get
            {
                // A 32-bit process on 64-bit Windows has System32 redirected, and the Sysnative
                // alias reaches the native folder. Sysnative is chosen only after the constructor
                // found a 32-bit process on an ARM64 host.
                return (_is32BitRunOnArm64 ? "Sysnative" : "System32");
            }
        }

        public static string UserChoicesXMLFile
        {
            get
            {
                try
                {
                    if (mIsDebug)
                    {
                        return "C:\\info\\userchoices.xml";
                    }
                    else
                    {
                        // Static, so it can be read before any instance exists, but it still
                        // depends on the debug flag set by the last constructor.
                        return Path.Combine(Path.Combine(Shared.CurrentUserDirectory.GetWindowsDir, System32FolderName, "OOBE", "Info"), "userchoices.xml");
                    }
                }
                catch
                {
                    return "C:\\Windows\\" + System32FolderName + "\\OOBE\\Info\\userchoices.xml";
                }
            }
        }
        #endregion

        /// <summary>
        /// Windows API that reports the process's machine type and the native machine type of the
        /// host.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool IsWow64Process2(IntPtr process, out ushort processMachine, out ushort nativeMachine);

        #region constructure
        public OOBEInfo(bool reloadIfEmpty = false, bool bDebugOOOBEFile = false)
        {
            // Both static flags must be set before any path property is read, because
            // UserChoicesXMLExists below depends on them.
            mIsDebug = bDebugOOOBEFile;
            _mReloadIfEmpty = reloadIfEmpty;
            _xmlChoices = null;
            #region Checking run at 32bits on arm64...
            if (Environment.Is64BitProcess == false)
            {
                // Only a 32-bit process runs the check; a 64-bit process always uses System32.
                if (IsArm64())
                {
                    _is32BitRunOnArm64 = true;
                }
            }
            #endregion

            #region Default values
            // Every raw value starts as "unknown" and every state as Unknown. These are what
            // remain if Init never runs or loads nothing.
            _userChoiceCheckboxLIDValue = "unknown";
            UserChoice_Checkbox_LID = OOBEXmlResult.Unknown;
            _userChoiceCheckboxMarketOptValue = "unknown";
            UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unknown;
            _userChoiceCheckboxProtectStuffValue = "unknown";
            UserChoice_Checkbox_Protect = OOBEXmlResult.Unknown;
            _userChoiceCheckboxTelemetryValue = "unknown";
            UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unknown;
            _oobePageVersion = "W10_WW_1.0";
            _emailAction = null;
            _emailResult = null;
            #endregion

            // On a first launch with no userchoices.xml the constructor returns without calling
            // Init, so the init task stays null and all defaults remain.
            if (RegistryAccessEx.IsFirstLaunch())
            {
                if (!UserChoicesXMLExists())
                    return;
            }
            
            Init();
        }
        public static bool IsArm64()
        {
            IsWow64Process2(Process.GetCurrentProcess().Handle, out ushort processMachine, out ushort nativeMachine);
            // True when the reported native machine value equals 0xAA64; the processMachine output
            // is not used.
            return nativeMachine == 0xAA64;
        }

        public static bool UserChoicesXMLExists()
        {
            return File.Exists(UserChoicesXMLFile);
        }

        public static string GetMetrics_Checkbox_Result(OOBEXmlResult checkbox)
        {
            // Produces the metric strings; for example Checked gives "enabled" and NotFound gives
            // "not offered", while Unknown and any other value give "unknown".
            switch (checkbox)
            {
                case OOBEXmlResult.Checked:
                    return "enabled";
                case OOBEXmlResult.Unchecked:
                    return "disabled";
                case OOBEXmlResult.NotFound:
                    return "not offered";
                default:
                    return "unknown";
            }
        }
        /// <summary>
        /// Raw checkbox strings: "unknown" by default, "not offered" when a load finds no node, and
        /// otherwise the text read from XML or the registry.
        /// </summary>
        private string _userChoiceCheckboxLIDValue;
        private string _userChoiceCheckboxMarketOptValue;
        private string _userChoiceCheckboxProtectStuffValue;
        private string _userChoiceCheckboxTelemetryValue;
        #endregion

        private string _emailAction;
        private string _emailResult;
        /// <summary>
        /// Save StartOOBE() paramater value to Read it for OOBETask code
        /// </summary>
        public bool SetOOBEHasBeenProcessed(string evritraID_email_action = null, string evritraID_email_result = null)
        {
            bool result = false;

            // Does nothing without an action. A result is stored only together with an action. The
            // fields are set even if the registry write throws, but then false is returned.
            if (evritraID_email_action != null)
            {
                _emailAction = evritraID_email_action;
                try
                {
                    RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDStatus", _emailAction);
                    if (evritraID_email_result != null)
                    {
                        _emailResult = evritraID_email_result;
                        RegistryAccessEx.SetRegistryValueInOOBE("EvritraIDResult", _emailResult);
                    }
                    result = true;
                }
                catch (Exception ex)
                {
                }
            }
            return result;
        }

        public string GetUserChoice_checkboxLID_value()
        {
            _initOobeInfoTask.Wait();
            return _userChoiceCheckboxLIDValue;
        }

        /// <summary>
        /// Initialize all info from Registry and oobe info xml file.
        /// </summary>
        public async Task<bool> Init()
        {
            #region Init task
            // The task is stored in the field before it is awaited, so getters on other threads
            // can block on it. Calling Init again replaces the task that getters wait on.
            _initOobeInfoTask = Task.Run<bool>(() =>
            {
                bool task_result = false;
                if (_mReloadIfEmpty)
                {
                    // if NOT existed in registry, try to load data again.
                    task_result = LoadOOBEXml();
                }
                else
                {
                    // Registry path: the four values are copied only when all four exist,
                    // otherwise the defaults stay. task_result stays false on this path even when
                    // values were found.
                    string userChoice_CheckboxLID = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxLID");
                    string userChoice_CheckboxMarkOpt = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxMarkOpt");
                    string userChoice_CheckboxProtectStuff = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxProtectStuff");
                    string userChoice_CheckboxTelemetry = RegistryAccessEx.ReadRegistryValueFromOOBE("UserChoice_CheckboxDataCollection");
                    if (userChoice_CheckboxLID != null && userChoice_CheckboxMarkOpt != null && userChoice_CheckboxProtectStuff != null && userChoice_CheckboxTelemetry != null)
                    {
                        if (userChoice_CheckboxLID != null)
                        {
                            _userChoiceCheckboxLIDValue = userChoice_CheckboxLID;
                        }
                        if (userChoice_CheckboxMarkOpt != null)
                        {
                            _userChoiceCheckboxMarketOptValue = userChoice_CheckboxMarkOpt;
                        }
                        if (userChoice_CheckboxProtectStuff != null)
                        {
                            _userChoiceCheckboxProtectStuffValue = userChoice_CheckboxProtectStuff;
                        }
                        if (userChoice_CheckboxTelemetry != null)
                        {
                            _userChoiceCheckboxTelemetryValue = userChoice_CheckboxTelemetry;
                        }
                    }
                }
                return task_result;
            });
            #endregion
            return await _initOobeInfoTask;
        }

        public bool OOBInfoXmlFileExists()
        {
            return File.Exists(UserOOBEXmlFile);
        }

        public byte[] ReadUserDataBlob()
        {
            return ReadBlobData(UserDataBlobFile);
        }

        public byte[] ReadSessionKeyBlob()
        {
            return ReadBlobData(SessionKeyBlobFile);
        }

        public string GetOOBEPageVersion()
        {
            return _oobePageVersion;
        }

        public string GetPostDataInReg()
        {
            string strPostData = null;
            try
            {
                string regValue = RegistryAccessEx.ReadRegistryValueFromOOBE("PostData");
                // Returns null both when the value is missing and when reading throws.
                if (regValue != null)
                {
                    strPostData = regValue;
                }
            }
            catch { strPostData = null; }
            return strPostData;
        }
        #region private functions

        /// <summary>
        /// The state is read from the field, not from the UserChoice_Checkbox_Telemetry getter,
        /// because this runs inside the init task and that getter waits on the same task. The
        /// fourth value goes through a separate call that receives the raw string and its metric
        /// string. A failure there is only logged and does not change the result.
        /// </summary>
        private bool WriteRegistryKeys()
        {
            bool result = true;
            result &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxLID", _userChoiceCheckboxLIDValue);
            result &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxMarkOpt", _userChoiceCheckboxMarketOptValue);
            result &= RegistryAccessEx.SetRegistryValueInOOBENoReWrite("UserChoice_CheckboxProtectStuff", _userChoiceCheckboxProtectStuffValue);
            string strCollectData = GetMetrics_Checkbox_Result(_mUserChoiceCheckboxTelemetry);
            bool resultCollectDataWrite = RegistryAccessEx.SetThefourthValueToHKLM(_userChoiceCheckboxTelemetryValue, strCollectData);
            if (resultCollectDataWrite == false)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Info("the registry CollectData write to AnonymousMetrics failed...");
            }

            return result;
        }

        /// <summary>
        /// Returns the bytes of a temporary copy of the file, or null when the file is missing or
        /// any step throws; errors are logged.
        /// </summary>
        private byte[] ReadBlobData(string filename)
        {
            byte[] ret = null;
            string strTempFile = null;
            try
            {
                if (File.Exists(filename))
                {
                    // GetTempFileName creates an empty file, so Copy must be allowed to overwrite.
                    // The name is known before the copy, so the finally block deletes it even if
                    // the copy fails.
                    strTempFile = Path.GetTempFileName();
                    File.Copy(filename, strTempFile, true);
                    ret = File.ReadAllBytes(strTempFile);
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Evritra.VantageService.Utilities.LogUtil.Logger.Info("Success to read blob data. file name=" + filename.ToString());
                }
            }
            catch (Exception ex)
            {
                Evritra.VantageService.Utilities.LogUtil.Logger.Error("ReadBlobData, " + ex.Message.ToString());
            }
            finally
            {
                try
                {
                    if (strTempFile != null)
                    {
                        File.Delete(strTempFile);
                    }
                }
                catch { }
            }
            return ret;
        }

        private bool LoadOOBEXml()
        {
            bool result = false;
            try
            {
                // The merged path needs both files. Otherwise only userchoices.xml is read, and if
                // that file is also missing the values stay "unknown".
                if (OOBInfoXmlFileExists() && UserChoicesXMLExists())
                {
                    _xmlChoices = new XmlDocument();
                    using (XmlTextReader readerChoices = new XmlTextReader(UserChoicesXMLFile))
                    {
                        // With no resolver, external resources referenced by the XML are not
                        // fetched while loading.
                        readerChoices.XmlResolver = null;
                        _xmlChoices.Load(readerChoices);
                    }
                    XmlDocument xmlInfo = new XmlDocument();
                    using (XmlTextReader readerInfo = new XmlTextReader(UserOOBEXmlFile))
                    {
                        readerInfo.XmlResolver = null;
                        xmlInfo.Load(readerInfo);
                    }

                    // Pre-setting "not offered" makes a checkbox absent from both files map to
                    // NotFound.
                    _userChoiceCheckboxLIDValue = "not offered";
                    _userChoiceCheckboxMarketOptValue = "not offered";
                    _userChoiceCheckboxProtectStuffValue = "not offered";
                    _userChoiceCheckboxTelemetryValue = "not offered";
                    // result becomes true when any checkbox got a value. AnalyzeXmlValue may route
                    // a value to a different field than the one passed by ref, based on the
                    // element's name attribute.
                    result |= AnalyzeXmlValue(xmlInfo, "/FirstExperience/oobe/oem/registration/customerinfo", _xmlChoices, "/oobe/oemdata/customerinfo/value", ref _userChoiceCheckboxLIDValue);
                    result |= AnalyzeXmlValue(xmlInfo, "/FirstExperience/oobe/oem/registration/checkbox1", _xmlChoices, "/oobe/oemdata/checkbox1/value", ref _userChoiceCheckboxMarketOptValue);
                    result |= AnalyzeXmlValue(xmlInfo, "/FirstExperience/oobe/oem/registration/checkbox2", _xmlChoices, "/oobe/oemdata/checkbox2/value", ref _userChoiceCheckboxProtectStuffValue);
                    result |= AnalyzeXmlValue(xmlInfo, "/FirstExperience/oobe/oem/registration/checkbox3", _xmlChoices, "/oobe/oemdata/checkbox3/value", ref _userChoiceCheckboxTelemetryValue);
                    // Example: checkbox2 has the value "true" and checkbox3 has none, so telemetry
                    // is "not offered". If the oobe.xml label of checkbox2 is not an anti-virus
                    // offer, telemetry takes "true", protect becomes "not offered" and the version
                    // becomes "W10_WW_1.1". A stored "Email" value is also deleted.
                    if (IsCheckOldOOBEXMLFile(xmlInfo))
                    {
                        _userChoiceCheckboxTelemetryValue = _userChoiceCheckboxProtectStuffValue;
                        _userChoiceCheckboxProtectStuffValue = "not offered";
                        _oobePageVersion = "W10_WW_1.1";
                        RegistryAccessEx.DeleteMcAfeeValueInRegistry("Email");
                    }
                    else if (IsCheck3CheckboxInPRC(xmlInfo, _xmlChoices))
                    {
                        _userChoiceCheckboxTelemetryValue = _userChoiceCheckboxProtectStuffValue;
                        _userChoiceCheckboxProtectStuffValue = "false";
                        RegistryAccessEx.DeleteMcAfeeValueInRegistry("Email");
                    }
                    _xmlChoices = null;
                    xmlInfo = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                else
                {
                    result = LoadUserChoices();
                }
                // The states are set on both paths. &= means a failed registry write makes the
                // whole load report false even when values were read.
                SetOOBEXMlValues();
                result &= WriteRegistryKeys();
            }
            catch
            {
                result = false;
            }
            return result;
        }

        private bool IsCheckOldOOBEXMLFile(XmlDocument xmlInfo)
        {
            // Both remap tests need telemetry to hold neither "true" nor "false" while protect
            // holds one of them. This one reads the first checkbox2 label from oobe.xml and
            // returns false for an empty label. The label search here is case-sensitive.
            if ((_userChoiceCheckboxTelemetryValue != "true") && (_userChoiceCheckboxTelemetryValue != "false"))
            {
                if ((_userChoiceCheckboxProtectStuffValue == "true") || (_userChoiceCheckboxProtectStuffValue == "false"))
                {
                    XmlNodeList xmlNodesCheckbox2_ProtectStuff = xmlInfo.SelectNodes("/FirstExperience/oobe/oem/registration/checkbox2/label");
                    string name_checkbox2_ProtectStuff = null;
                    if (xmlNodesCheckbox2_ProtectStuff != null)
                    {
                        foreach (XmlNode xmlNode in xmlNodesCheckbox2_ProtectStuff)
                        {
                            name_checkbox2_ProtectStuff = xmlNode.InnerText;
                            break;
                        }
                    }

                    if (!String.IsNullOrEmpty(name_checkbox2_ProtectStuff))
                    {
                        if (name_checkbox2_ProtectStuff.IndexOf("McAfee") != -1 || name_checkbox2_ProtectStuff.IndexOf("anti-virus") != -1 || name_checkbox2_ProtectStuff.IndexOf("antivirus") != -1)
                        {
                            // the label of checkbox2 names an anti-virus offer
                            return false;
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private bool IsCheck3CheckboxInPRC(XmlDocument xmlInfo, XmlDocument xmlChoices)
        {
            // Unlike the test above, the label comes from userchoices.xml, the vendor search
            // ignores case, and an empty or missing label counts as a match.
            if ((_userChoiceCheckboxTelemetryValue != "true") && (_userChoiceCheckboxTelemetryValue != "false"))
            {
                if ((_userChoiceCheckboxProtectStuffValue == "true") || (_userChoiceCheckboxProtectStuffValue == "false"))
                {
                    XmlNode checkbox2_labelNode = xmlChoices.SelectSingleNode("/oobe/oemdata/checkbox2/label");
                    string checkbox2_label = (checkbox2_labelNode != null) ? checkbox2_labelNode.InnerText : string.Empty;
                    if (string.IsNullOrEmpty(checkbox2_label) || (checkbox2_label.IndexOf("mcafee", StringComparison.InvariantCultureIgnoreCase) == -1))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void SetXmlChoiseValue(string strname, string strvalue)
        {
            // Routes a value by the name attribute from oobe.xml. Names other than these four are
            // dropped, but AnalyzeXmlValue still reports success.
            if (strname == "register")
            {
                _userChoiceCheckboxLIDValue = strvalue;
            }
            else if (strname == "news")
            {
                _userChoiceCheckboxMarketOptValue = strvalue;
            }
            else if (strname == "thirdparty")
            {
                _userChoiceCheckboxProtectStuffValue = strvalue;
            }
            else if (strname == "datacollection")
            {
                _userChoiceCheckboxTelemetryValue = strvalue;
            }
        }
        private bool AnalyzeXmlValue(XmlDocument xmlInfo, string strInfo, XmlDocument xmlChoise, string strChoise, ref string strCheckbox)
        {
            // Takes the first value node from userchoices.xml and the name attribute of the first
            // matching oobe.xml element. When both are present the value is routed by name; for
            // example, checkbox1 named "register" with value "true" sets the LID field and leaves
            // the market field "not offered". With a value but no name, the ref target gets the
            // value. With no value, it returns false.
            string strname = null;
            string strvalue = null;
            try
            {
                XmlNodeList xmlNodes = xmlChoise.SelectNodes(strChoise);
                if (xmlNodes != null)
                {
                    foreach (XmlNode xmlNode in xmlNodes)
                    {
                        strvalue = xmlNode.InnerText;
                        break;
                    }
                }
                xmlNodes = null;
                xmlNodes = xmlInfo.SelectNodes(strInfo);
                if (xmlNodes != null)
                {
                    // The cast to XmlElement throws if the first matching node is not an element,
                    // which sends control to the catch.
                    foreach (XmlElement xmlElement in xmlNodes)
                    {
                        strname = xmlElement.GetAttribute("name");
                        break;
                    }
                }
                xmlNodes = null;
                if (String.IsNullOrEmpty(strname) || String.IsNullOrEmpty(strvalue))
                {
                    if (!String.IsNullOrEmpty(strvalue))
                    {
                        strCheckbox = strvalue;
                        return true;
                    }
                    return false;
                }
                else
                {
                    SetXmlChoiseValue(strname, strvalue);
                    return true;
                }
            }
            catch
            {
                // A value already read is still stored in the ref target, but false is returned.
                if (!String.IsNullOrEmpty(strvalue))
                {
                    strCheckbox = strvalue;
                }
                return false;
            }
        }
        private bool LoadUserChoices()
        {
            // Takes the first value under each of the four paths. The result is true if any node
            // was found. A missing file also returns true, with all values left unchanged.
            bool result = false;
            try
            {
                if (UserChoicesXMLExists())
                {
                    _xmlChoices = new XmlDocument();
                    using (XmlTextReader reader = new XmlTextReader(UserChoicesXMLFile))
                    {
                        reader.XmlResolver = null;
                        _xmlChoices.Load(reader);
                    }

                    _userChoiceCheckboxLIDValue = "not offered";
                    XmlNodeList xmlNodes = _xmlChoices.SelectNodes("/oobe/oemdata/customerinfo/value");
                    if (xmlNodes != null)
                    {
                        foreach (XmlNode xmlNode in xmlNodes)
                        {
                            _userChoiceCheckboxLIDValue = xmlNode.InnerText;
                            result = true;
                            break;
                        }
                    }

                    _userChoiceCheckboxMarketOptValue = "not offered";
                    xmlNodes = null;
                    xmlNodes = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox1/value");
                    if (xmlNodes != null)
                    {
                        foreach (XmlNode xmlNode in xmlNodes)
                        {
                            _userChoiceCheckboxMarketOptValue = xmlNode.InnerText;
                            result = true;
                            break;
                        }
                    }

                    _userChoiceCheckboxProtectStuffValue = "not offered";
                    xmlNodes = null;
                    xmlNodes = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox2/value");
                    if (xmlNodes != null)
                    {
                        foreach (XmlNode xmlNode in xmlNodes)
                        {
                            _userChoiceCheckboxProtectStuffValue = xmlNode.InnerText;
                            result = true;
                            break;
                        }
                    }

                    _userChoiceCheckboxTelemetryValue = "not offered";
                    xmlNodes = null;
                    xmlNodes = _xmlChoices.SelectNodes("/oobe/oemdata/checkbox3/value");
                    if (xmlNodes != null)
                    {
                        foreach (XmlNode xmlNode in xmlNodes)
                        {
                            _userChoiceCheckboxTelemetryValue = xmlNode.InnerText;
                            result = true;
                            break;
                        }
                    }

                    xmlNodes = null;
                    _xmlChoices = null;
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                else
                {
                    result = true;
                }
            }
            catch
            {
                result = false;
            }
            return result;
        }

        private void SetOOBEXMlValues()
        {
            // Comparisons ignore case, so "TRUE" gives Checked, and the default "unknown" falls
            // through to Unknown. Values are assigned through the private setters, which never
            // wait on the init task.
            if (0 == String.Compare("true", _userChoiceCheckboxLIDValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_LID = OOBEXmlResult.Checked;
            }
            else if (0 == String.Compare("false", _userChoiceCheckboxLIDValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_LID = OOBEXmlResult.Unchecked;
            }
            else if (0 == String.Compare("not offered", _userChoiceCheckboxLIDValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_LID = OOBEXmlResult.NotFound;
            }
            else
            {
                UserChoice_Checkbox_LID = OOBEXmlResult.Unknown;
            }

            if (0 == String.Compare("true", _userChoiceCheckboxMarketOptValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Checked;
            }
            else if (0 == String.Compare("false", _userChoiceCheckboxMarketOptValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unchecked;
            }
            else if (0 == String.Compare("not offered", _userChoiceCheckboxMarketOptValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_MarketOpt = OOBEXmlResult.NotFound;
            }
            else
            {
                UserChoice_Checkbox_MarketOpt = OOBEXmlResult.Unknown;
            }

            if (0 == String.Compare("true", _userChoiceCheckboxProtectStuffValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Protect = OOBEXmlResult.Checked;
            }
            else if (0 == String.Compare("false", _userChoiceCheckboxProtectStuffValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Protect = OOBEXmlResult.Unchecked;
            }
            else if (0 == String.Compare("not offered", _userChoiceCheckboxProtectStuffValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Protect = OOBEXmlResult.NotFound;
            }
            else
            {
                UserChoice_Checkbox_Protect = OOBEXmlResult.Unknown;
            }

            if (0 == String.Compare("true", _userChoiceCheckboxTelemetryValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Telemetry = OOBEXmlResult.Checked;
            }
            else if (0 == String.Compare("false", _userChoiceCheckboxTelemetryValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unchecked;
            }
            else if (0 == String.Compare("not offered", _userChoiceCheckboxTelemetryValue, true, CultureInfo.InvariantCulture))
            {
                UserChoice_Checkbox_Telemetry = OOBEXmlResult.NotFound;
            }
            else
            {
                UserChoice_Checkbox_Telemetry = OOBEXmlResult.Unknown;
            }
        }
        #endregion
    }
}
