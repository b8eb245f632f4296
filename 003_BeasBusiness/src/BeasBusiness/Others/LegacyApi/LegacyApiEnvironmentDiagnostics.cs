/*
 * Collects facts about the current Windows process identity and the configured beas.exe path into
 * a report, then turns those facts into error and warning entries with suggested remedies. Inspect
 * fills the report in a fixed order: identity first, then the file checks, then BuildIssues, which
 * only reads flags already set and so has to run last. Off Windows, none of the inspection or
 * issue building runs. LogReport writes every flag on one line, then each issue at error or
 * warning level, or a single all-clear line when the list is empty.
 */
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Security.Principal;
using BeasBusiness.Models.LegacyApi;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;

namespace BeasBusiness.Others.LegacyApi
{
    /// <summary>
    /// Checks everything beas.exe needs to launch from the Windows Service account.
    ///
    /// The service account is the thing that trips people up: the shell user who installed Beas owns
    /// a profile that already has SAP Business One working, network drives, and a beas configuration.
    /// A Windows Service can run as LocalSystem, so the same launch that works on the desktop can do
    /// something different under the service — and because beas.exe is a desktop client it will then
    /// try to show a dialog somewhere nobody can see. Every problem found here is one of those.
    /// </summary>
    public static class LegacyApiEnvironmentDiagnostics
    {
        // Registry value written by "Run this program as an administrator" on a shortcut or an exe.
        private const string AppCompatLayersKey =
            @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";

        // Local System. Spelled out so the check is the same on every Windows version and never
        // depends on whether the account happens to have a "friendly name" to look up.
        private const string LocalSystemSid = "S-1-5-18";

        /// <summary>
        /// The path is copied unchanged from settings. A null or blank path skips every file check
        /// and leaves ExecutableExists false, so BuildIssues still reports the not-found error.
        /// </summary>
        public static LegacyApiEnvironmentDto Inspect(LegacyApiSettings settings)
        {
            var report = new LegacyApiEnvironmentDto
            {
                ExecutablePath = settings.ExecutablePath,
                ServiceIdentity = "unknown"
            };

            // This guard keeps the Windows-only identity, registry and drive calls from being
            // reached. The report comes back with identity "unknown" and every flag at its
            // default.
            if (!OperatingSystem.IsWindows())
            {
                return report;
            }

            InspectIdentity(report);
            InspectExecutable(report);
            // BuildIssues reads both the identity flags and the file flags, so moving it above
            // either inspection would build issues from defaults.
            BuildIssues(report);

            return report;
        }

        public static void LogReport(ILogger logger, LegacyApiEnvironmentDto report)
        {
            logger.LogInformation(
                "Legacy API environment: identity={Identity} (LocalSystem={IsLocalSystem}, elevated={IsElevated}), executable={Path} (exists={Exists}, readable={CanRead}, network={IsNetwork}, driveNotVisible={DriveNotVisible}, requiresElevation={RequiresElevation}, blocked={IsBlocked}).",
                report.ServiceIdentity,
                report.IsLocalSystem,
                report.IsElevated,
                report.ExecutablePath,
                report.ExecutableExists,
                report.CanRead,
                report.IsNetworkPath,
                report.DriveNotVisible,
                report.RequiresElevation,
                report.IsBlockedByZone);

            foreach (var issue in report.Issues)
            {
                // Severity is compared as the exact string "Error". Any other value, including
                // "Warning", is logged as a warning.
                if (issue.Severity == "Error")
                {
                    logger.LogError("Legacy API environment problem: {Problem} Fix: {Fix}", issue.Problem, issue.Fix);
                }
                else
                {
                    logger.LogWarning("Legacy API environment warning: {Problem} Fix: {Fix}", issue.Problem, issue.Fix);
                }
            }

            // The all-clear line appears only when the list is empty, so a single warning
            // suppresses it.
            if (report.Issues.Count == 0)
            {
                logger.LogInformation("Legacy API environment: no problems found — beas.exe can be launched by this service.");
            }
        }

