/*
 * Static helpers that read and write the add-in's settings in the registry through the shared
 * Registry wrapper. Most values live under one add-in data key in HKLM, which has a SysInfo
 * subkey. Older per-user settings are copied across once by CopyRegistryFromHCURToHKLM, and
 * DeleteOldOOBERegistry later removes them from the user and machine hives. Machine-wide lookups
 * try the 64-bit view first and then the 32-bit view. Several helpers use the add-in key as a
 * state store: a FromVersion marker for first installs, first-launch and send timestamps, and the
 * marketing-opt results that decide whether a resend is allowed.
 */
using OblaVan.Shared;
using OblaVan.Shared.Registry;
using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using RegistryValueKind = Microsoft.Win32.RegistryValueKind;

namespace PririZa
{
    public class RegistryAccessEx
    {
        /// <summary>
        /// Any exception becomes null, so callers cannot tell a missing value from a failed read.
        /// </summary>
        public static string ReadRegistryValueString(string root, string name, bool bTryHKLM = false)
        {
            try
            {
                if (bTryHKLM) // true read from  HKEY_LOCAL_MACHINE, false read from the user hive
                    return Registry.HKLM.GetStr(root, name);
                else
                    return Registry.USERS.GetStr(root, name);
            }
            catch
            {
                // Ignore registry read errors and fall through
            }
            return null;
        }

