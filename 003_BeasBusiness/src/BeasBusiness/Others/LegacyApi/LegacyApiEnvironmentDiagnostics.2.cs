/*
 * Inspect builds a report for the configured beas.exe path. It first records the service identity,
 * then the file checks, then turns the resulting flags into Error or Warning issues. LogReport
 * writes the flags on one line and each issue at its own level. Each probe catches its own
 * exceptions and returns false, so one failing check cannot abort the report. On non-Windows hosts
 * the report keeps identity "unknown", every flag false and no issues.
 */
using BeasBusiness.Models.LegacyApi;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System.Runtime.Versioning;
using System.Security.Principal;

namespace BeasBusiness.Others.LegacyApi;

/// <summary>
/// Looks at the things that make a Windows Service unable to start beas.exe even though the very same
/// command line works from cmd.exe:
///
///  - A UNC path is fine, but launching from a drive letter the service cannot see (mapped drives are
///    per logon session) fails.
///  - LocalSystem reaches a network share as the computer account, which normally has no access.
///  - If beas.exe is registered with the RunAsAdmin compatibility flag and the service is not elevated,
///    Windows refuses to start it and fails with Win32 740.
///  - Mark of the Web on a file fetched from another machine.
/// </summary>
public static class LegacyApiEnvironmentDiagnostics
{
    /// <summary>
    /// Under this key, each value name is a full executable path and its string data lists the
    /// compatibility layers set for that path.
    /// </summary>
    private const string AppCompatLayersKey = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers";

    /// <summary>
    /// Well-known SID of the LocalSystem account. It is compared exactly with the current user's
    /// SID string.
    /// </summary>
    private const string LocalSystemSid = "S-1-5-18";

    public static LegacyApiEnvironmentDto Inspect(LegacyApiSettings settings)
    {
        // Identity starts as "unknown" and keeps that text in issue messages if the lookup below
        // fails.
        var report = new LegacyApiEnvironmentDto
        {
            ExecutablePath = settings.ExecutablePath,
            ServiceIdentity = "unknown"
        };

        if (!OperatingSystem.IsWindows())
        {
            return report;
        }

        // Order matters: BuildIssues reads only the flags that the two inspect calls have just
        // filled in.
        InspectIdentity(report);
        InspectExecutable(report);
        BuildIssues(report);

        return report;
    }

    public static void LogReport(ILogger logger, LegacyApiEnvironmentDto report)
    {
        logger.LogInformation(
            "Legacy API environment: identity={Identity} (LocalSystem={IsLocalSystem}, elevated={IsElevated}), executable={Path} (exists={Exists}, readable={CanRead}, network={IsNetwork}, driveNotVisible={DriveNotVisible}, requiresElevation={RequiresElevation}, blocked={IsBlocked}).",
            report.ServiceIdentity, report.IsLocalSystem, report.IsElevated, report.ExecutablePath,
            report.ExecutableExists, report.CanRead, report.IsNetworkPath, report.DriveNotVisible,
            report.RequiresElevation, report.IsBlockedByZone);

        foreach (var issue in report.Issues)
        {
            // Only the exact string "Error" is logged as an error. Any other severity is logged as
            // a warning.
            if (issue.Severity == "Error")
            {
                logger.LogError("Legacy API environment problem: {Problem} Fix: {Fix}", issue.Problem, issue.Fix);
            }
            else
            {
                logger.LogWarning("Legacy API environment warning: {Problem} Fix: {Fix}", issue.Problem, issue.Fix);
            }
        }

        // The list is empty only when every check passed. On non-Windows it is always empty.
        if (report.Issues.Count == 0)
        {
            logger.LogInformation("Legacy API environment: no problems found — beas.exe can be launched by this service.");
        }
    }

    [SupportedOSPlatform("windows")]
    private static void InspectIdentity(LegacyApiEnvironmentDto report)
    {
        try
        {
            // If any of these calls throws, the empty catch keeps whatever was set before the
            // failure.
            using var current = WindowsIdentity.GetCurrent();
            report.ServiceIdentity = current.Name;
            report.IsLocalSystem = current.User?.Value == LocalSystemSid;
            // Elevation here means membership in the built-in Administrators role in the current
            // token.
            report.IsElevated = new WindowsPrincipal(current).IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
        }
    }

