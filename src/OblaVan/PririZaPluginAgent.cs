/*
 * Drives the OOBE flow for the current user. It gathers registration and device values from a
 * PririZaImpl, serializes them to XML and writes them into two per-user local-state folders, the
 * LID UAP one and the companion one. It then reads uap.xml from the LID UAP folder to forward
 * marketing consent. DoOOBEProcess is the entry point: it requires an administrator token and
 * stops early once registration is done. Otherwise it runs SendMetricsData,
 * CheckRegistationStatusXML and DoUapRegistration in that order before recording the OOBE version.
 * All writes go through Write, and failed writes are remembered on the PririZaImpl so a later call
 * can retry them.
 */
using OblaVan.PayloadTypes.Response;
using OblaVan.Shared;
using PririZa;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using Evritra.VantageService.Utilities;
using LogUtil = Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.Contract;
using OblaVan.PayloadTypes.Request;
using OblaVan.Shared.UWPSettings;

namespace OblaVan
{
    public class PririZaPluginAgent
    {
        /// <summary>
        /// The single PririZaImpl that every public method reads from. It is set once in the
        /// constructor.
        /// </summary>
        PririZaImpl _oobePlug;

        /// <summary>
        /// The old OOBE registry is deleted only after a successful copy, so its values are kept
        /// when copying fails. The PririZaImpl is created in both cases, with isDebug passed
        /// through.
        /// </summary>
        public PririZaPluginAgent(bool isDebug = false)
        {
            if (!RegistryAccessEx.CopyRegistryFromHCURToHKLM())
            {
                LogUtil.Logger.Error("Copy Registry is failed.");
            }
            else
            {
                RegistryAccessEx.DeleteOldOOBERegistry();
            }

            _oobePlug = new PririZaImpl(isDebug);
        }

        /// <summary>
        /// Builds one SettingList of 13 settings at fixed positions 0 to 12. Inserting a setting
        /// means growing the array and shifting every later index.
        /// </summary>
        public UAPOOBEDataResponse GetUAPOOBEDataResponse()
        {
            UAPOOBEDataResponse uapOOBEDataResponse = new UAPOOBEDataResponse();

            uapOOBEDataResponse.List = new SettingList[1];
            uapOOBEDataResponse.List[0] = new SettingList();
            uapOOBEDataResponse.List[0].Settings = new Setting[13];

            uapOOBEDataResponse.List[0].Settings[0] = new Setting();
            uapOOBEDataResponse.List[0].Settings[0].Key = "IsUserConsentForRegistrationAndLIDChecked";
            // Comparing with true and picking literals gives lowercase "true"/"false", where
            // bool.ToString() would give "True"/"False".
            uapOOBEDataResponse.List[0].Settings[0].Value = _oobePlug.AllowRegisterLID() == true ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[1] = new Setting();
            uapOOBEDataResponse.List[0].Settings[1].Key = "IsOOBEProcessed";
            uapOOBEDataResponse.List[0].Settings[1].Value = _oobePlug.IsDoneToRegisterAction(false) == true ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[2] = new Setting();
            uapOOBEDataResponse.List[0].Settings[2].Key = "IsSuccessRegister";
            uapOOBEDataResponse.List[0].Settings[2].Value = _oobePlug.SuccessRegister() == true ? "true" : "false";

            uapOOBEDataResponse.List[0].Settings[3] = new Setting();
            uapOOBEDataResponse.List[0].Settings[3].Key = "Email";
            uapOOBEDataResponse.List[0].Settings[3].Value = _oobePlug.GetEvritraID();

            uapOOBEDataResponse.List[0].Settings[4] = new Setting();
            uapOOBEDataResponse.List[0].Settings[4].Key = "Unused";
            // This slot keeps its key with an empty value so the settings after it keep their
            // positions.
            uapOOBEDataResponse.List[0].Settings[4].Value = string.Empty;

            uapOOBEDataResponse.List[0].Settings[5] = new Setting();
            uapOOBEDataResponse.List[0].Settings[5].Key = "name";
            var name = _oobePlug.GetFullName();
            // When the full name is null or empty, Value is left null rather than set to an empty
            // string.
            if (!string.IsNullOrEmpty(name))
                uapOOBEDataResponse.List[0].Settings[5].Value = name;

            uapOOBEDataResponse.List[0].Settings[6] = new Setting();
            uapOOBEDataResponse.List[0].Settings[6].Key = "systemMtm";
            uapOOBEDataResponse.List[0].Settings[6].Value = _oobePlug.GetMTM();

            uapOOBEDataResponse.List[0].Settings[7] = new Setting();
            uapOOBEDataResponse.List[0].Settings[7].Key = "systemBrand";
            uapOOBEDataResponse.List[0].Settings[7].Value = _oobePlug.GetBrand();

            uapOOBEDataResponse.List[0].Settings[8] = new Setting();
            uapOOBEDataResponse.List[0].Settings[8].Key = "systemSubBrand";
            uapOOBEDataResponse.List[0].Settings[8].Value = _oobePlug.GetSubbrand();

            uapOOBEDataResponse.List[0].Settings[9] = new Setting();
            uapOOBEDataResponse.List[0].Settings[9].Key = "systemFamily";
            uapOOBEDataResponse.List[0].Settings[9].Value = _oobePlug.GetFamily();

            uapOOBEDataResponse.List[0].Settings[10] = new Setting();
            uapOOBEDataResponse.List[0].Settings[10].Key = "location";
            uapOOBEDataResponse.List[0].Settings[10].Value = _oobePlug.GetLoction();

            uapOOBEDataResponse.List[0].Settings[11] = new Setting();
            uapOOBEDataResponse.List[0].Settings[11].Key = "locationGeoId";
            uapOOBEDataResponse.List[0].Settings[11].Value = _oobePlug.GetLocationGeoId();

            uapOOBEDataResponse.List[0].Settings[12] = new Setting();
            uapOOBEDataResponse.List[0].Settings[12].Key = "starterAccount";
            uapOOBEDataResponse.List[0].Settings[12].Value = _oobePlug.GetStarterAccount();

            return uapOOBEDataResponse;
        }

