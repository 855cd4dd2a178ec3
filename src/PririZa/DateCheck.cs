using System;
using System.Globalization;

namespace PririZa
{
    /// <summary>
    /// The add-in's first boot, kept in the registry value FirstBoot in the "s" format, and the
    /// dates that the metrics derive from it.
    /// </summary>
    public class DateCheck
    {
        /// <summary>
        /// Preload data of a machine first booted before this day was already sent by an earlier
        /// plug-in.
        /// </summary>
        private static readonly DateTime PluginRunTimeCutoff = new DateTime(2016, 10, 10);

        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public string NowString
        {
            get { return Now.ToString("s", CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Null until RecordFirstBoot has run, or when the stored value is not in the "s" format.
        /// </summary>
        public DateTime? GetFirstBoot()
        {
            DateTime firstBoot;
            if (DateTime.TryParseExact(RegistryAccessEx.ReadRegistryValueFromOOBE("FirstBoot"), "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBoot))
            {
                return firstBoot;
            }
            return null;
        }

        public void RecordFirstBoot()
        {
            RegistryAccessEx.SetRegistryValueInOOBE("FirstBoot", NowString);
        }

        /// <summary>
        /// Whole days since the first boot; 0 before one is recorded.
        /// </summary>
        public int GetDaysSinceFirstBoot()
        {
            DateTime? firstBoot = GetFirstBoot();
            return firstBoot.HasValue ? (Now - firstBoot.Value).Days : 0;
        }

        /// <summary>
        /// The first boot as yyyy-MM-dd; today until one is recorded.
        /// </summary>
        public string GetOOBEDate()
        {
            return (GetFirstBoot() ?? Now).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the recorded first boot lies before 2016-10-10.
        /// </summary>
        public bool CheckPluginRunTime()
        {
            DateTime? firstBoot = GetFirstBoot();
            return firstBoot.HasValue && firstBoot.Value < PluginRunTimeCutoff;
        }
    }
}