        // not use HCUR,  use USER
        public static bool CopyRegistryFromHCURToHKLM()
        {
            // Migration runs only while the HKLM add-in key is missing. Once that key exists, the
            // method returns true without copying anything.
            bool executeSuccess = true;

            // 1. read Plugin's path in HCUR
            if (Registry.HKLM.IsExist(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan"))
            {
                return executeSuccess;
            }

            string strOOBEPluginInfoPath = @"SOFTWARE\Evritra\OOBEPluginInfo";
            // Only set version to neverinstalled, while first time initialize 
            if (!Registry.USERS.IsExist(strOOBEPluginInfoPath))
            {
                // With no per-user data to migrate, the only write is the FromVersion marker,
                // which IsCheckPluginFirstRun treats as a first run. The result of that write is
                // not returned; the method returns true.
                SetRegistryValueInOOBE("FromVersion", "neverinstalled");
                return executeSuccess;
            }

            // Only these five named values are copied from the top-level per-user key; any other
            // values there are not copied.
            string[] names = { "UserChoice_CheckboxDataCollection", "UserChoice_CheckboxLID",
                "UserChoice_CheckboxMarkOpt", "UserChoice_CheckboxProtectStuff", "Version"  };
            // 2. copy keys to HKLM
            executeSuccess = Registry.USERS.Copy(strOOBEPluginInfoPath,
                                                    @"SOFTWARE\Evritra\VantageService\AddinData\OblaVan",
                                                    Registry.HKLM, names);
            strOOBEPluginInfoPath = strOOBEPluginInfoPath + @"\SysInfo";
            // 3. no more sub keys, return, or copy all sub keys and values 
            if (!Registry.USERS.IsExist(strOOBEPluginInfoPath))
                return executeSuccess;

            // The &= keeps a false from the first copy, so true comes back only if both copies
            // succeed.
            executeSuccess &= Registry.USERS.Copy(strOOBEPluginInfoPath,
                                                 @"SOFTWARE\Evritra\VantageService\AddinData\OblaVan\SysInfo",
                                                 Registry.HKLM);

            return executeSuccess;
        }

        /// <summary>
        /// Tries the 64-bit view and then the 32-bit view. A value found in either is turned into
        /// text with ToString, so a non-string value such as a number still comes back as a string.
        /// Errors are logged and give null.
        /// </summary>
        public static string ReadRegistryValueFromOOBEIMC(string name)
        {
            try
            {
                object retVal = Registry.HKLM.X64.Get(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin", name) ??
                                Registry.HKLM.X86.Get(@"SOFTWARE\Evritra\ImController\PluginData\EvritraAuthenticationPlugin", name);
                return retVal?.ToString();
            }
            catch (Exception e)
            {
                Logger.Error("ReadRegistryValueFromOOBEIMC(), exception=" + e.Message);
            }

            return null;
        }

        /// <summary>
        /// Has no catch of its own, so whatever the wrapper throws reaches the caller.
        /// </summary>
        public static string ReadRegistryValueFromOOBE(string name)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan", name);
        }

        public static string[] ReadRegistryValueFromOOBESys(string[] names)
        {
            return Registry.HKLM.GetStr(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan\SysInfo", names);
        }

        public static bool IsCheckExistForMachineInfo()
        {
            return Registry.HKLM.IsExist(@"SOFTWARE\Evritra\MachineInfo");
        }

        /// <summary>
        /// Returns true when the HKLM add-in key is absent, or when FromVersion is exactly
        /// "neverinstalled" (the match is case-sensitive). If the key exists but FromVersion is
        /// missing or holds any other text, the result is false.
        /// </summary>
        public static bool IsCheckPluginFirstRun()
        {
            if (Registry.HKLM.IsExist(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan"))
            {
                string strFromVersion = ReadRegistryValueFromOOBE("FromVersion");
                if (!string.IsNullOrEmpty(strFromVersion) && strFromVersion == "neverinstalled")
                    return true;
                else
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Removes the legacy tree from the user hive, HKLM and the current-user hive in turn. Each
        /// hive is checked first, so only trees that exist are deleted; the add-in data key is not
        /// touched.
        /// </summary>
        public static void DeleteOldOOBERegistry()
        {
            if (Registry.USERS.IsExist(@"SOFTWARE\Evritra\OOBEPluginInfo"))
            {
                Registry.USERS.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }
            if (Registry.HKLM.IsExist(@"SOFTWARE\Evritra\OOBEPluginInfo"))
            {
                Registry.HKLM.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }
            if (Registry.HCUR.IsExist(@"SOFTWARE\Evritra\OOBEPluginInfo"))
            {
                Registry.HCUR.DeleteSubKeyTree(@"SOFTWARE\Evritra", "OOBEPluginInfo");
            }
        }

        /// <summary>
        /// The "as string" cast turns a non-string value, such as a DWORD, into null.
        /// ReadRegistryValueFromOOBEIMC would return such a value as text.
        /// </summary>
        public static string ReadRegistryFromMachineInfo(string name)
        {
            try
            {
                object retVal = Registry.HKLM.X64.Get(@"SOFTWARE\Evritra\MachineInfo", name);
                if (null == retVal)
                {
                    retVal = Registry.HKLM.X86.Get(@"SOFTWARE\Evritra\MachineInfo", name);
                }
                return (null != retVal) ? retVal as string : null;
            }
            catch
            {
                // Ignore registry read errors and fall through
            }
            return null;
        }

        public static string[] ReadSubKeyNamesFromRegistry()
        {
            return Registry.USERS.GetStr(@"SOFTWARE\Microsoft\IdentityCRL\UserExtendedProperties", true);
        }

        /// <summary>
        /// Looks up Version in the 64-bit view, then in the 32-bit view, then falls back to
        /// MachineInfo's OOBEVersion. That last lookup catches its own errors and returns null.
        /// </summary>
        public static string ReadRegistryValueForVersion()
        {
            try
            {
                object retVal = Registry.HKLM.X64.Get(@"SOFTWARE\Evritra\OOBE", "Version");
                if (null == retVal)
                {
                    retVal = Registry.HKLM.X86.Get(@"SOFTWARE\Evritra\OOBE", "Version");
                }
                // A Version that exists but is not a string becomes null through the cast, instead
                // of falling back to MachineInfo.
                return (null == retVal) ? ReadRegistryFromMachineInfo("OOBEVersion") : retVal as string;
            }
            catch
            {
                // Ignore registry read errors and fall through
            }
            return null;
        }

        public static bool DeleteRegistryValueInOOBE(string name)
        {
            return Registry.HKLM.Delete(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan", name);
        }

        /// <summary>
        /// Always writes a string value (REG_SZ). Flags, markers and timestamps in this class are
        /// all stored through this method.
        /// </summary>
        public static bool SetRegistryValueInOOBE(string name, string value)
        {
            return Registry.HKLM.Set(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan", name, value, RegistryValueKind.String);
        }

        public static bool SetRegistryValueInOOBESys(string[] names, string[] values)
        {
            return Registry.HKLM.Set(@"SOFTWARE\Evritra\VantageService\AddinData\OblaVan\SysInfo", names, values, RegistryValueKind.String);
        }

        /// <summary>
        /// Records OOBEStatus, then sets Enabled from checkboxValue ("true" gives 1, "false" gives
        /// 0, case-insensitive) and marks OOBEComplete=1. Any other checkboxValue only sets
        /// OOBEComplete. Returns false if a registry call throws.
        /// </summary>
        public static bool SetThefourthValueToHKLM(string checkboxValue, string strValue)
        {
            try
            {
                // OOBEStatus is written first and always, even when checkboxValue is neither
                // "true" nor "false".
                Registry.HKLM.X86.Set(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEStatus", strValue, RegistryValueKind.String);
                int fourthFlag = 0;
                if (string.Compare("true", checkboxValue, true, CultureInfo.InvariantCulture) == 0)
                {
                    fourthFlag = 1;
                }
                else if (string.Compare("false", checkboxValue, true, CultureInfo.InvariantCulture) == 0)
                {
                    fourthFlag = 0;
                }
                else
                {
                    Registry.HKLM.X86.Set(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete", "1", RegistryValueKind.DWord);
                    return true;
                }
                // Enabled is read before any write, so the later test works on the value that was
                // stored, not one just written.
                object enabledValue = Registry.HKLM.X86.Get(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled");
                if (enabledValue == null)
                {
                    Registry.HKLM.X86.Set(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled", fourthFlag.ToString(), RegistryValueKind.DWord);
                }

                object completedValue = Registry.HKLM.X86.Get(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete");
                // If OOBEComplete is already 1 from an earlier run, Enabled is left alone. A
                // stored value that is not numeric makes int.Parse throw, and the catch turns that
                // into false.
                if (completedValue != null && int.Parse(completedValue.ToString()) == 1)
                {
                    return true;
                }
                // Rewrites Enabled only to turn it off. For example, stored 1 with checkboxValue
                // "false" becomes 0, but stored 0 with "true" stays 0.
                if (enabledValue == null || (0 == fourthFlag && enabledValue.ToString() != "0"))
                {
                    if (!Registry.HKLM.X86.Set(@"SOFTWARE\Evritra\AnonymousMetrics", "Enabled", fourthFlag.ToString(), RegistryValueKind.DWord))
                    {
                        return false;
                    }
                }

                Registry.HKLM.X86.Set(@"SOFTWARE\Evritra\AnonymousMetrics", "OOBEComplete", "1", RegistryValueKind.DWord);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as any listed MachineInfo value reads back as a string. On ARM64,
        /// AuditDate and MTM are checked as well. A value stored as a non-string kind reads back as
        /// null and does not count.
        /// </summary>
        public static bool IsCheckWin10Preload()
        {
            List<string> strings = new List<string>() { "CSUP", "MFGPART", "MFGLOC", "MFGDATE", "PFS", "PBRRF", "PBRRT" };
            if (OOBEInfo.IsArm64())
            {
                strings.Add("AuditDate");
                strings.Add("MTM");
            }
            bool result = false;

            foreach (var str in strings)
            {
                if (ReadRegistryFromMachineInfo(str) != null)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        // accepted any case
        public static bool IsKeyValueTrueInOOBE(string name)
        {
            string value = RegistryAccessEx.ReadRegistryValueFromOOBE(name);
            if (!string.IsNullOrEmpty(value) && value.Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes only when the value is absent. An existing value, even an empty one, is kept and
        /// the method returns false.
        /// </summary>
        public static bool SetRegistryValueInOOBENoReWrite(string name, string value)
        {
            string oldValue = RegistryAccessEx.ReadRegistryValueFromOOBE(name);
            if (oldValue == null)
                return RegistryAccessEx.SetRegistryValueInOOBE(name, value);
            return false;
        }

        /// <summary>
        /// Stores the result as lowercase "true" or "false", which GetMarketingOptProcessResult
        /// reads back with a case-insensitive compare. The email and status are stored as given.
        /// </summary>
        public static void SetMarketingOptProcessResult(bool result, string email, string strStatus)
        {
            string bValue = result ? "true" : "false";
            SetRegistryValueInOOBE("MarketOptProcessResult", bValue);
            SetRegistryValueInOOBE("MarketOptEmail", email);
            SetRegistryValueInOOBE("MarketOptProcessStatus", strStatus);
        }

        public static bool GetMarketingOptProcessAllowResend()
        {
            bool bAllowResend = false;
            try
            {
                string strMarketingOptProcessStatus = ReadRegistryValueFromOOBE("MarketOptProcessStatus");
                // Contains is ordinal and case-sensitive, so a stored status of "Enabled" does not
                // allow a resend.
                if (strMarketingOptProcessStatus != null && strMarketingOptProcessStatus.Contains("enabled"))
                {
                    bAllowResend = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message.ToString());
            }
            return bAllowResend;
        }
        public static bool GetMarketingOptProcessResult()
        {
            bool bMarketOptStatus = false;
            try
            {
                string getMarketOptStatus = RegistryAccessEx.ReadRegistryValueFromOOBE("MarketOptProcessResult");
                if (!string.IsNullOrEmpty(getMarketOptStatus) && getMarketOptStatus.Equals("true", StringComparison.OrdinalIgnoreCase))
                {
                    bMarketOptStatus = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message.ToString());
            }
            return bMarketOptStatus;
        }
        /// <summary>
        /// Returns true for a non-empty email when nothing is stored yet, or when the stored email
        /// is not a substring of it. For example, stored "abc" checked against "xabc" is a match,
        /// so the result is false.
        /// </summary>
        public static bool GetMarketingOptProcessEmail(string email)
        {
            bool bMarketOptEmail = false;
            try
            {
                if (!string.IsNullOrEmpty(email))
                {
                    string strEmailRegistry = RegistryAccessEx.ReadRegistryValueFromOOBE("MarketOptEmail");
                    if (string.IsNullOrEmpty(strEmailRegistry) || !email.Contains(strEmailRegistry))
                    {
                        bMarketOptEmail = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception=" + ex.Message.ToString());
            }
            return bMarketOptEmail;
        }

        /// <summary>
        /// These three helpers read and write the partner registration key in the user hive,
        /// storing values as strings.
        /// </summary>
        public static bool SetMcAfeeValueInRegistry(string name, string value)
        {
            return Registry.USERS.Set(@"SOFTWARE\PartnerShared\Evritra\registration", name, value, RegistryValueKind.String);
        }

        public static bool DeleteMcAfeeValueInRegistry(string name)
        {
            return Registry.USERS.Delete(@"SOFTWARE\PartnerShared\Evritra\registration", name);
        }

        public static string GetMcAfeeValueInRegistry(string name)
        {
            return Registry.USERS.GetStr(@"SOFTWARE\PartnerShared\Evritra\registration", name);
        }

        /// <summary>
        /// Stamps the value with local time in the sortable "s" format. If that write throws, "Y"
        /// is written instead, so the value is still not empty.
        /// </summary>
        public static void DoneSendOOBEMetrics(string strName)
        {
            try
            {
                RegistryAccessEx.SetRegistryValueInOOBE(strName, DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
            }
            catch
            {
                RegistryAccessEx.SetRegistryValueInOOBE(strName, "Y");
            }
        }

        /// <summary>
        /// A missing or empty AddinFirstLaunch means this is the first launch. Once SetLaunchTag
        /// writes its timestamp, this returns false.
        /// </summary>
        public static bool IsFirstLaunch()
        {
            return string.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("AddinFirstLaunch"));
        }

        public static void SetLaunchTag()
        {
            RegistryAccessEx.SetRegistryValueInOOBE("AddinFirstLaunch", DateTime.Now.ToString("s", CultureInfo.InvariantCulture));
        }
    }
}
