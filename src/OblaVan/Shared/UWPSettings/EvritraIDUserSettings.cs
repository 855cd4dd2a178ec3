using Evritra.VantageService.Utilities.LogUtil;
using System;
using System.Xml;

namespace OblaVan.Shared.UWPSettings
{
    /// <summary>
    /// The EvritraID app's user settings file, EvritraID_User_Settings.xml:
    /// &lt;EvritraIDUserSettings&gt;&lt;LogOptinOut&gt;true&lt;/LogOptinOut&gt;&lt;CreateStarter&gt;false&lt;/CreateStarter&gt;&lt;/EvritraIDUserSettings&gt;
    /// </summary>
    public class EvritraIDUserSettings
    {
        private static readonly EvritraIDUserSettings _instance = new EvritraIDUserSettings();
        private XmlDocument _settings;

        public static EvritraIDUserSettings GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// True when the file loaded; otherwise no settings are held.
        /// </summary>
        public bool Init(string settingFile)
        {
            _settings = null;
            try
            {
                var settings = new XmlDocument { XmlResolver = null };
                settings.Load(settingFile);
                _settings = settings;
                return true;
            }
            catch (Exception ex)
            {
                Logger.Info("EvritraIDUserSettings.Init(), " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Whether the user opted out in the app or the app created a starter account.
        /// </summary>
        public bool IsLogOptin_outOrCreateStarter()
        {
            return IsTrue("LogOptinOut") || IsTrue("CreateStarter");
        }

        private bool IsTrue(string name)
        {
            string value = _settings?.DocumentElement?[name]?.InnerText;
            return string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
