using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using BeasBusiness.Models.Attachment;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Services.Repositories.System.Auth;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Options;

namespace BeasBusiness.Services.Implementations.System.Attachments;

/// <summary>
/// Stores uploads under generated names in one resolved folder and serves them back only by names
/// that match the generated shape.
/// </summary>
public class AttachmentsService : IAttachmentsRepository
{
    private const int MaxStoredNameLength = 100;
    private const string StoreFolderName = "beas-web-attachments";

    /// <summary>
    /// Attempts made to obtain a unique name before giving up. The realistic collision
    /// case (two files in the same millisecond sharing an 8-char suffix) resolves on the
    /// next attempt, so a small bound is enough.
    /// </summary>
    private const int MaxNameAttempts = 5;

    /// <summary>
    /// Executable and script file types that cannot be attached when neither an allow list
    /// nor a block list is configured. A configured block list replaces this list.
    /// </summary>
    private static readonly string[] DefaultBlockedExtensions =
    [
        ".exe", ".com", ".bat", ".cmd", ".scr", ".pif", ".msi", ".msp", ".msc", ".dll",
        ".cpl", ".lnk", ".ps1", ".psm1", ".psd1", ".vbs", ".vbe", ".js", ".jse", ".wsf",
        ".wsh", ".hta", ".sct", ".jar", ".reg", ".inf", ".chm", ".app", ".apk", ".deb",
        ".rpm", ".sh"
    ];

    /// <summary>
    /// The shape of every name this service produces — "{sanitised-base}_{guid8}.{ext}".
    /// Download takes a path from the caller, so this is the boundary: it rejects path
    /// separators and any segment that could climb out of the store folder.
    /// </summary>
    private static readonly Regex StoredNamePattern = new(
        @"^[A-Za-z0-9_-]+_[0-9a-f]{8}\.[A-Za-z0-9]+$",
        RegexOptions.Compiled);

    private readonly IWebHostEnvironment environment;
    private readonly IAuthRepository authRepository;
    private readonly AttachmentsOptions options;

    /// <summary>
    /// Settings read on the first call and reused for the rest of this instance's lifetime.
    /// </summary>
    private AttachmentsSettings? _settings;

    public AttachmentsService(
        IWebHostEnvironment environment,
        IAuthRepository authRepository,
        IOptions<AttachmentsOptions> options)
    {
        this.environment = environment;
        this.authRepository = authRepository;
        this.options = options.Value;
    }

    /// <summary>
    /// Resolves the directory, the size limit and the extension policy exactly once per instance.
    /// </summary>
    private async Task<AttachmentsSettings> EnsureSettingsAsync()
    {
        // Settings are cached per instance, so a setup change takes effect only for instances
        // created after it.
        if (_settings is not null)
            return _settings;

        var configuredPath = await authRepository.GetBeasSetupValueAsync("AttachmentsPath");
        var maxSize = await authRepository.GetBeasSetupValueAsync("AttachmentsMaxSize");
        var allowedExtensions = await authRepository.GetBeasSetupValueAsync("AttachmentsAllowedExtensions");
        var blockedExtensions = await authRepository.GetBeasSetupValueAsync("AttachmentsBlockedExtensions");

        // A missing, empty or non-numeric size falls back to 52428800 bytes, which is 50 × 1024 ×
        // 1024.
        var maxBytes = long.TryParse(maxSize, out var parsed) ? parsed : 52428800; // 50 MB default
        var extensions = !string.IsNullOrWhiteSpace(allowedExtensions)
            // A configured allow list wins outright.
            ? new ExtensionPolicy(ExtensionRule.AllowListedOnly, ParseExtensions(allowedExtensions!))
            : new ExtensionPolicy(ExtensionRule.BlockListed,
                !string.IsNullOrWhiteSpace(blockedExtensions)
                    // A configured block list replaces the built-in one.
                    ? ParseExtensions(blockedExtensions!)
                    : DefaultBlockedExtensions);

        // The directory is resolved last, after the setup values, and all four values are stored
        // together in a single record.
        var directory = await ResolveDirectoryAsync(configuredPath);
        _settings = new AttachmentsSettings(directory, maxBytes, extensions);
        return _settings;
    }

    /// <summary>
    /// Turns <c>".pdf, .Docx,XLS"</c> into the canonical dotted, lower-cased set that
    /// <see cref="EnsureExtensionAccepted"/> compares extensions against.
    /// </summary>
    private static string[] ParseExtensions(string configured)
        => configured
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(NormaliseExtension)
            .ToArray();

    private static string NormaliseExtension(string extension)
    {
        // Lower-casing here matches the lower-casing of the upload's extension, so "PDF" and "pdf"
        // compare equal.
        var normalised = extension.ToLowerInvariant();
        // A bare "pdf" becomes ".pdf", since Path.GetExtension always returns the dot.
        return normalised.StartsWith('.') ? normalised : "." + normalised;
    }

