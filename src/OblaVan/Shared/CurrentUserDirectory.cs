using System;
using System.IO;

namespace OblaVan.Shared
{
    /// <summary>
    /// Folders of the signed-in user and of Windows that the status files and the setup files live
    /// in. Folders are named, not created: an app that is not installed yet has none.
    /// </summary>
    public class CurrentUserDirectory
    {
        private const string CompanionPackage = "Evritra.Companion";
        private const string EvritraIDPackage = "Evritra.EvritraID";

        public static CurrentUserDirectory Instance { get; } = new CurrentUserDirectory();

        /// <summary>
        /// The Windows folder, from the windir variable.
        /// </summary>
        public static string GetWindowsDir
        {
            get { return Environment.GetEnvironmentVariable("windir"); }
        }

        /// <summary>
        /// LocalState folder of the companion app.
        /// </summary>
        public string GetCompanionLocalStateDir()
        {
            return GetLocalStateDir(CompanionPackage);
        }

        /// <summary>
        /// LocalState folder of the EvritraID app.
        /// </summary>
        public string GetLIDUapLocalStateDir()
        {
            return GetLocalStateDir(EvritraIDPackage);
        }

        private static string GetLocalStateDir(string package)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages", package, "LocalState");
        }
    }
}