        [SupportedOSPlatform("windows")]
        private static void InspectIdentity(LegacyApiEnvironmentDto report)
        {
            // Any failure keeps whatever was assigned before it. For example, if the role check
            // throws, ServiceIdentity and IsLocalSystem are already filled while IsElevated stays
            // false.
            try
            {
                using var identity = WindowsIdentity.GetCurrent();
                report.ServiceIdentity = identity.Name;
                // The SID is compared rather than the account name. A null User makes the
                // comparison false.
                report.IsLocalSystem = identity.User?.Value == LocalSystemSid;
                report.IsElevated = new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch
            {
                // Identity stays "unknown"; the launch itself reports the real error.
            }
        }

        [SupportedOSPlatform("windows")]
        private static void InspectExecutable(LegacyApiEnvironmentDto report)
        {
            var path = report.ExecutablePath;
            // Returning here leaves every file flag false. BuildIssues then reports only the
            // not-found error for an empty path.
            if (string.IsNullOrWhiteSpace(path))
            {
                return;
            }

            // Each check runs on its own even when the file is missing; the helpers return false
            // in that case.
            report.ExecutableExists = File.Exists(path);
            report.IsNetworkPath = IsNetworkPath(path);
            report.DriveNotVisible = IsDriveNotVisible(path);
            report.CanRead = CanRead(path);
            report.RequiresElevation = HasRunAsAdminLayer(path);
            report.IsBlockedByZone = HasZoneIdentifier(path);
        }

        // \\server\share\... and mapped network drives both count; the service's own session is the
        // only thing deciding whether a mapped drive letter resolves at all.
        private static bool IsNetworkPath(string path)
        {
            try
            {
                // A leading double backslash is treated as a share without resolving the path at
                // all.
                if (path.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return true;
                }

                // GetFullPath resolves a relative path against the process's current directory, so
                // its root is that directory's drive. For example, "Z:\Beas\beas.exe" gives the
                // root "Z:\".
                var root = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    // A root can start with backslashes even when the input did not:
                    // "//server/share/beas.exe" normalizes to "\\server\share\" and counts as
                    // network here. An empty root counts as local.
                    return !string.IsNullOrEmpty(root);
                }

                return new DriveInfo(root).DriveType == DriveType.Network;
            }
            catch
            {
                // Invalid path characters and similar exceptions are treated as a local path.
                return false;
            }
        }

        private static bool IsDriveNotVisible(string path)
        {
            try
            {
                if (path.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return false;
                }

                var root = Path.GetPathRoot(Path.GetFullPath(path));
                if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
                {
                    return false;
                }

                // NoRootDirectory is what a drive letter reports when it is not defined in this
                // logon session. For example, Z: mapped on a user's desktop resolves to this value
                // under the service.
                return new DriveInfo(root).DriveType == DriveType.NoRootDirectory;
            }
            catch
            {
                return false;
            }
        }

