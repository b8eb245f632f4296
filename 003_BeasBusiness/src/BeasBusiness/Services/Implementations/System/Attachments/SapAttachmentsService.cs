/*
 * Answers whether stored attachment references exist on disk, one at a time (GetFilePathAsync) or
 * as a batch (CheckExistenceAsync). A reference must be rooted; it is then normalized and must lie
 * strictly below the attachments root fetched through IFileStoreRootsRepository, and only then is
 * File.Exists consulted. A reference that fails any step gets null rather than false, so false
 * always means the file was checked and is absent.
 */
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Services.Implementations.System.Attachments;

/// <summary>
/// Stat-only answers for attachment references: the OS does the work (
/// <see cref="File.Exists"/>), no SBO queries. Only <b>absolute</b> references are taken seriously; relative ones are left
/// <b>unanswered</b> (null) — without a layout the root to resolve them against is undefined.
/// References outside the configured root are never probed (sandboxing): such a path is simply not the
/// app's to stat — just as the desktop's attachment retrieval reaches no further than its local root.
/// The configured root is itself validated (a UNC root without share rights is rejected up here).
/// </summary>
public class SapAttachmentsService : ISapAttachmentsRepository
{
    private readonly IFileStoreRootsRepository roots;

    public SapAttachmentsService(IFileStoreRootsRepository roots)
    {
        this.roots = roots;
    }

    /// <summary>Resolves an absolute reference to its on-disk path; null when it is not absolute, lies outside
    /// the configured root (sandboxing), or does not exist.</summary>
    public async Task<string?> GetFilePathAsync(string absolutePath)
    {
        // Non-absolute input returns before the root is fetched, so no root lookup happens for it.
        if (!IsAbsolute(absolutePath))
            return null;
        // Root errors other than ValidationException reach the caller here, unlike in the batch
        // method.
        var root = await GetRootAsync();
        if (root == null || !TryResolveUnderRoot(absolutePath, root, out var resolved))
            return null;
        return File.Exists(resolved) ? resolved : null;
    }

    /// <summary>True if the file exists on disk; false if not — the proof the attachment is missing; null where
    /// the reference is not absolute (no answer), lies outside the configured root (not the app's to check), or
    /// the configured root is itself unusable.</summary>
    public async Task<IReadOnlyList<bool?>> CheckExistenceAsync(IReadOnlyList<string> references)
    {
        // Entries start as null and only answered indexes are overwritten, so the result lines up
        // index by index with references.
        var result = new bool?[references.Count];
        // Nothing absolute to answer → no need to ask for (and validate) the configured root at all.
        if (!references.Any(IsAbsolute))
            return result;
        string? root;
        try
        {
            root = await GetRootAsync();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The whole batch is about this root — if it can't be used, every line stays unanswered.
            return result;
        }
        if (root == null)
            return result;
        for (var i = 0; i < references.Count; i++)
            if (IsAbsolute(references[i]) && TryResolveUnderRoot(references[i], root, out var resolved))
                result[i] = File.Exists(resolved);
        return result;
    }

    /// <summary>An absolute reference here is any rooted path (drive, UNC, or the OS root while a layout is
    /// unknown) — the stored absolute convention.</summary>
    private static bool IsAbsolute(string? reference) =>
        !string.IsNullOrWhiteSpace(reference) && Path.IsPathRooted(reference.Trim());

    /// <summary>The configured SAP attachments root as an absolute directory (without trailing separator —
    /// convention for the containment check below); rejects an unusable (UNC-share) root up-front.</summary>
    private async Task<string?> GetRootAsync()
    {
        string? root;
        try
        {
            root = await roots.GetAttachmentsRootAsync();
        }
        catch (global::System.ComponentModel.DataAnnotations.ValidationException)
        {
            // An unusable root (e.g. UNC without share rights) → the batch stays unanswered.
            return null;
        }
        // Example on Windows: a configured "D:\Att\" becomes "D:\Att", so the containment check
        // tests for the prefix "D:\Att\".
        return Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    }

    /// <summary>True if the absolutely normalized path stays strictly below the root (case-insensitive, ordinal —
    /// a plain path-based prefix check; no symlink target resolution, no DB queries — best effort against
    /// redirection). Not normalizable → false (not the app's to check).</summary>
    private static bool TryResolveUnderRoot(string absolutePath, string rootFull, out string resolvedPath)
    {
        try
        {
            // GetFullPath collapses "." and ".." segments, so "D:\Att\..\Other\x.pdf" becomes
            // "D:\Other\x.pdf" and then fails the prefix test.
            resolvedPath = Path.GetFullPath(absolutePath.Trim());
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // The out value must be assigned on every path; callers ignore it when the method
            // returns false.
            resolvedPath = string.Empty;
            return false;
        }
        // Requiring the separator after the root rejects siblings such as "D:\Attic\x.pdf" and the
        // root itself, and the comparison ignores case.
        return resolvedPath.StartsWith(rootFull + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }
}