        /// <summary>
        /// Builds a second fixed-position list with a different key set, which
        /// CheckRegistationStatusXML writes out as OOBERegistationStatus.xml.
        /// </summary>
        public UAPOOBEDataResponse GetOOBEDataRegistationStatus()
        {
            UAPOOBEDataResponse oobeDataResponse = new UAPOOBEDataResponse();

            oobeDataResponse.List = new SettingList[1];
            oobeDataResponse.List[0] = new SettingList();
            oobeDataResponse.List[0].Settings = new Setting[13];

            oobeDataResponse.List[0].Settings[0] = new Setting();
            oobeDataResponse.List[0].Settings[0].Key = "SucceedCreateLID";
            oobeDataResponse.List[0].Settings[0].Value = _oobePlug.SucceedLIDAlreadRegister() == true ? "true" : "false";

            oobeDataResponse.List[0].Settings[1] = new Setting();
            oobeDataResponse.List[0].Settings[1].Key = "IsSuccessRegsterDevice";
            oobeDataResponse.List[0].Settings[1].Value = _oobePlug.SuccessRegisterDevice() == true ? "true" : "false";

            oobeDataResponse.List[0].Settings[2] = new Setting();
            oobeDataResponse.List[0].Settings[2].Key = "LIDCheckBoxValue";
            oobeDataResponse.List[0].Settings[2].Value = _oobePlug.AllowRegisterLID() == true ? "true" : "false";

            oobeDataResponse.List[0].Settings[3] = new Setting();
            oobeDataResponse.List[0].Settings[3].Key = "MarketOptCheckBoxValue";
            oobeDataResponse.List[0].Settings[3].Value = _oobePlug.AllowEvritraMarketing() == true ? "true" : "false";

            oobeDataResponse.List[0].Settings[4] = new Setting();
            oobeDataResponse.List[0].Settings[4].Key = "location";
            oobeDataResponse.List[0].Settings[4].Value = _oobePlug.GetLoction();

            oobeDataResponse.List[0].Settings[5] = new Setting();
            oobeDataResponse.List[0].Settings[5].Key = "locationGeoId";
            oobeDataResponse.List[0].Settings[5].Value = _oobePlug.GetLocationGeoId();

            oobeDataResponse.List[0].Settings[6] = new Setting();
            oobeDataResponse.List[0].Settings[6].Key = "MarketOptPreCheckboxValue";
            oobeDataResponse.List[0].Settings[6].Value = _oobePlug.GetMarketOptPreCheckboxValue() == true ? "true" : "false";

            oobeDataResponse.List[0].Settings[7] = new Setting();
            oobeDataResponse.List[0].Settings[7].Key = "serialNumber";
            oobeDataResponse.List[0].Settings[7].Value = _oobePlug.GetSN();

            oobeDataResponse.List[0].Settings[8] = new Setting();
            oobeDataResponse.List[0].Settings[8].Key = "systemMtm";
            oobeDataResponse.List[0].Settings[8].Value = _oobePlug.GetMTM();

            oobeDataResponse.List[0].Settings[9] = new Setting();
            oobeDataResponse.List[0].Settings[9].Key = "systemBrand";
            oobeDataResponse.List[0].Settings[9].Value = _oobePlug.GetBrand();

            oobeDataResponse.List[0].Settings[10] = new Setting();
            oobeDataResponse.List[0].Settings[10].Key = "systemSubBrand";
            oobeDataResponse.List[0].Settings[10].Value = _oobePlug.GetSubbrand();

            oobeDataResponse.List[0].Settings[11] = new Setting();
            oobeDataResponse.List[0].Settings[11].Key = "systemFamily";
            oobeDataResponse.List[0].Settings[11].Value = _oobePlug.GetFamily();

            return oobeDataResponse;
        }