        private static bool CanRead(string path)
        {
            try
            {
                // FileShare.ReadWrite lets the open succeed while another process holds the file
                // for writing. Only read access is tested, and the stream is closed at once.
                using (File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { }
                return true;
            }
            catch
            {
                // A missing file also ends here. BuildIssues pairs this flag with ExecutableExists
                // so the same file is not reported twice.
                return false;
            }
        }

        [SupportedOSPlatform("windows")]
        private static bool HasRunAsAdminLayer(string path)
        {
            // The machine-wide hive is checked first, then the per-user hive. CurrentUser is the
            // hive of the account this process runs as.
            return HasRunAsAdminLayer(Registry.LocalMachine, path) || HasRunAsAdminLayer(Registry.CurrentUser, path);
        }

        [SupportedOSPlatform("windows")]
        private static bool HasRunAsAdminLayer(RegistryKey root, string path)
        {
            try
            {
                using var key = root.OpenSubKey(AppCompatLayersKey);
                // The value name is the executable path exactly as configured. A missing key, a
                // missing value or a non-string value all count as no flag.
                if (key?.GetValue(path) is not string value)
                {
                    return false;
                }

                // A layer value can list several compatibility layers, so a substring match is
                // used instead of equality.
                return value.Contains("RUNASADMIN", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        // Mark of the Web: a zone identifier becomes an alternate data stream on the file.
        private static bool HasZoneIdentifier(string path)
        {
            try
            {
                // Appending ":Zone.Identifier" names the alternate data stream, and File.Exists is
                // true when that stream is present.
                return OperatingSystem.IsWindows() && File.Exists(path + ":Zone.Identifier");
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// BuildIssues appends to the existing list without clearing it, so calling it twice on one
        /// report duplicates every entry. The order of the checks below sets the order of the
        /// issues.
        /// </summary>
        internal static void BuildIssues(LegacyApiEnvironmentDto report)
        {
            var identity = report.ServiceIdentity;

            // File.Exists is also false when the account cannot see the file, which is why the
            // message names the identity.
            if (!report.ExecutableExists)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Error",
                    Problem = $"beas.exe was not found at '{report.ExecutablePath}' (or is not visible to '{identity}').",
                    Fix = "Set API.BeasLegacyApi.ExecutablePath in appsettings.json to the real location of the Beas desktop client, then restart the service."
                });
            }

            if (report.DriveNotVisible)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Error",
                    Problem = $"The drive in '{report.ExecutablePath}' does not exist in the service's logon session. Drives mapped by a logged-on user are per-session and are never visible to a Windows Service.",
                    Fix = @"Point API.BeasLegacyApi.ExecutablePath at a UNC path (\\server\share\...) and run the service under an account that can reach it, or install the Beas desktop client on a local drive of this server."
                });
            }

            // At most one of these three branches fires. A UNC path under LocalSystem yields only
            // the network error, not the LocalSystem warning as well.
            if (report.IsNetworkPath && report.IsLocalSystem)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Error",
                    Problem = $"beas.exe is on a network location ('{report.ExecutablePath}') and the service runs as LocalSystem, which reaches the network as the computer account and normally has no access to the share.",
                    Fix = @"Run the BeasWebServer service under a domain account that can open the share, or install the Beas desktop client on a local drive of this server."
                });
            }
            else if (report.IsLocalSystem)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Warning",
                    Problem = "The service runs as LocalSystem. beas.exe is a desktop client: under LocalSystem it has no user profile with the Beas/SAP client settings, and any dialog it opens stays invisible in session 0, so the Legacy API can start and then never answer (\"failed to start within …s\").",
                    Fix = "If the terminal or other Legacy API features time out, run the BeasWebServer service under the Windows account that opens the Beas desktop client on this server without prompts, then restart the service."
                });
            }
            else if (report.IsNetworkPath)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Warning",
                    Problem = $"beas.exe is on a network location ('{report.ExecutablePath}').",
                    Fix = $"Make sure '{identity}' has Read & Execute on the share and on the underlying folder (both share and NTFS permissions)."
                });
            }

            // The ExecutableExists guard stops a missing file from also being reported as
            // unreadable.
            if (report.ExecutableExists && !report.CanRead)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Error",
                    Problem = $"The service account '{identity}' cannot read '{report.ExecutablePath}'.",
                    Fix = $"Grant '{identity}' Read & Execute on the Beas install folder, or run the service under an account that can open the Beas desktop client."
                });
            }

            // Elevation yields either this error or the warning below, never both. It depends only
            // on whether the process token is elevated.
            if (report.RequiresElevation && !report.IsElevated)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Error",
                    Problem = "beas.exe is registered with the 'Run as administrator' compatibility flag, and this service is not elevated, so Windows refuses to start it (Win32 740).",
                    Fix = "Clear the 'Run this program as an administrator' compatibility setting on beas.exe (Properties > Compatibility), or run the service under an account that is a local administrator."
                });
            }
            else if (report.RequiresElevation)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Warning",
                    Problem = "beas.exe is registered with the 'Run as administrator' compatibility flag. This service is elevated, so the launch works today, but it would break under a non-administrator account.",
                    Fix = "No action needed while the service runs elevated. Before moving it to a standard account, clear the 'Run this program as an administrator' compatibility setting on beas.exe."
                });
            }

            // This is only a warning because whether the mark blocks the launch depends on the
            // machine's security policy.
            if (report.IsBlockedByZone)
            {
                report.Issues.Add(new LegacyApiEnvironmentIssueDto
                {
                    Severity = "Warning",
                    Problem = "beas.exe is marked as coming from another computer (Mark of the Web), which some security policies refuse to execute.",
                    Fix = "Unblock the file: Properties > General > Unblock, or Unblock-File in PowerShell."
                });
            }
        }
    }
}