    [SupportedOSPlatform("windows")]
    private static void InspectExecutable(LegacyApiEnvironmentDto report)
    {
        var path = report.ExecutablePath;
        // With an empty path every flag stays false. BuildIssues then reports it as "not found".
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        report.ExecutableExists = File.Exists(path);
        report.IsNetworkPath = IsNetworkPath(path);
        report.DriveNotVisible = IsDriveNotVisible(path);
        report.CanRead = CanRead(path);
        report.RequiresElevation = HasRunAsAdminLayer(path);
        report.IsBlockedByZone = HasZoneIdentifier(path);
    }

    private static bool IsNetworkPath(string path)
    {
        try
        {
            // A literal UNC path needs no drive lookup.
            if (path.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return true;
            }

            // GetFullPath normalises forward slashes. For example, //server/share/beas.exe gets
            // root \\server\share, so the check returns true.
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return !string.IsNullOrEmpty(root);
            }

            // For a drive letter, the drive's type decides. A mapped drive seen by this account
            // reports Network.
            return new DriveInfo(root).DriveType == DriveType.Network;
        }
        catch
        {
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

            // UNC paths have no drive letter that could be missing, so they are never flagged
            // here.
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            if (string.IsNullOrEmpty(root) || root.StartsWith(@"\\", StringComparison.Ordinal))
            {
                return false;
            }

            // A drive letter that does not exist in this logon session, such as a user's mapped
            // Z:, reports NoRootDirectory.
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
            // Actually opening the file for reading tests this account's permissions.
            // FileShare.ReadWrite lets it open even while another process holds the file.
            using var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return true;
        }
        catch
        {
            return false;
        }
    }

    [SupportedOSPlatform("windows")]
    private static bool HasRunAsAdminLayer(string path)
    {
        // Both hives are checked. CurrentUser is the hive of the account this service runs as.
        return HasRunAsAdminLayer(Registry.LocalMachine, path) || HasRunAsAdminLayer(Registry.CurrentUser, path);
    }

    [SupportedOSPlatform("windows")]
    private static bool HasRunAsAdminLayer(RegistryKey root, string path)
    {
        try
        {
            using var key = root.OpenSubKey(AppCompatLayersKey);
            // The value must exist and be a string. A missing key or any other value type counts
            // as no flag.
            if (key?.GetValue(path) is not string layers)
            {
                return false;
            }

            // Case-insensitive substring match, so RUNASADMIN is found among other layers in the
            // same value.
            return layers.Contains("RUNASADMIN", StringComparison.OrdinalIgnoreCase);
        }
        catch
        {
            return false;
        }
    }

    private static bool HasZoneIdentifier(string path)
    {
        try
        {
            // Mark of the Web is stored in the NTFS alternate data stream named Zone.Identifier,
            // so its presence alone is checked.
            return OperatingSystem.IsWindows() && File.Exists(path + ":Zone.Identifier");
        }
        catch
        {
            return false;
        }
    }

    private static void BuildIssues(LegacyApiEnvironmentDto report)
    {
        var identity = report.ServiceIdentity;

        // This also fires when the path is empty, or when the file exists but is hidden from this
        // account.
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
                Fix = "Point API.BeasLegacyApi.ExecutablePath at a UNC path (\\\\server\\share\\...) and run the service under an account that can reach it, or install the Beas desktop client on a local drive of this server."
            });
        }

        // LocalSystem on a share is an error. Any other account on a share gets only a warning
        // about permissions.
        if (report.IsNetworkPath && report.IsLocalSystem)
        {
            report.Issues.Add(new LegacyApiEnvironmentIssueDto
            {
                Severity = "Error",
                Problem = $"beas.exe is on a network location ('{report.ExecutablePath}') and the service runs as LocalSystem, which reaches the network as the computer account and normally has no access to the share.",
                Fix = "Run the BeasWebServer service under a domain account that can open the share, or install the Beas desktop client on a local drive of this server."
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

        // Read failure is reported only for a file that exists, so a missing file is not reported
        // twice.
        if (report.ExecutableExists && !report.CanRead)
        {
            report.Issues.Add(new LegacyApiEnvironmentIssueDto
            {
                Severity = "Error",
                Problem = $"The service account '{identity}' cannot read '{report.ExecutablePath}'.",
                Fix = $"Grant '{identity}' Read & Execute on the Beas install folder, or run the service under an account that can open the Beas desktop client."
            });
        }

        // Elevated services still get a warning, because the flag would break a later move to a
        // standard account.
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
