using System.Collections.Generic;

namespace OblaVan.Shared.Utilities.Windows
{
    /// <summary>
    /// Whether the marketing box starts checked. Nations whose law asks for an explicit opt-in
    /// start unchecked; the others start checked.
    /// </summary>
    public static class CMarketingCheck
    {
        /// <summary>
        /// Windows geo ids of the nations whose marketing box starts checked: China, India, Japan
        /// and the United States.
        /// </summary>
        private static readonly HashSet<string> PreCheckedGeoIds = new HashSet<string> { "45", "113", "122", "244" };

        public static bool IsChecking(string geoId)
        {
            return geoId != null && PreCheckedGeoIds.Contains(geoId);
        }
    }
}
