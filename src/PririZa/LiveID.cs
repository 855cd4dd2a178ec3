/*
 * Reads the Windows account email and a local-account flag from values stored in the OOBE registry
 * area, and can rebuild them when the email is missing. Init reads the stored email first. Only
 * when it is absent and reloadIfEmpty is set does LoadLiveIDEmail derive both values, from the
 * WinLogon DefaultUserName or the first registry subkey name, and persist them through
 * WriteRegistryKeys.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security;
using System.Security.Principal;
using PririZa;
using Evritra.VantageService.Utilities.LogUtil;

namespace PririZa
{
    class LiveID
    {
        #region properties
        /// <summary>
        /// Null means unknown; it stays null unless a stored value parses as a boolean or
        /// LoadLiveIDEmail sets it.
        /// </summary>
        public bool? IsLocalAccount { get; private set; }
        public string LiveID_Email { get; private set; }
        #endregion

        #region constructure
        public LiveID(bool reloadIfEmpty = false)
        {
            IsLocalAccount = null;
            LiveID_Email = null;
            Init(reloadIfEmpty);
        }
        public bool Init(bool reloadIfEmpty)
        {
            // True when the email came from the registry; otherwise the fallback's result, or
            // false when no fallback was requested. IsLocalAccount never affects the result.
            bool result = false;
            #region Load LiveID email from registry
            LiveID_Email = RegistryAccessEx.ReadRegistryValueFromOOBE("LiveIDEmail");
            if (LiveID_Email != null)
            {
                result = true; // success load data from registry
            }
            else if (reloadIfEmpty)
            {
                // if NOT existed in registry, try to load data again.
                result = LoadLiveIDEmail();
            }
            #endregion
            #region Load IsLocalAccount from registry
            try
            {
                bool isLocalAccount;
                // This runs after any fallback, so a flag it just wrote is read back. A missing or
                // non-boolean value leaves IsLocalAccount unchanged.
                if (Boolean.TryParse(RegistryAccessEx.ReadRegistryValueFromOOBE("IsLocalAccount"), out isLocalAccount))
                {
                    IsLocalAccount = isLocalAccount;
                }
            }
            catch { }
            #endregion
            return result;
        }
        public bool WriteRegistryKeys()
        {
            // Nullable<bool>.ToString gives an empty string when there is no value, so a null flag
            // is stored as "" and reads back as null. The result is true only if every attempted
            // write succeeds.
            bool result = RegistryAccessEx.SetRegistryValueInOOBE("IsLocalAccount", IsLocalAccount.ToString().ToLowerInvariant());
            if (LiveID_Email != null && LiveID_Email.Length > 0)
            {
                result &= RegistryAccessEx.SetRegistryValueInOOBE("LiveIDEmail", LiveID_Email);
            }
            return result;
        }
        /// <summary>
        /// True when the registry has at least one subkey.
        /// </summary>
        public bool IsHasLiveID()
        {
            bool result = false;
            try
            {
                string[] keyNamesOfEmail = RegistryAccessEx.ReadSubKeyNamesFromRegistry();
                if (keyNamesOfEmail != null && keyNamesOfEmail.Length > 0)
                {
                    result = true;
                }
            }
            catch (Exception ex)
            {
            }
            return result;
        }
        private bool LoadLiveIDEmail()
        {
            bool result = false;
            try
            {
                // Assumes a local account until the case-insensitive prefix matches; for example
                // "MicrosoftAccount\name" yields the email "name".
                IsLocalAccount = true;
                string str = RegistryAccessEx.ReadRegistryValueString(@"Software\Microsoft\Windows NT\CurrentVersion\WinLogon", "DefaultUserName", false);
                if (str != null && str.StartsWith(@"MicrosoftAccount\", true, CultureInfo.InvariantCulture))
                {
                    IsLocalAccount = false;
                    try
                    {
                        LiveID_Email = str.Substring(@"MicrosoftAccount\".Length);
                    }
                    catch { }
                }

                if (LiveID_Email == null)
                {
                    // Reached only when DefaultUserName lacked the prefix. The first subkey name
                    // becomes the email and IsLocalAccount stays true.
                    string[] keyNamesOfEmail = RegistryAccessEx.ReadSubKeyNamesFromRegistry();
                    if (keyNamesOfEmail != null && keyNamesOfEmail.Length > 0)
                    {
                        LiveID_Email = keyNamesOfEmail[0];
                    }
                }
                result = WriteRegistryKeys();
            }
            catch
            {
                result = false;
            }
            return result;
        }
        #endregion
    }
}