    /// <summary>
    /// Resolves the upload directory. The <c>AttachmentsOptions:RootPath</c> appSettings
    /// hook takes priority; then the configured attachments path from the setup; then
    /// a folder under the attach path; otherwise it falls back to AppData under the content root.
    /// </summary>
    private async Task<string> ResolveDirectoryAsync(string? configuredPath)
    {
        // The order of these checks sets precedence: appSettings first, then the setup path, then
        // the attach path, then the content root.
        if (!string.IsNullOrWhiteSpace(options.RootPath))
            return options.RootPath!;

        if (!string.IsNullOrWhiteSpace(configuredPath))
            return configuredPath!;

        var attachPath = await authRepository.GetAttachPathAsync();
        if (!string.IsNullOrWhiteSpace(attachPath))
            return Path.Combine(attachPath, StoreFolderName);

        return Path.Combine(environment.ContentRootPath, "AppData", "attachments");
    }

    // ---------------------------------------------------------------- upload

    public async Task<AttachmentDto> UploadAsync(string originalFileName, Stream stream)
    {
        var settings = await EnsureSettingsAsync();

        // Reject a disallowed type before any bytes reach disk, so nothing is left behind.
        var extension = Path.GetExtension(originalFileName).ToLowerInvariant();
        EnsureExtensionAccepted(extension, settings.Extensions);

        // CreateDirectory does nothing when the folder already exists, so calling it on every
        // upload is harmless.
        Directory.CreateDirectory(settings.Directory);

        // Create the file and reserve its name in one step, and only re-roll the random
        // suffix when the name is already taken. An existence check up front would still
        // leave a window in which two concurrent uploads of the same file pick the same
        // name, and one of them would silently overwrite the other.
        Stream destination;
        string fileName;
        string filePath;
        var attempt = 0;
        while (true)
        {
            attempt++;
            // Each attempt builds a new name, because the GUID fragment is drawn fresh on every
            // call.
            fileName = BuildStoredName(originalFileName, extension);
            filePath = Path.Combine(settings.Directory, fileName);
            try
            {
                // CreateNew fails if the file exists, so the open itself both checks the name and
                // reserves it.
                destination = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write);
                break;
            }
            catch (IOException) when (attempt < MaxNameAttempts && File.Exists(filePath))
            {
                // Name already taken — roll a fresh suffix.
            }
        }

        // The byte count comes from the copy, not from the declared length, so the reported size
        // is what reached disk.
        long written;
        try
        {
            // The stream is disposed before the delete in the catch runs, so the file is no longer
            // held open when it is removed.
            await using (destination)
                written = await CopyWithinLimitAsync(stream, destination, settings.MaxFileSizeBytes);
        }
        catch
        {
            // Never leave a half-written file behind.
            File.Delete(filePath);
            // A bare throw keeps the original exception and its stack, including the over-size
            // error from the copy.
            throw;
        }

        return new AttachmentDto(){
            FileName = fileName,
            OriginalName = originalFileName,
            Url = $"api/system/attachments/{fileName}",
            SizeBytes = written,
            UploadedAt = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Checks a lower-cased, dotted extension against the resolved policy — the built-in
    /// blocked list or the operator's configured list.
    /// </summary>
    private static void EnsureExtensionAccepted(string extension, ExtensionPolicy policy)
    {
        // An extensionless name tells neither the user what it is nor the browser what
        // type a download should be, so it is rejected under either policy.
        if (string.IsNullOrEmpty(extension))
            throw new InvalidOperationException(
                "The file has no extension. Attachments must have one, because it decides the stored file name and the download type.");

        // Under the block rule an extension missing from the list passes, and under the allow rule
        // it fails.
        if (policy.Permits(extension))
            return;

        throw new InvalidOperationException(policy.Rule == ExtensionRule.AllowListedOnly
            ? $"File extension '{extension}' is not allowed. Allowed: {string.Join(", ", policy.Extensions)}"
            : $"File extension '{extension}' is blocked: executable file types cannot be attached.");
    }

    /// <summary>
    /// Copies a stream while enforcing a hard byte ceiling. The declared Content-Length
    /// cannot be trusted, so the count is read off the bytes actually transferred.
    /// </summary>
    private static async Task<long> CopyWithinLimitAsync(Stream source, Stream destination, long maxBytes)
    {
        // A buffer of 81920 bytes matches the default buffer size used by Stream.CopyTo.
        byte[] buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            // The total is checked before each write, so the bytes written never exceed maxBytes;
            // writing exactly maxBytes is allowed.
            total += read;
            if (total > maxBytes)
                throw new InvalidOperationException($"File size ({total} bytes) exceeds the maximum allowed ({maxBytes} bytes).");

            await destination.WriteAsync(buffer.AsMemory(0, read));
        }

        return total;
    }