        /// <summary>
        /// Tries the settings file in the companion folder first. It falls back to the LID UAP
        /// folder only when the first Init returns false. The second result is not checked, and any
        /// exception is swallowed, so callers continue even if neither file initialised the
        /// settings.
        /// </summary>
        public void InitSettingData()
        {
            try
            {
                var settingFile = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "EvritraID_User_Settings.xml");
                if (!EvritraIDUserSettings.GetInstance().Init(settingFile))
                {
                    settingFile = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "EvritraID_User_Settings.xml");
                    EvritraIDUserSettings.GetInstance().Init(settingFile);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// On each call it either writes a fresh UAPOOBEDataResponse to both folders or, when
        /// CheckToOOBEProcess says no, only retries writes that failed earlier. Per-target success
        /// flags and the stored XML on the PririZaImpl carry that state between calls.
        /// </summary>
        public void SendMetricsData()
        {
            try
            {
                InitSettingData();

                OOBEMetricsEx.GetInstance().ResetData();
                // True means build and write a new response. False means only the retry path below
                // runs.
                bool isDoExecute = _oobePlug.CheckToOOBEProcess();

                // Both targets use the same file name, UAPOOBEDataResponse.xml, in different
                // folders.
                var lidImpFilePath = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "UAPOOBEDataResponse.xml");
                var companionFilePath = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(), "UAPOOBEDataResponse.xml");

                if (isDoExecute)
                {
                    var response = GetUAPOOBEDataResponse();
                    string xml = Serializer.Serialize(response);

                    // A null or empty result skips both writes and leaves both copy flags as they
                    // were.
                    if (string.IsNullOrEmpty(xml))
                    {
                        LogUtil.Logger.Error("UAPOOBEDataResponse is null.");
                    }
                    else
                    {
                        LogUtil.Logger.Info("xml=" + Environment.NewLine + xml);

                        // On failure the XML is stored on the PririZaImpl and the flag set to
                        // false, so a later call that takes the else branch can write it again.
                        bool isSuccessWriteLID = Write(lidImpFilePath, xml);
                        if (!isSuccessWriteLID)
                        {
                            LogUtil.Logger.Error("Fail to write the response data to evritra id UAP, it will be store for next time to copy again.");
                            _oobePlug.SetResultForCopyXmlFileToLID(false);
                            _oobePlug.StoreXmlFileToLID(xml);
                        }
                        else
                        {
                            LogUtil.Logger.Info("Success to write the response data to evritra id UAP.");
                            _oobePlug.SetResultForCopyXmlFileToLID(true);
                        }

                        // Attempted whatever the LID write's result was. On failure the same XML
                        // is stored through StoreXmlFileToLID, so both retries later draw on that
                        // one stored copy.
                        bool isSuccessWriteCompanion = Write(companionFilePath, xml);
                        if (!isSuccessWriteCompanion)
                        {
                            LogUtil.Logger.Error("Fail to write the response data to Companion, it will be store for next time to copy again.");
                            _oobePlug.SetResultForCopyXmlFileToCompanion(false);
                            _oobePlug.StoreXmlFileToLID(xml);
                        }
                        else
                        {
                            LogUtil.Logger.Info("Success to write the response data to Companion.");
                            _oobePlug.SetResultForCopyXmlFileToCompanion(true);
                        }
                    }
                }
                else
                {
                    LogUtil.Logger.Info("CheckToCreateAccount() is false.");

                    // Each target is retried only while its flag is false. A failed retry leaves
                    // the flag false, so the next call tries again.
                    if (!_oobePlug.GetResultForCopyXmlFileToLID())
                    {
                        LogUtil.Logger.Info("Try to copy response data to evritra id UAP again.");
                        // If nothing was stored and this returns null, Write returns false without
                        // touching the disk, and the flag stays false.
                        string xml = _oobePlug.GetXmlFileToLID();

                        bool isSuccessWriteLID = Write(lidImpFilePath, xml);
                        if (isSuccessWriteLID)
                        {
                            _oobePlug.SetResultForCopyXmlFileToLID(true);
                        }
                    }

                    if (!_oobePlug.GetResultForCopyXmlFileToCompanion())
                    {
                        LogUtil.Logger.Info("Try to copy response data to Companion again.");
                        // The companion retry reads the same stored XML as the LID retry.
                        string xml = _oobePlug.GetXmlFileToLID();

                        bool isSuccessWriteCompanion = Write(companionFilePath, xml);
                        if (isSuccessWriteCompanion)
                        {
                            _oobePlug.SetResultForCopyXmlFileToCompanion(true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged at Info level and swallowed, so the update check below
                // still runs.
                LogUtil.Logger.Info("SendMetricsData, exception=" + ex.Message.ToString());
            }

            try
            {
                // Runs after either branch and even after an exception above; its own exceptions
                // are swallowed.
                _oobePlug.CheckIsSendOOBEAddinUpdated();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Serializes the registration-status list and writes it to both folders. The write results
        /// are ignored and not remembered for retry, and any exception is swallowed.
        /// </summary>
        public void CheckRegistationStatusXML()
        {
            try
            {
                LogUtil.Logger.Info("To process OOBE Data Registation Status.");

                string xml = Serializer.Serialize(GetOOBEDataRegistationStatus());

                // The writes below are still attempted in this case. A null string makes Write
                // return false, while an empty string produces a file holding only a line break.
                if (string.IsNullOrEmpty(xml))
                {
                    LogUtil.Logger.Error("OOBEDataRegistationStatus is null.");
                }
                else
                {
                    LogUtil.Logger.Info("xml=" + Environment.NewLine + xml);
                }

                var LIDFilePath = Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(),
               "OOBERegistationStatus.xml");
                Write(LIDFilePath, xml);

                var companionFilePath = Path.Combine(CurrentUserDirectory.Instance.GetCompanionLocalStateDir(),
                "OOBERegistationStatus.xml");
                Write(companionFilePath, xml);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs only when the process token is in the Administrators role. Once
        /// IsDoneToRegisterAction(true) reports done, only the update check runs. Otherwise the
        /// three steps run in order and the current OOBE version is then stored in the registry.
        /// </summary>
        public void DoOOBEProcess()
        {
            if (_oobePlug != null)
            {
                try
                {
                    LogUtil.Logger.Info("DoOOBEProcess entry...");

                    // Returning here skips every file and registry write below.
                    if (!IsAdministrator())
                    {
                        LogUtil.Logger.Info("OOBEAddin have to run as system...");
                        return;
                    }

                    // This early exit also skips the version write at the end.
                    if (_oobePlug.IsDoneToRegisterAction(true))
                    {
                        _oobePlug.CheckIsSendOOBEAddinUpdated();
                        return;
                    }

                    // SendMetricsData and CheckRegistationStatusXML catch their own exceptions, so
                    // a failure in either still lets DoUapRegistration run.
                    SendMetricsData();
                    CheckRegistationStatusXML();
                    DoUapRegistration(Path.Combine(CurrentUserDirectory.Instance.GetLIDUapLocalStateDir(), "uap.xml"), _oobePlug);

                    // An exception from this call, or from the PocessMarketingOpt call inside
                    // DoUapRegistration, is caught below and skips the version write.
                    _oobePlug.TryFixSNMtmInEmptyInEarlierRelease();

                    var currentOobeVersion = SystemInfo.GetInstance().OobeVersion;
                    RegistryAccessEx.SetRegistryValueInOOBE("Version", currentOobeVersion);
                    
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("DoOOBEProcess Exception=" + ex.Message.ToString());
                }
            }
        }

        /// <summary>
        /// Checks Administrators role membership of the current process token. Under UAC, a
        /// filtered token of an administrator user is not in that role, so this returns false.
        /// </summary>
        private static bool IsAdministrator()
        {
            bool isAdmin = false;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                WindowsPrincipal principal = new WindowsPrincipal(user);
                isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            return isAdmin;
        }
        /// <summary>
        /// Returns true only when the whole text was written. Null text returns false without
        /// touching the disk, and any exception is logged and reported as false.
        /// </summary>
        private bool Write(string filePath, string text)
        {
            bool isWriteSuccess = false;

            if (text != null)
            {
                try
                {
                    var directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
                    // A parent folder that is a symbolic link or junction is refused before
                    // anything is deleted, so the target of a link is never written through it.
                    if (IsReparsePoint(directory))
                    {
                        LogUtil.Logger.Error("Write file skipped, the folder is a link: " + directory);
                        return false;
                    }

                    // The file is deleted first because the stream below uses CreateNew. If
                    // another writer recreates the file in between, the open throws and Write
                    // returns false.
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    using (FileStream stream = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                    using (StreamWriter writer = new StreamWriter(stream))
                    {
                        // WriteLine appends a line break, so the file holds the text followed by
                        // Environment.NewLine.
                        writer.WriteLine(text);
                        writer.Close();
                    }

                    isWriteSuccess = true;
                }
                catch (Exception ex)
                {
                    LogUtil.Logger.Error("Write file Exception=" + ex.Message.ToString());
                }
            }

            return isWriteSuccess;
        }

        /// <summary>
        /// Returns false for a null or empty path or one that does not exist. For a missing folder,
        /// Write therefore goes on and the FileStream open fails instead.
        /// </summary>
        private static bool IsReparsePoint(string path)
        {
            if (string.IsNullOrEmpty(path) || !(Directory.Exists(path) || File.Exists(path)))
            {
                return false;
            }

            return (File.GetAttributes(path) & FileAttributes.ReparsePoint) == FileAttributes.ReparsePoint;
        }

        /// <summary>
        /// Reads email, user id and consent from the first three settings of uap.xml, by position.
        /// A missing file, a parse error or any empty value ends the method without registering.
        /// </summary>
        private void DoUapRegistration(string uapxmlPath,PririZaImpl oobeImpl)
        {
            if (!File.Exists(uapxmlPath))
            {
                LogUtil.Logger.Info("Not found the aup.xml file.");
                return;
            }

            string email=string.Empty;
            string userId = string.Empty;
            string isChecked = string.Empty;

            try
            {
                // If the document has no SettingList, res.List is null and the Length check
                // throws. That exception is caught below and logged as a parse exception.
                var res = Serializer.Deserialize<UAPOOBEDataResponse>(File.ReadAllText(uapxmlPath));
                if (res == null || res.List.Length == 0)
                {
                    LogUtil.Logger.Error("fail to read from uap.xml, settting list is null.");
                    return;
                }

                var settingList = res.List[0];

                if(settingList==null || settingList.Settings==null)
                {
                    LogUtil.Logger.Error("fail to read from uap.xml, settting name is null.");
                    return;
                }

                // With fewer than three settings the three values stay empty, and the emptiness
                // check below ends the method.
                if (settingList.Settings.Length >= 3)
                {
                    email = settingList.Settings[0].Value;
                    userId = settingList.Settings[1].Value;
                    isChecked = settingList.Settings[2].Value;
                }
            }
            catch (Exception e)
            {
                LogUtil.Logger.Error("Parse xml exception=" + e.Message);
                return;
            }

            // Any one of the three values being null or empty stops the registration.
            if (string.IsNullOrEmpty(email) | string.IsNullOrEmpty(userId) | string.IsNullOrEmpty(isChecked))
            {
                LogUtil.Logger.Error("user info is empty.");
                return;
            }
            
            // DoOOBEProcess passes _oobePlug here.
            if (oobeImpl != null)
            {
                oobeImpl.PocessMarketingOpt(email, userId, isChecked);
            }
            else
            {
                LogUtil.Logger.Error("DoUapRegistration() oobe impl is null.");
            }
        }
    }
}
