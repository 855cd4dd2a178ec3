/*
 * Runs a device's out-of-box registration flow. It reads user choices and result markers from the
 * registry, posts a registration blob to a configurable endpoint, writes the parsed response back
 * into registry values, and sends one-time metric events. CheckToOOBEProcess is the main entry.
 * IsAccessCreateID gates it, OOBERegisterLIDProcess decides whether CreateAccountV2 posts, and
 * then the first-boot, device-activated and third-party steps run in that order. One instance
 * shares its OOBEInfo, EvritraIDData and DateCheck fields across these steps, so response-based
 * values read by the metric methods come from a post made on the same instance. Each one-time
 * event is guarded by a registry value name that is checked before posting and written after it.
 * The remaining public methods are thin registry or system-info accessors for other components.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reflection;
using System.Threading;

using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities;
using Evritra.VantageService.Utilities.Addin;
using OblaVan.Shared.Utilities.Windows;
using OblaVan.Shared.UWPSettings;
using System.Globalization;

namespace PririZa
{
    public class PririZaImpl
    {
        /// <summary>
        /// Source of the user's checkbox choices, the user-data and session-key blobs, and the page
        /// version used when posting.
        /// </summary>
        private OOBEInfo _oobeInfo = null;
        /// <summary>
        /// Holds the parsed registration response once CreateAccountV2 has posted on this instance.
        /// GetFullName, GetStarterAccount and the metric builders read from it.
        /// </summary>
        private EvritraIDData _lenovoIdData = null;
        /// <summary>
        /// Supplies first-boot tracking, the current time and the date strings that are stamped on
        /// every metric event.
        /// </summary>
        private DateCheck _mDate = null;
        private SystemInfo _sysInfo = null;
        /// <summary>
        /// Starts null, is set to empty by the constructor, and is only replaced by the account ID
        /// parsed in CreateAccountV2.
        /// </summary>
        private string _accountId = null;

        /// <summary>
        /// Endpoint used by both the registration post in CreateAccountV2 and the marketing post in
        /// PocessMarketingOpt.
        /// </summary>
        private string _win10OOBEUrl;

        /// <summary>
        /// bDebugOOOBEFile is only forwarded as the second argument of the OOBEInfo constructor.
        /// Every field is filled here, so the other methods can use them without null checks except
        /// where shown.
        /// </summary>
        public PririZaImpl(bool bDebugOOOBEFile = false)
        {
            Logger.Info($"Addins.OblaVan AddinEntry...");
            String versionInfo = SystemInfo.GetInstance().OobeVersion;
            Logger.Info($"PririZaImpl version={versionInfo}");
            this._accountId = string.Empty;
            this._mDate = new DateCheck();
            this._oobeInfo = new OOBEInfo(true, bDebugOOOBEFile);
            this._lenovoIdData = new EvritraIDData();
            this._sysInfo = SystemInfo.GetInstance();

            // The built-in default is kept only when the add-in settings stay unavailable after
            // setup, or when the lookup throws.
            this._win10OOBEUrl = GetSettingFromAddinManifest("Win10OOBEUrl", "https://id.vendor.example/lps/win10/oobe/2.0/");
            
            return;
        }

        /// <summary>
        /// These three accessors only report the checkbox choices stored in _oobeInfo.
        /// AllowRegisterLID also steers branches in OOBERegisterLIDProcess, CheckToOOBEProcess,
        /// PostRegistrationCompleteMetric and PostOOBEAddinUpdated.
        /// </summary>
        public bool AllowEvritraMarketing()
        {
            return _oobeInfo.IsChecked_UserChoice_CheckboxMkOpt;
        }

        public bool AllowRegisterLID()
        {
            return _oobeInfo.IsChecked_UserChoice_CheckboxLID;
        }
        public bool AllowProtectStuff()
        {
            return _oobeInfo.IsChecked_UserChoice_ProtectStuff;
        }

        /// <summary>
        /// checkPlugin chooses which registry location holds EvritraIDResult: the OOBEIMC reader
        /// when true, the OOBE reader otherwise. The result counts as done only when it is one of
        /// three terminal strings.
        /// </summary>
        public bool IsDoneToRegisterAction( bool checkPlugin = false)
        {
            // Do not need to check 'EvritraID', we only need to make sure
            // the 'EvritraIDResult' value is exist.
            bool bRes = false;

            string resultValue = null;
            if (checkPlugin)
            {
                resultValue = RegistryAccessEx.ReadRegistryValueFromOOBEIMC("EvritraIDResult");
            }
            else
            {
                resultValue = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            }
            if (!String.IsNullOrEmpty(resultValue))
            {
                // The comparison ignores case, so "SUCCESS" is accepted. A value such as "queue"
                // is logged and yields false, and a missing or empty value is logged as an error.
                if ( resultValue.Equals("success", StringComparison.OrdinalIgnoreCase)
                    || resultValue.Equals("already exists", StringComparison.OrdinalIgnoreCase)
                    || resultValue.Equals("USS Error", StringComparison.OrdinalIgnoreCase))
                {
                    bRes = true;
                }
                else
                {
                    Logger.Info($"IsDoneToRegisterAction(), do not complete register. REGISTRY_KEY_OOBE_EMAIL_RESULT={resultValue}");
                }
            }
            else
            {
                Logger.Error($"IsDoneToRegisterAction(), can not read key 'REGISTRY_KEY_OOBE_EMAIL_RESULT' at registry.");
            }

            return bRes;
        }

        /// <summary>
        /// Stricter than IsDoneToRegisterAction: only "success" (any case) returns true, so
        /// "already exists" is logged as a failure here.
        /// </summary>
        public bool SuccessRegister()
        {

            string resultValue = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            if (!String.IsNullOrEmpty(resultValue))
            {
                if (resultValue.Equals("success", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
                else
                {
                    Logger.Info($"IsDoneToRegisterAction(), fail to register. REGISTRY_KEY_OOBE_EMAIL_RESULT={resultValue}");
                }
            }
            else
            {
                Logger.Error($"SuccessRegister(), can not read key 'REGISTRY_KEY_OOBE_EMAIL_RESULT' at registry.");
            }

            return false;
        }
        /// <summary>
        /// Accepts "success" or "already exists", ignoring case, and logs nothing. Any other value,
        /// null or empty returns false.
        /// </summary>
        public bool SucceedLIDAlreadRegister()
        {

            string resultValue = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
            if (!String.IsNullOrEmpty(resultValue))
            {
                if (resultValue.Equals("success", StringComparison.OrdinalIgnoreCase) ||
                    resultValue.Equals("already exists", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
           
            return false;
        }

        public bool SuccessRegisterDevice()
        {

            return RegistryAccessEx.IsKeyValueTrueInOOBE("RegistrationDevice");
        }

        public string GetEvritraID()
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraID");
        }

        /// <summary>
        /// The name comes from the response data held by the EvritraIDData field. A null field, or
        /// a null or empty name, both yield an empty string instead of null.
        /// </summary>
        public string GetFullName()
        {
            if (_lenovoIdData != null)
            {
                // use this string to get full-name
                string fullname = _lenovoIdData.ResponseResultFullnameitem;
                if (!string.IsNullOrEmpty(fullname))
                {
                    // return the full name to show in the UI on OOBE page.
                    return fullname;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The return value tells CheckToOOBEProcess whether to go on. When it returns false, ret
        /// carries the result the caller should return instead. When it returns true, ret is left
        /// untouched.
        /// </summary>
        public bool IsAccessCreateID(ref bool ret)
        {
            bool bContinue = true;
            // When the machine is not a preload, the whole flow stops and reports true to the
            // caller without posting anything.
            if (!RegistryAccessEx.IsCheckWin10Preload())
            {
                Logger.Info("the registry didn't have ADT value in MachineInfo...");
                ret = true;
                return false;
            }

            // 1. check if it is the PatchPass2
            // 2. re-check if it is that easiest scenario to send oobe data again if the ADT doesn't exist
            if (!RegistryAccessEx.IsCheckPluginFirstRun() &&
                String.IsNullOrEmpty(RegistryAccessEx.ReadRegistryFromMachineInfo(
                                                    "AuditDate")))
            {
                // This branch applies only when the plug-in is not on its first run and
                // MachineInfo has no AuditDate. The resend marking is set before
                // OOBERegisterLIDProcess runs, and that method's result becomes ret.
                if (_mDate.CheckPluginRunTime())
                {
                    // the win10 preload data was sent before we want...
                    Logger.Info($"the preload time before 10/10/2016, so Plug-in can not re-send the preload data and blob file.");
                    _lenovoIdData.SetReSendMarking();

                    ret = OOBERegisterLIDProcess();
                    return false;
                }
            }

            return bContinue;
        }

        /// <summary>
        /// Decides whether the registration blob must be posted, posts it through CreateAccountV2,
        /// and then reports the completion metrics. It returns true only when the post got a parsed
        /// response. Any exception is logged and the value of bRes at that moment is returned.
        /// </summary>
        public bool OOBERegisterLIDProcess()
        {
            bool bRes = false;
            try
            {
                //checking for insufficient server-side metrics data for 1703 upgrade
                if (CheckIsAllowResendBlob())
                {
                    return bRes;
                }

                // Do not send the PostData if the UserChoices not exist.
                if (OOBEInfo.UserChoicesXMLExists())
                {
                    // if we're processing a starter account, bail out of this process.
                    // we don't want to check for conditional support for LID if we're handling 
                    // a starter account
                    if (!String.IsNullOrWhiteSpace(
                         RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount")))
                    {
                        return bRes;
                    }

                    bool needSendBlob = true;
                    //"IsAlreadySendBlob" for blob resend, and "OOBEProcessed" for send blob at first
                    string registryToCheck = string.Empty;

                    // The marker name chosen here is also handed to CreateAccountV2, which records
                    // it once a post gets HTTP 200. So OOBEProcessed tracks the first send when
                    // registration is allowed, and IsAlreadySendBlob tracks a resend when it is
                    // not.
                    if (AllowRegisterLID())
                    {
                        registryToCheck = "OOBEProcessed";
                        if (!String.IsNullOrWhiteSpace(
                            RegistryAccessEx.ReadRegistryValueFromOOBE(registryToCheck)))
                        {
                            string lidResult = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");
                            if (!String.IsNullOrEmpty(lidResult))
                            {
                                // These comparisons are exact and case-sensitive, unlike
                                // IsDoneToRegisterAction. For example, a set OOBEProcessed marker
                                // with result "queue" skips the post; with "Queue" it posts again.
                                if (lidResult == "gov"
                                    || lidResult == "success"
                                    || lidResult == "already exists"
                                    || lidResult == "queue"
                                    || lidResult == "failure")
                                {
                                    needSendBlob = false;
                                }

                                // "invalidemail" blocks a resend only when the user settings
                                // report opt-out or starter creation. Otherwise the blob is sent
                                // again.
                                if (lidResult == "invalidemail"
                                    && EvritraIDUserSettings.GetInstance().IsLogOptin_outOrCreateStarter())
                                {
                                    needSendBlob = false;
                                }
                            }                            
                        }
                    }
                    else
                    {
                        registryToCheck = "IsAlreadySendBlob";
                        // When registration is not allowed, the post is skipped only when both the
                        // IsAlreadySendBlob marker is set and the user settings report opt-out or
                        // starter creation.
                        if (!String.IsNullOrWhiteSpace(
                            RegistryAccessEx.ReadRegistryValueFromOOBE(registryToCheck))
                            &&
                            EvritraIDUserSettings.GetInstance().IsLogOptin_outOrCreateStarter()
                            )
                        {
                            needSendBlob = false;
                        }
                    }

                    // When needSendBlob ends up false, the completion metrics are not reported on
                    // this call either.
                    if (needSendBlob)
                    {
                        bRes = CreateAccountV2(registryToCheck);
                        if (bRes)
                        {
                            Thread.Sleep(200);
                        }
                        else
                        {
                            Logger.Warn("Failed to request http, register failed.");
                        }
                        // Runs after both successful and failed posts, so the completion metrics
                        // are still reported when the server could not be reached.
                        ReporetRegistrationAndComplete();
                    }
                }
                else
                {
                    //Post complete if usser chioce is not existed
                    ReporetRegistrationAndComplete();
                }
            }
            catch
            {
                Logger.Info($"OOBERegisterLIDProcess() crashed...");
            }

            return bRes;
        }

        /// <summary>
        /// Order matters here. The gate decides whether anything runs, registration may write
        /// EvritraID, and ProcessThirdPartyInfo at the end reads that value within the same call.
        /// </summary>
        public bool CheckToOOBEProcess()
        {
            bool bRes = false;
            Logger.Info($"Try to CheckToOOBEProcess()...");
            // check if it is the PatchPass2
            if (!IsAccessCreateID(ref bRes))
            {
                return bRes;
            }


            // do OOBE process to register...
            bRes = OOBERegisterLIDProcess(); 


            // The one-time guard relies on RecordFirstBoot making GetFirstBoot return a value on
            // later calls. The FirstBootComplete metric has no registry marker of its own.
            if (!_mDate.GetFirstBoot().HasValue)
            {
                Logger.Info($"It is first boot in OOBE addin.");

                //record the first boot time
                _mDate.RecordFirstBoot();

                // Do it only one time at first boot
                // send OOBE metric 'FirstBootComplete'
                PostFirstBootCompleteMetric();
            }
            else
            {
                Logger.Info($"It is NOT the first boot in OOBE addin.");
            }

            //if day1 device activated event has never send, send it
            if (string.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("UpdateDay1DeviceActived")))
            {
                if (AllowRegisterLID())
                {
                    PostDeviceActivated(true);
                }
                else
                {
                    PostDeviceActivated(false);
                }
            }
            else
            {
                Logger.Info("Aready did day1 device activated event, it do not need send again.");
            }

            ProcessThirdPartyInfo();

            Logger.Info("CheckToOOBEProcess() end...");


            return bRes;
        }

        /// <summary>
        /// Sends the add-in updated event when the stored FromVersion is missing or differs from
        /// the running version. PostOOBEAddinUpdated then stores the running version, so the event
        /// fires once per version change.
        /// </summary>
        public void CheckIsSendOOBEAddinUpdated()
        {
            // send OOBEAddinUpdated Event
            string oldOobeAddinVersion = RegistryAccessEx.ReadRegistryValueFromOOBE("FromVersion");
            if (string.IsNullOrEmpty(oldOobeAddinVersion) || oldOobeAddinVersion != SystemInfo.GetInstance().OobeVersion)
            {
                PostOOBEAddinUpdated();
            }
        }

        /// <summary>
        /// Posts the registration blob, parses the reply, writes the account outcome to the
        /// registry and records a result string under "TryRegister". It returns true only for HTTP
        /// 200 with a response that parsed.
        /// </summary>
        public bool CreateAccountV2(String strRegistryName)
        {
            bool bRes = false;
            try
            {
                Logger.Info($"Try to do CreateAccountV2()...");

                // A new PostXML is made for each call, so GetLastHTTPStatus and
                // GetLastResponseBody below reflect only this post.
                PostXML createClient = new PostXML(_win10OOBEUrl);

                // Every branch that reaches SetOOBEHasBeenProcessed replaces this value. If an
                // exception is thrown first, nothing is recorded under "TryRegister".
                string resultLID = "NA-unknown";

                POSTEvritraIDString(this._oobeInfo, this._lenovoIdData, createClient, _mDate);

                // HttpStatusCode.Unused is treated as "no response at all". POSTEvritraIDString
                // uses the same test to decide whether to stamp LIDConnect.
                System.Net.HttpStatusCode httpRes = createClient.GetLastHTTPStatus();
                if (httpRes != System.Net.HttpStatusCode.Unused)
                {
                    if (httpRes == System.Net.HttpStatusCode.OK)
                    {
                        // The marker is written as soon as HTTP 200 arrives, before parsing. A
                        // reply that fails to parse still counts as sent for
                        // OOBERegisterLIDProcess.
                        RegistryAccessEx.DoneSendOOBEMetrics(strRegistryName);

                        String createResult = createClient.GetLastResponseBody();
                        String logResult = "version=" + Assembly.GetExecutingAssembly().GetName().Version.ToString();
                        // Only the assembly version is stored here. The response body itself goes
                        // to SetCreateEvritraIDResponse.
                        _lenovoIdData.SaveCreateLIDResponse(logResult);

                        _lenovoIdData.SetCreateEvritraIDResponse(createResult);
                        if (!_lenovoIdData.EvritraIDResponseParseFailure)
                        {
                            bRes = true;
                            _lenovoIdData.SaveRegisterDevice();
                            // InOOBEFullName and the result string are written for every parsed
                            // reply, even when the reply carries no account ID.
                            RegistryAccessEx.SetRegistryValueInOOBE("InOOBEFullName", this._lenovoIdData.GetOOBEFullNameInResponse());
                                    
                            resultLID = this._lenovoIdData.GetResponseLIDResult();

                            _accountId = this._lenovoIdData.GetResponseResultAccountID();
                            // A status of "enabled" stores the account ID as EvritraID.
                            // "auto-enabled" stores a timestamp as StarterAccount, which makes
                            // OOBERegisterLIDProcess stop early and GetStarterAccount return an ID
                            // on later calls. Any other status writes neither value.
                            if (!string.IsNullOrEmpty(_accountId))
                            {
                                if (this._lenovoIdData.ResponseResultCreatelidaccountStatus == "enabled")
                                {
                                    //Set Registry value for response LID account
                                    RegistryAccessEx.SetRegistryValueInOOBE("EvritraID", _accountId);
                                }
                                else if (this._lenovoIdData.ResponseResultCreatelidaccountStatus == "auto-enabled")
                                {
                                    //Set Registry value for response Starter account timestamp
                                    RegistryAccessEx.SetRegistryValueInOOBE("StarterAccount", _mDate.NowString);
                                }
                            }
                        }
                        else
                        {
                            resultLID = "failure";
                            Logger.Info($"Http respone error.");
                        }
                        Logger.Info($"Evritra id:" + _accountId + ", result="+ resultLID);
                    }
                    else
                    {
                        // Any status other than 200, such as 500, is recorded with the same
                        // "server not found" result as a timeout.
                        resultLID = "server not found";
                        Logger.Error($"Http status is Unused.");
                    }
                }
                else
                {
                    resultLID = "server not found";
                    Logger.Error($"Http request time out.");
                }

                _oobeInfo.SetOOBEHasBeenProcessed("TryRegister", resultLID);
            }
            catch
            {
                Logger.Error($"The function CreateAccountV2 was cached.");
            }

            return bRes;
        }

        /// <summary>
        /// Re-sends registration when the PostData query string kept in the registry has an empty
        /// model or serial value, and then removes PostData. It returns true only when that resend
        /// succeeds.
        /// </summary>
        public bool TryFixSNMtmInEmptyInEarlierRelease()
        {
            bool bRes = false;

            try {
                string postString = _oobeInfo.GetPostDataInReg();
                if (string.IsNullOrEmpty(postString))
                {
                    Logger.Info($"The PostData key is empty.");
                    return bRes;
                }                

                bool bResend = false;
                int pos = -1;
                int pos_new = -1;

                // For example, in "a=1&model=&serial=X&b" the value "&model=" is found at 3, the
                // next "&" is at 10, and 10 - 3 - 7 = 0, so the model is empty and a resend is
                // needed.
                pos = postString.IndexOf("&model=");
                // pos > 0 means a match at index 0 is not examined. A parameter with no "&" after
                // it (the last one) is not checked either, because pos_new stays -1.
                if (pos > 0)
                {
                    pos_new = postString.IndexOf("&", pos + "&model=".Length);
                    if (pos_new > 0)
                    {
                        if (string.IsNullOrEmpty(postString.Substring(pos + "&model=".Length, pos_new - pos - "&model=".Length)))
                        {
                            bResend = true;
                        }
                    }
                }
                if (!bResend)
                {
                    pos = postString.IndexOf("&serial=");
                    if (pos > 0)
                    {
                        pos_new = postString.IndexOf("&", pos + "&serial=".Length);
                        if (pos_new > 0)
                        {
                            if (string.IsNullOrEmpty(postString.Substring(pos + "&serial=".Length, pos_new - pos - "&serial=".Length)))
                            {
                                bResend = true;
                            }
                       }
                    }
                }

                if (bResend)
                {
                    Logger.Info($"It finds the SN or MTM is empty, it will send again registration data to oobe server.");
                    // it needs to send registration data again.....
                    bResend = CreateAccountV2("OOBEProcessed");
                    // PostData is removed only when the resend succeeds. A failed resend keeps it,
                    // so a later call finds the empty field again and retries.
                    if(bResend)
                    {
                        bRes = true;
                        RegistryAccessEx.DeleteRegistryValueInOOBE("PostData");
                        Logger.Info($"It deletes the PostData key in registry.");
                    }
                }
                else
                    {
                    // the data is normal.
                    RegistryAccessEx.DeleteRegistryValueInOOBE("PostData");
                    Logger.Info($"It deletes the PostData key in registry.");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("TryFixSNMtmInEmptyInEarlierRelease(), exception=" + ex.Message.ToString());
            }

            return bRes;
        }

        /// <summary>
        /// GetMTM, GetBrand, GetSubbrand, GetFamily and GetSN return an empty string instead of
        /// failing when no SystemInfo instance was obtained.
        /// </summary>
        public string GetMTM()
        {
            if (this._sysInfo == null)
            {
                return string.Empty;
            }

            return this._sysInfo.ModelNumber;
        }

        public string GetBrand()
        {
            if (this._sysInfo == null)
            {
                return string.Empty;
            }

            return this._sysInfo.Brand;
        }
        public string GetSubbrand()
        {
            if (this._sysInfo == null)
            {
                return string.Empty;
            }

            return this._sysInfo.Subbrand;
        }
        public string GetFamily()
        {
            if (this._sysInfo == null)
            {
                return string.Empty;
            }

            return this._sysInfo.Family;
        }

        public string GetSN()
        {
            if (this._sysInfo == null)
            {
                return string.Empty;
            }
            return this._sysInfo.SerialNumber;
        }

        public string GetLoction()
        {
            return this._sysInfo.Location;
        }

        public string GetLocationGeoId()
        {
            return this._sysInfo.LoationGeoId;
        }
        public string GetStarterAccount()
        {            
            // The ID comes from the response held by the EvritraIDData field. When the
            // StarterAccount marker is blank, null is returned rather than an empty string.
            if (!String.IsNullOrWhiteSpace(
                  RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount")))
            {
                return this._lenovoIdData.ResponseResultCreatelidaccountId;
            }

            return null;
        }

        public bool GetMarketOptPreCheckboxValue()
        {
            // The default state of the marketing checkbox depends only on the location geo ID, as
            // judged by CMarketingCheck.
            return CMarketingCheck.IsChecking(this.GetLocationGeoId());
        }

        // metrics Module of Post Marketing microservice function
        public void PocessMarketingOpt(string email, string userid, string isChecked)
        {
            // Posts the user's marketing choice with up to three attempts, and stores what the
            // server returned. It can skip the post entirely when an earlier attempt has already
            // been processed.
            Logger.Info($"Pocess Marketing Opt...");

            // When GetMarketingOptProcessEmail(email) is true, the post always happens. Otherwise
            // it is skipped if a resend is not allowed or a result is already recorded.
            if (!RegistryAccessEx.GetMarketingOptProcessEmail(email))
            {
                if (!RegistryAccessEx.GetMarketingOptProcessAllowResend()
                    || RegistryAccessEx.GetMarketingOptProcessResult())
                {
                    // no need to send again;
                    Logger.Info($"PocessMarketingOpt(), already process the marketing opt.");
                    return;
                }
            }

            // A separate EvritraIDData instance is used, so parsing the marketing reply leaves the
            // registration response in the shared field unchanged.
            EvritraIDData mktOpt = new EvritraIDData();

            String postData = mktOpt.BuildMarketingOptParameter(email, userid, isChecked,
                                            this._oobeInfo.GetOOBEPageVersion());
            
            PostXML marketing = new PostXML(_win10OOBEUrl);
            int retryCount = 3;
            bool bRes = false;
            // retryCount is checked and then decremented, so attempts run at 3, 2 and 1, three in
            // all. A 3000 ms sleep follows every failure, including the last, so all failures wait
            // about 9 seconds in total.
            while(retryCount-- > 0)
            {
                if (marketing.PostData(postData, null) == HttpStatusCode.OK)
                {
                    bRes = true;
                    break;
                }
                Logger.Warn("Failed to request http when procss marketing opt, try again after sleeping milliseconds=" + 3000.ToString());
                Thread.Sleep(3000);
            }                        
            // The reply is parsed and its resend flag, email and status are stored only after an
            // HTTP 200. When all attempts fail, nothing is written.
            if (bRes)
            {                
                string strResponse = marketing.GetLastResponseBody();
                mktOpt.ParseMarketingOptResponse(strResponse);
                bool bResend = mktOpt.IsResponseResultMarketingOptResend();
                string responseEmail = mktOpt.GetResponseMarketOptEmail();
                string responseStatus = mktOpt.GetResponseMarketOptStatus();
                RegistryAccessEx.SetMarketingOptProcessResult(bResend, responseEmail, responseStatus);

                Logger.Info("Done for pocess Marketing Opt ");
            }
            else
            {
                Logger.Info($"Error on Pocess Marketing Opt, fail to requery.");
            }
            
        }

        public void ProcessThirdPartyInfo()
        {
            Logger.Info($"Processing ThirdParty Info...");
            // Only when the protect choice is checked is the third-party "Email" value filled with
            // the stored EvritraID. An existing value is never overwritten, and an empty ID writes
            // nothing.
            bool bAllow = this.AllowProtectStuff();
            string strEvritraID = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraID");

            if (bAllow)
            {
                //get McAfee Email info
                if (String.IsNullOrEmpty(RegistryAccessEx.GetMcAfeeValueInRegistry("Email")))
                {
                    //Set McAfee Email to Evritra ID
                    if (!String.IsNullOrEmpty(strEvritraID))
                    {
                        RegistryAccessEx.SetMcAfeeValueInRegistry("Email", strEvritraID);
                    }
                }
            }
            else
            {
                Logger.Info($"ProcessThirdPartyInfo() It do not allow thirdparty to process.");
            }
        }


        // For Launcher team
        public void SetResultForCopyXmlFileToLID(bool bRes)
        {
            // The result is stored as the text "true" or "false", which the matching getter
            // compares without regard to case.
            string strRes = "false";
            if (bRes)
            {
                strRes = "true";
            }

            RegistryAccessEx.SetRegistryValueInOOBE("SuccessToLIDUAP", strRes);
        }

        // For Companion team
        public void SetResultForCopyXmlFileToCompanion(bool bRes)
        {
            string strRes = "false";
            if (bRes)
            {
                strRes = "true";
            }

            RegistryAccessEx.SetRegistryValueInOOBE("SuccessToCompanion", strRes);
        }

        // For Launcher team
        public bool GetResultForCopyXmlFileToLID()
        {
           // A missing value makes String.Compare return non-zero, so the getter reports false
           // rather than throwing. Exceptions from the registry read are logged and also give
           // false.
           bool bRes = false;
           string value = String.Empty;
           try
            {
                value = RegistryAccessEx.ReadRegistryValueFromOOBE("SuccessToLIDUAP");
                if (String.Compare("true", value, true, CultureInfo.InvariantCulture) == 0)
                {
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetResultForXmlFileToLID(), exception=" + ex.Message.ToString());
            }

            return bRes;
        }

        // For Companion team
        public bool GetResultForCopyXmlFileToCompanion()
        {
            // Works like the LID getter on the SuccessToCompanion value. Missing, "false" or
            // unreadable values all give false.
            bool bRes = false;
            string value = String.Empty;

            try
            {
                value = RegistryAccessEx.ReadRegistryValueFromOOBE("SuccessToCompanion");
                if (String.Compare("true", value, true, CultureInfo.InvariantCulture) == 0)
                {
                    bRes = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("GetResultForXmlFileToLID(), exception=" + ex.Message.ToString());
            }

            return bRes;
        }

        public void StoreXmlFileToLID(string data)
        {
           
            // Null or empty data is ignored, so a value stored earlier under XmlFileToLIDUAP stays
            // in place.
            if (String.IsNullOrEmpty(data))
            {
                return;
            }
            RegistryAccessEx.SetRegistryValueInOOBE("XmlFileToLIDUAP", data);
            return;
        }

        public string GetXmlFileToLID()
        {
            return RegistryAccessEx.ReadRegistryValueFromOOBE("XmlFileToLIDUAP");
        }

        /// <summary>
        /// A null url makes PostData use the address given to the PostXML constructor.
        /// </summary>
        private static void POSTEvritraIDString(OOBEInfo oobe, EvritraIDData lenovoid, PostXML createEvritraID, DateCheck date)
        {
            // We are not using the last boot time...

            string url = null;

            // The parameter string is built from the user-data blob, the session-key blob and the
            // page version, with the last two arguments passed as empty strings.
            string createString = lenovoid.BuildCreateParameterString_v2(
                                        oobe.ReadUserDataBlob(),
                                        oobe.ReadSessionKeyBlob(),
                                        oobe.GetOOBEPageVersion(),
                                        "",
                                        "");
            createEvritraID.PostData(createString, url);

            // LIDConnect is stamped in the sortable "s" format for any HTTP reply, including error
            // statuses. It is only skipped when no reply arrived at all.
            if (createEvritraID.GetLastHTTPStatus() != HttpStatusCode.Unused)
            {
                RegistryAccessEx.SetRegistryValueInOOBE("LIDConnect", date.Now.ToString("s", CultureInfo.InvariantCulture));

                Logger.Info($"If I EVER connect to Jordan's server - remember that and do NOT return a \"Sever_Not_Found\".");
            }
        }

        // This is to report the Registration and EvritraID Complete whenever OOBEPlugin be invoked        
        private void ReporetRegistrationAndComplete()
        {
            // Each completion metric is posted only while its Done marker is empty. The post
            // methods write the marker only after posting without an exception, so a failed post
            // is retried the next time the plug-in runs.
            if (String.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("DoneEvritraIDComplete")))
            {
                //Do reporting 'EvritraIDComplete'
                PostEvritraIDCompeteMetric();

            }
            if (String.IsNullOrEmpty(RegistryAccessEx.ReadRegistryValueFromOOBE("DoneRegistrationComplete")))
            {
                //Do reporting 'RegistrationComplete'
                PostRegistrationCompleteMetric();
            }
        }

        //it is for the registration blob resend
        private bool CheckIsAllowResendBlob()
        {
            //checking for insufficient server-side metrics data for 1703 upgrade
            try
            {
                // FirstBoot is stored in the "s" format. A missing value returns false, and an
                // empty or badly formed value makes ParseExact throw, which is caught and also
                // returns false.
                string timeRegistry_first_boot = null;
                if ((timeRegistry_first_boot = RegistryAccessEx.ReadRegistryValueFromOOBE("FirstBoot")) != null)
                {
                    DateTime firstBootTime = DateTime.ParseExact(timeRegistry_first_boot, "s", System.Globalization.CultureInfo.InvariantCulture);//round trip format, maintains date time value through conversions.

                    DateTime endTime = DateTime.ParseExact("2017-03-20", "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                    TimeSpan controlTime = endTime - firstBootTime;
                    // Days counts whole days. A first boot 36 hours before the cutoff gives Days =
                    // 1 and true; 12 hours before gives 0 and false; any boot after the cutoff
                    // gives a negative count and false.
                    if (controlTime.Days > 0)
                    {
                        return true;
                    }
                }

            }
            catch
            {
                Logger.Info($"CheckAllowResendBlob() crashed...");
            }
            return false;
        }

        private void PostFirstBootCompleteMetric()
        {
            Logger.Info($"PostFirstBootCompleteMetric()...");
            try
            {
                // One is added so the first day after first boot reports "1" rather than "0". The
                // same offset is used in PostRegistrationCompleteMetric.
                int firstBootDaysNum = _mDate.GetDaysSinceFirstBoot() + 1;//Get days after 1st boot

                String totalDurationMetric = firstBootDaysNum.ToString();

                String registrationSTDoAccountMetric = this.IsLiveIDAccount() ? "liveid" : "local";

                string LIDMetric = OOBEInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_LID);

                // The LID checkbox result is sent twice, as both the LID metric and the complete
                // metric.
                string EvritraIDComplete = LIDMetric;

                string ProtectmystuffComplete = OOBEInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_Protect);

                string MarketingCheck = OOBEInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_MarketOpt);

                string ErrorCode_EmailOnly = _lenovoIdData.GetResponseTextboxEmailStatus();

                string addInWin10Version = RegistryAccessEx.ReadRegistryValueForVersion();

                string EnablejidState_FullNameOnly = _lenovoIdData.GetResponseTextboxFullNameStatus();
                string EnableLIDResultReport = "empty";

                String FirstBoot_Timestamp = _mDate.GetOOBEDate();


                string WeeklyPingToggle = OOBEInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_Telemetry);

                // No registry marker is written here. The only guard against sending this again is
                // the first-boot check in CheckToOOBEProcess.
                OOBEMetricsEx.GetInstance().PostFirstBootCompleteQl(totalDurationMetric, registrationSTDoAccountMetric, LIDMetric, EvritraIDComplete, ProtectmystuffComplete,
                    MarketingCheck, ErrorCode_EmailOnly, addInWin10Version, EnablejidState_FullNameOnly, EnableLIDResultReport, FirstBoot_Timestamp, WeeklyPingToggle);
            }
            catch (Exception e)
            {
                Logger.Info($"PostFirstBootCompleteMetric, exception:" + e.Message.ToString());
            }
        }

        private void PostRegistrationCompleteMetric()
        {
            Logger.Info($"PostRegistrationCompleteMetric()...");
            try
            {

                // The result is chosen in priority order, and the first match wins. An error
                // response becomes "timeout" once firstBootDaysNum reaches 90 (89 days since first
                // boot), and stays "failure" at 89 or less.
                string registrationResult = "failure";

                int firstBootDaysNum = _mDate.GetDaysSinceFirstBoot() + 1;//Get days after 1st boot

                if (_lenovoIdData.IsResponseResultSuccessRegistration())
                {
                    registrationResult = "success";
                }
                else if (_lenovoIdData.IsResponseResultEmailGov())
                {
                    registrationResult = "gov";
                }
                else if (_lenovoIdData.IsResponseResultRegistrationAlreadyExists())
                {
                    registrationResult = "already exists";
                }
                else if (_lenovoIdData.IsResponseResultErrorRegistration() && firstBootDaysNum >= 90)
                {
                    registrationResult = "timeout";
                }
                else if (_lenovoIdData.IsResponseResultErrorRegistration())
                {
                    registrationResult = "failure";
                }
                else if (AllowRegisterLID())
                {
                    registrationResult = "failure";
                }
                else
                {
                    registrationResult = GetLIDResult();
                }

                string addInWin10Version = RegistryAccessEx.ReadRegistryValueForVersion();

                string registrationTimeStamp = _mDate.GetOOBEDate();

                OOBEMetricsEx.GetInstance().PostRegistrationCompleteQl(registrationResult, addInWin10Version, registrationTimeStamp);
                RegistryAccessEx.DoneSendOOBEMetrics("DoneRegistrationComplete");
            }
            catch (Exception e)
            {
                Logger.Info($"PostRegistrationCompleteMetric, exception:" + e.Message.ToString());
            }
        }

        /// <summary>
        /// Describes why no registration happened: "unknown" without the UserChoices XML, "not
        /// offered" when the checkbox value is exactly that string, and "disabled" otherwise.
        /// </summary>
        private string GetLIDResult()
        {
            string strRes = "disabled";
            if (!OOBEInfo.UserChoicesXMLExists())
            {
                strRes = "unknown";
            }
            else if (_oobeInfo.GetUserChoice_checkboxLID_value() == "not offered")
            {
                strRes = "not offered";
            }
            else
            {
                strRes = "disabled";
            }
                        
            return strRes;
        }

        private void PostEvritraIDCompeteMetric()
        {
            Logger.Info($"PostEvritraIDCompeteMetric()...");
            try
            {
                string lenovoIDResult = null;
                // The stored EvritraIDResult string, for example "queue" or "gov", is sent as it
                // is. GetLIDResult supplies a value only when it is missing or empty.
                lenovoIDResult = RegistryAccessEx.ReadRegistryValueFromOOBE("EvritraIDResult");

                if (String.IsNullOrEmpty(lenovoIDResult))
                {
                    lenovoIDResult = GetLIDResult();
                }

                string addInWin10Version = RegistryAccessEx.ReadRegistryValueForVersion();

                string lenovoIDTimeStamp = _mDate.GetOOBEDate();

                OOBEMetricsEx.GetInstance().PostEvritraIDCompleteQl(lenovoIDResult, addInWin10Version, lenovoIDTimeStamp);
                RegistryAccessEx.DoneSendOOBEMetrics("DoneEvritraIDComplete");
            }
            catch (Exception e)
            {
                Logger.Info($"PostEvritraIDCompeteMetric, exception:" + e.Message.ToString());
            }
        }


        private void PostDeviceActivated(bool isChecked)
        {
            Logger.Info($"PostDeviceActivated()...");
            try
            {
                // This timestamp is later parsed as "yyyy-MM-dd". If GetOOBEDate returns another
                // format, the day difference below becomes null.
                string deviceActivatedTimestamp = _mDate.GetOOBEDate();

                string manufacturingDate = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGDATE");

                if (isChecked)
                {
                    string CSUPtimeMetric = null;
                    string RTCtimeMetric = null;
                    string partitionMetric = null;
                    string preloadMetric = "Win10 Preload";
                    string deviceLocationMetric = null;

                    string buildDate = RegistryAccessEx.ReadRegistryFromMachineInfo("CSUP");
                    string buildDateNew = String.Empty;
                    // CSUP and MFGDATE are read as "MM-dd-yyyy" and reformatted to "yyyy-MM-dd"
                    // only when both parse. Any parse failure leaves buildDateNew null.
                    if (!string.IsNullOrEmpty(buildDate) && !string.IsNullOrEmpty(manufacturingDate))
                    {
                        try
                        {
                            DateTime dtBuildDate = DateTime.ParseExact(buildDate, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture);
                            DateTime dtManufacturingDate = DateTime.ParseExact(manufacturingDate, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture);

                            buildDate = dtBuildDate.ToString("yyyy-MM-dd");
                            manufacturingDate = dtManufacturingDate.ToString("yyyy-MM-dd");

                            // The absolute day count between activation and manufacturing.
                            // Activation 30 days after manufacturing gives "30", and because of
                            // Math.Abs a date 30 days before also gives "30".
                            buildDateNew = (System.Math.Abs((DateTime.ParseExact(deviceActivatedTimestamp, "yyyy-MM-dd", CultureInfo.InvariantCulture) - dtManufacturingDate).Days)).ToString();
                        }
                        catch
                        {
                            buildDateNew = null;
                        }
                    }

                    CSUPtimeMetric = buildDateNew;

                    RTCtimeMetric = manufacturingDate;

                    // no - MFGLOC
                    //from - plugin
                    deviceLocationMetric = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGLOC");

                    // no - PFS
                    //from - plugin
                    partitionMetric = RegistryAccessEx.ReadRegistryFromMachineInfo("PFS");

                    //MFGPART
                    //from - plugin
                    string partnumberMetric = RegistryAccessEx.ReadRegistryFromMachineInfo("MFGPART");
                    try
                    {
                        if (!String.IsNullOrEmpty(partnumberMetric))
                        {
                            // Part numbers stored on separate lines are joined with commas. A
                            // missing value, or a failure while joining, is sent as "empty".
                            partnumberMetric = partnumberMetric.Replace("\r\n", ",");
                        }
                        else
                        {
                            partnumberMetric = "empty";
                        }
                    }
                    catch
                    {
                        partnumberMetric = "empty";
                    }

                    //send days after first boot because of metrics project requirement
                    OOBEMetricsEx.GetInstance().PostDeviceActivedQl(CSUPtimeMetric, RTCtimeMetric, deviceLocationMetric, buildDate,
                        partitionMetric, partnumberMetric, preloadMetric, deviceActivatedTimestamp);
                }
                else
                {                    
                    // The short payload carries only the reformatted manufacturing date, the LID
                    // checkbox result and the timestamp. An unparsable date is sent as null.
                    if (!String.IsNullOrEmpty(manufacturingDate))
                    {
                        try 
                        {
                            manufacturingDate = DateTime.ParseExact(manufacturingDate, "MM-dd-yyyy", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                        }
                        catch
                        {
                            manufacturingDate = null;
                        } 
                    }

                    string lidResult = OOBEInfo.GetMetrics_Checkbox_Result(_oobeInfo.UserChoice_Checkbox_LID);
                    OOBEMetricsEx.GetInstance().PostDeviceActivedQl(manufacturingDate, lidResult, deviceActivatedTimestamp);
                }

                // The marker is written after either payload is posted. An exception anywhere
                // above skips it, so CheckToOOBEProcess will try again on a later call.
                RegistryAccessEx.DoneSendOOBEMetrics("UpdateDay1DeviceActived");
            }
            catch (Exception e)
            {
                Logger.Info($"PostDeviceActivated, exception:" + e.Message.ToString());
            }
        }


        private void PostOOBEAddinUpdated()
        {
            Logger.Info($"PostOOBEAddinUpdated()...");
            // The previous version is "neverinstalled" on the plug-in's first run, the stored
            // FromVersion otherwise, or "downlevel" when that value is missing.
            string updateFromVersion = null;

            if (RegistryAccessEx.IsCheckPluginFirstRun())
            {
                updateFromVersion = "neverinstalled";
            }
            else
            {
                updateFromVersion = RegistryAccessEx.ReadRegistryValueFromOOBE("FromVersion");
                if (String.IsNullOrEmpty(updateFromVersion))
                {
                    updateFromVersion = "downlevel";
                }
            }

            //get Audit Date
            string strAuditDate = RegistryAccessEx.ReadRegistryFromMachineInfo("AuditDate");
            // AuditDate is read in the "s" format and reduced to "yyyy-MM-dd". A missing or
            // unparsable value is sent as "empty".
            if (String.IsNullOrEmpty(strAuditDate))
            {
                strAuditDate = "empty";
            }
            else
            {
                try
                {
                    strAuditDate = DateTime.ParseExact(strAuditDate, "s", System.Globalization.CultureInfo.InvariantCulture).ToString("yyyy-MM-dd");
                }
                catch (Exception e)
                {
                    strAuditDate = "empty";
                    Logger.Info($"PostDeviceActivated, exception:" + e.Message.ToString());
                }
            }

            //get LID result
            String allowedLID = null;
            // The order of checks matters. A starter account wins over the LID choice, and an
            // allowed LID reports "resend" until OOBEProcessed has been written by a successful
            // post.
            if (!string.IsNullOrWhiteSpace(
                 RegistryAccessEx.ReadRegistryValueFromOOBE("StarterAccount")))
            {
                allowedLID = "starter";
            }
            else
            if (AllowRegisterLID())
            {
                if (String.IsNullOrWhiteSpace(RegistryAccessEx.ReadRegistryValueFromOOBE("OOBEProcessed")))
                { allowedLID = "resend"; }
                else
                { allowedLID = "yes"; }
            }
            else
            {
                allowedLID = "no";
            }

            String installIssueType = null;
            // Missing MachineInfo data means "shrinkwrap". Otherwise the preload check chooses
            // "preload" or "upgrade".
            if (RegistryAccessEx.IsCheckExistForMachineInfo())
            {
                if (RegistryAccessEx.IsCheckWin10Preload())
                {

                    installIssueType = "preload";
                }
                else
                {
                    installIssueType = "upgrade";
                }
            }
            else{
                installIssueType = "shrinkwrap";
            }

            String installationType = "upgrade";
            if (RegistryAccessEx.IsCheckPluginFirstRun())
            {
                installationType = "firstinstall";
            }

            String timestamp = _mDate.GetOOBEDate();

            // Unlike the other Post methods, this one has no try block, so an exception from the
            // metrics or registry calls reaches the caller of CheckIsSendOOBEAddinUpdated.
            OOBEMetricsEx.GetInstance().PostOOBEPluginUpdateQl(updateFromVersion, allowedLID, strAuditDate, installIssueType, installationType, timestamp);

            //for record oobe addin version
            RegistryAccessEx.SetRegistryValueInOOBE("FromVersion", SystemInfo.GetInstance().OobeVersion);

            RegistryAccessEx.DoneSendOOBEMetrics("DoneOOBEAddinUpdated");
        }

        private bool IsLiveIDAccount()
        {
            // A new LiveID object is made on every call. PostFirstBootCompleteMetric maps its
            // answer to "liveid" or "local".
            LiveID liveId = new LiveID(true);
            return liveId.IsHasLiveID();
        }

        /// <summary>
        /// Get a setting corresponding to the settingName for the addin from the addinmanifest file using the AddinEnvironment
        /// </summary>
        /// <param name="settingName">name of the setting</param>
        /// <param name="defaultValue">value to be returned if setting not found</param>
        /// <returns>setting value</returns>
        internal static string GetSettingFromAddinManifest(string settingName, string defaultValue = "")
        {
            string value = defaultValue;

            try
            {
                // Setup runs only when the cloud settings are not yet available, so repeated
                // lookups reuse the settings already loaded. If they are still null after setup,
                // the default value is returned.
                if (AddinEnvironment.CloudSettings == null)
                {
                    AddinEnvironment.Setup("OblaVan");
                }

                if (AddinEnvironment.CloudSettings != null)
                {
                    value = AddinEnvironment.CloudSettings[settingName];
                }
            }
            catch (Exception ex)
            {
                // Any failure during setup or lookup is logged as a warning, and the caller still
                // gets the default value.
                Logger.Warn("GetSettingInAddinManifest for key " + settingName + " failed for exception: " + ex.Message);
            }

            return value;
        }
    }
}