    /// <summary>
    /// Builds a collision-resistant name capped at 100 characters: the sanitised base name
    /// keeps as much length as it needs, a short GUID fragment guards against simultaneous
    /// uploads, and the extension is always preserved. Falls back to "file" when the
    /// original name sanitises away to nothing.
    /// </summary>
    private static string BuildStoredName(string originalFileName, string extension)
    {
        var baseName = Path.GetFileNameWithoutExtension(originalFileName);

        // Any character other than an ASCII letter, digit or '-' becomes '_', so the base always
        // fits the StoredNamePattern character class.
        var sb = new StringBuilder(baseName.Length);
        foreach (var c in baseName)
            sb.Append(char.IsAsciiLetterOrDigit(c) || c == '-' ? c : '_');

        // The suffix is "_" plus 8 hex characters plus the extension; for ".pdf" that is 13
        // characters, leaving 87 for the base.
        var uniqueSuffix = "_" + Guid.NewGuid().ToString("N")[..8] + extension;
        // With an extension of 99 characters or more this goes to zero or below, which is why the
        // slice below clamps it at 0.
        var maxBaseLength = MaxStoredNameLength - uniqueSuffix.Length;

        // Leading and trailing underscores are trimmed, so a name made only of symbols becomes
        // empty and later falls back to "file".
        var safeBase = sb.ToString().Trim('_');
        if (safeBase.Length > maxBaseLength)
            safeBase = safeBase[..Math.Max(maxBaseLength, 0)].TrimEnd('_');

        // A name that sanitised away to nothing must still yield a usable file name.
        if (safeBase.Length == 0)
            safeBase = "file";

        // The extension is not sanitised, so a name with a non-alphanumeric extension will never
        // match StoredNamePattern when it is downloaded.
        var candidate = safeBase + uniqueSuffix;

        // The cap is enforced over the whole name rather than the base alone, so a file
        // with a long extension cannot produce a name longer than 100 characters.
        if (candidate.Length <= MaxStoredNameLength)
            return candidate;

        // Trim from the *front*, never the end, so the suffix and the extension are kept.
        return candidate[^MaxStoredNameLength..];
    }

    /// <summary>
    /// Resolves a validated file name to a path inside the store folder, or null.
    /// </summary>
    public async Task<string?> GetFilePathAsync(string fileName)
    {
        // The pattern check runs before any settings lookup, so a malformed name costs no setup
        // query.
        if (string.IsNullOrWhiteSpace(fileName) || !StoredNamePattern.IsMatch(fileName))
            return null;

        var settings = await EnsureSettingsAsync();

        // The stored shape has no separator, but confine the result to the folder anyway.
        var candidate = Path.GetFullPath(Path.Combine(settings.Directory,
            fileName.Replace('/', Path.DirectorySeparatorChar)));
        var root = Path.GetFullPath(settings.Directory);
        // The trailing separator stops a sibling folder such as "attachments2" from passing the
        // prefix test.
        var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar;
        if (!candidate.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            return null;

        return File.Exists(candidate) ? candidate : null;
    }

    // ---------------------------------------------------------------- others

    public async Task DeleteAsync(string fileName)
    {
        // A name that is malformed and a name that is simply missing both surface here as
        // FileNotFoundException.
        var filePath = await GetFilePathAsync(fileName);
        if (filePath is null)
        {
            throw new FileNotFoundException($"Attachment '{fileName}' not found.");
        }

        File.Delete(filePath);
    }

    public async Task<bool> ExistsAsync(string fileName)
    {
        return await GetFilePathAsync(fileName) is not null;
    }

    // ------------------------------------------------------- settings records

    /// <summary>
    /// Everything this service resolves from the operator's setup in one pass.
    /// </summary>
    private record AttachmentsSettings(string Directory, long MaxFileSizeBytes, ExtensionPolicy Extensions);

    /// <summary>
    /// How the extensions are meant to be read:
    /// <list type="bullet">
    /// <item>Blocked-only (<c>AllowedExtensions</c> empty) — every listed type is rejected. The list is the
    /// configured <c>BlockedExtensions</c> when set, otherwise the built-in executable types.</item>
    /// <item>Allowed-only (<c>AllowedExtensions</c> has values) — Every file extension <em>not</em> in the list is blocked.</item>
    /// </list>
    /// </summary>
    private record ExtensionPolicy(ExtensionRule Rule, string[] Extensions)
    {
        /// <summary>
        /// Both lists are lower-cased and dotted, so matching against the lower-cased upload
        /// extension is exact.
        /// </summary>
        public bool Permits(string extension)
            => Rule == ExtensionRule.AllowListedOnly
                ? Extensions.Contains(extension)
                : !Extensions.Contains(extension);
    }

    /// <summary>
    /// How <see cref="ExtensionPolicy.Permits"/> reads its list.
    /// </summary>
    private enum ExtensionRule
    {
        /// <summary>Every type is allowed except those listed.</summary>
        BlockListed,

        /// <summary>Only the listed types are allowed; everything else is blocked.</summary>
        AllowListedOnly
    }
}
