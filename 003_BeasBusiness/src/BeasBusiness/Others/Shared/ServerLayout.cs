using System;
using System.IO;

namespace BeasBusiness.Others.Shared
{
    // Resolves where the server keeps its pieces at runtime. Installed, the
    // server lives in Server\ of the install root, next to Client\ and Config\;
    // otherwise it keeps its working folders in the program directory.
    public static class ServerLayout
    {
        public static string ProgramDirectory { get; } =
            Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        /// <summary>
        /// Evaluated once at type load; creating or removing the Config folder later does not
        /// change the layout until restart.
        /// </summary>
        public static bool IsInstalled { get; } = DetectInstalled(ProgramDirectory);

        /// <summary>
        /// ProgramDirectory has its trailing separator trimmed, so this yields the parent folder
        /// rather than the program folder itself.
        /// </summary>
        static string InstallRoot => Path.GetDirectoryName(ProgramDirectory)!;

        /// <summary>
        /// Null when not installed; callers must handle that.
        /// </summary>
        public static string ConfigDirectory =>
            IsInstalled ? Path.Combine(InstallRoot, "Config") : null;

        public static string LogsDirectory =>
            Path.Combine(IsInstalled ? InstallRoot : ProgramDirectory,
                IsInstalled ? "Logs" : "logs");

        public static string KeysDirectory =>
            IsInstalled
                ? Path.Combine(InstallRoot, "Data", "Keys")
                : Path.Combine(ProgramDirectory, "DataProtection-Keys");

        public static string WebDirectory =>
            IsInstalled
                ? Path.Combine(InstallRoot, "Client", "Web")
                : Path.Combine(ProgramDirectory, "wwwroot");

        /// <summary>
        /// Null when not installed, like ConfigDirectory.
        /// </summary>
        public static string HelpDirectory =>
            IsInstalled ? Path.Combine(InstallRoot, "Client", "Help") : null;

        /// <summary>
        /// Always under the program folder, in either layout.
        /// </summary>
        public static string MigrationsDirectory => Path.Combine(ProgramDirectory, "Migrations");

        public static string BeasIconsDirectory => Path.Combine(ProgramDirectory, "Resources", "BeasIcons");

        // Installed, custom icons and the legacy stores live in the install
        // root's Data folder; otherwise in the content root's AppData folder.
        public static string CustomIconsDirectory(string contentRootPath) =>
            IsInstalled
                ? Path.Combine(InstallRoot, "Data", "CustomIcons")
                : Path.Combine(contentRootPath, "AppData", "custom-icons");

        public static string LegacyStoreDirectory(string contentRootPath, string storeName) =>
            IsInstalled
                ? Path.Combine(InstallRoot, "Data", "Legacy", storeName)
                : Path.Combine(contentRootPath, "AppData", storeName);

        // An install is a program folder named Server with a sibling Config
        // folder.
        internal static bool DetectInstalled(string programDirectory)
        {
            var parent = Path.GetDirectoryName(programDirectory);
            // A drive root has no parent, so it is never treated as an install.
            return parent is not null
                && string.Equals(Path.GetFileName(programDirectory), "Server",
                    StringComparison.OrdinalIgnoreCase)
                && Directory.Exists(Path.Combine(parent, "Config"));
        }
    }
}
