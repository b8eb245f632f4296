using BeasBusiness.Models.FileStore;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;

namespace BeasBusiness.Services.Implementations.System.Files;

/// <summary>
/// Reads the attachment limits from the Beas setup and caches them.
/// </summary>
public class AttachmentRulesService : IAttachmentRulesRepository
{
    internal const long DefaultMaxSizeBytes = 50L * 1024 * 1024;

    private readonly IAuthRepository authRepository;
    /// <summary>
    /// Cached on the instance with no lock; two first callers may each read the setup, and the last
    /// result wins.
    /// </summary>
    private AttachmentRules? rules;

    public AttachmentRulesService(IAuthRepository authRepository)
    {
        this.authRepository = authRepository;
    }

    public async Task<AttachmentRules> GetAsync()
    {
        if (rules != null)
        {
            return rules;
        }

        var maxSize = await authRepository.GetBeasSetupValueAsync("AttachmentsMaxSize");
        var allowed = await authRepository.GetBeasSetupValueAsync("AttachmentsAllowedExtensions");
        var blocked = await authRepository.GetBeasSetupValueAsync("AttachmentsBlockedExtensions");

        // A missing or non-numeric size falls back to 50 MiB; a parsed value is used as it stands,
        // including zero or negative.
        var maxSizeBytes = long.TryParse(maxSize, out var parsed) ? parsed : DefaultMaxSizeBytes;

        // A non-empty allowlist replaces the blocklist entirely: even a
        // configured blocklist is ignored while the allowlist is set.
        rules = !string.IsNullOrWhiteSpace(allowed)
            ? new AttachmentRules(maxSizeBytes, true, ParseExtensions(allowed))
            : new AttachmentRules(maxSizeBytes, false,
                string.IsNullOrWhiteSpace(blocked) ? DefaultBlockedExtensions : ParseExtensions(blocked));

        return rules;
    }

    /// <summary>
    /// Splits a comma-separated setup value into trimmed, lower-case, dot-prefixed
    /// extensions so comparisons against a file's extension are exact.
    /// </summary>
    private static string[] ParseExtensions(string configured)
    {
        return configured
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(NormaliseExtension)
            .ToArray();
    }

    internal static string NormaliseExtension(string extension)
    {
        var trimmed = extension.ToLowerInvariant();
        // "PDF" and ".pdf" both become ".pdf".
        return trimmed.StartsWith('.') ? trimmed : $".{trimmed}";
    }

    /// <summary>
    /// Effective blocklist when AttachmentsBlockedExtensions is not configured.
    /// </summary>
    internal static readonly string[] DefaultBlockedExtensions =
    {
        ".exe", ".com", ".bat", ".cmd", ".scr", ".pif",
        ".msi", ".msp", ".msc",
        ".dll", ".cpl", ".lnk",
        ".ps1", ".psm1", ".psd1",
        ".vbs", ".vbe", ".js", ".jse", ".wsf", ".wsh", ".hta", ".sct",
        ".jar", ".reg", ".inf", ".chm",
        ".app", ".apk", ".deb", ".rpm", ".sh"
    };
}
