/*
 * Stores uploaded files under a configured root folder and resolves stored file names back to disk
 * paths. UploadAsync sanitizes the name and checks it against the attachment rules. It then picks
 * the pictures root or the attachments root by extension and copies the stream within the rules'
 * size limit, going through a temporary file when overwriting. GetFilePathAsync accepts only bare
 * file names and probes a fixed sequence of folders, each resolved lazily and confined to its
 * root, before deferring to the custom icons store.
 */
using System.Text.RegularExpressions;
using BeasBusiness.Models.Attachment;
using BeasBusiness.Models.FileStore;
using BeasBusiness.Others.Shared;
using BeasBusiness.Others.Utils;
using BeasBusiness.Services.Repositories.System;
using Microsoft.AspNetCore.Hosting;

namespace BeasBusiness.Services.Implementations.System.Attachments
{
    public class AttachmentsService : IAttachmentsRepository
    {
        /// <summary>
        /// Applies to the final name, base plus extension, after sanitizing.
        /// </summary>
        private const int MaxFileNameLength = 100;

        /// <summary>
        /// Subfolder of the attachments root that lookups search; uploads are never written there.
        /// </summary>
        private const string WebAttachmentsFolder = "beas-web-attachments";

        /// <summary>
        /// Membership picks the pictures root for both upload and lookup; matching ignores case, so
        /// .PNG counts.
        /// </summary>
        private static readonly HashSet<string> PictureExtensions = new(StringComparer.OrdinalIgnoreCase)
            { ".png", ".jpg", ".jpeg", ".gif", ".bmp", ".webp", ".svg", ".tif", ".tiff", ".ico" };

        private readonly IFileStoreRootsRepository roots;
        private readonly IAttachmentRulesRepository attachmentRules;
        private readonly ICustomIconsRepository customIcons;
        private readonly IWebHostEnvironment environment;

        public AttachmentsService(
            IFileStoreRootsRepository roots,
            IAttachmentRulesRepository attachmentRules,
            ICustomIconsRepository customIcons,
            IWebHostEnvironment environment)
        {
            this.roots = roots;
            this.attachmentRules = attachmentRules;
            this.customIcons = customIcons;
            this.environment = environment;
        }

        public async Task<FileStoreRulesDto> GetRulesAsync() => (await attachmentRules.GetAsync()).ToDto();

        public async Task<AttachmentUploadResult> UploadAsync(string originalFileName, Stream stream, bool overwrite)
        {
            AttachmentRules rules = await attachmentRules.GetAsync();

            var extension = FileNameSanitizer.Extension(originalFileName);
            rules.EnsureAccepted(extension);
            // If the raw extension equals the sanitized one apart from case, the uploader's casing
            // is kept; otherwise the sanitized form is used.
            var uploadedExtension = Path.GetExtension(originalFileName);
            if (uploadedExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                extension = uploadedExtension;

            var baseName = FileNameSanitizer.BaseName(originalFileName);
            // Runs of dots collapse to one and trailing dots and spaces go; e.g. "a...b.. "
            // becomes "a.b. " and then "a.b".
            baseName = Regex.Replace(baseName, @"\.{2,}", ".").TrimEnd('.', ' ');
            if (baseName.Length == 0)
                throw new global::System.ComponentModel.DataAnnotations.ValidationException("The file name is empty after removing invalid characters.");

            var fileName = baseName + extension;

            // E.g. a 97-character base name with .pdf gives 101 characters and is refused.
            if (fileName.Length > MaxFileNameLength)
                throw new global::System.ComponentModel.DataAnnotations.ValidationException($"The file name must be at most {MaxFileNameLength} characters long.");

            var root = PictureExtensions.Contains(extension)
                ? await roots.GetPicturesRootAsync()
                : await roots.GetAttachmentsRootAsync();

            var directory = Path.GetFullPath(root);
            var filePath = Path.Combine(directory, fileName);

            // When overwriting, data goes to a uniquely named temporary file beside the target and
            // is moved over it only after the whole copy, so a failed upload leaves the existing
            // file as it was; otherwise the target itself is created.
            var writePath = overwrite
                ? Path.Combine(directory, $"~{Guid.NewGuid():N}.upload")
                : filePath;

            var output = OpenForWrite(directory, writePath, filePath, overwrite);
            // Null means the target exists and overwrite is off; the name comes back with no
            // attachment and nothing is written.
            if (output == null)
                return new AttachmentUploadResult(fileName, null);

            long written;
            try
            {
                // The stream is disposed before the move so the temporary file is closed when it
                // is renamed.
                await using (output)
                {
                    written = await Others.Utils.StreamLimits.CopyWithinLimitAsync(stream, output, rules.MaxSizeBytes);
                }

                if (overwrite)
                    File.Move(writePath, filePath, overwrite: true);
            }
            catch
            {
                // Removes whatever was being written, the temporary file or the partly written
                // target, then rethrows the original exception.
                TryDelete(writePath);
                throw;
            }

            var attachment = new AttachmentDto
            {
                FileName = fileName,
                OriginalName = originalFileName,
                Url = "api/system/attachments/" + Uri.EscapeDataString(fileName),
                SizeBytes = written,
                UploadedAt = DateTime.UtcNow,
            };

            return new AttachmentUploadResult(fileName, attachment);
        }

        public async Task<string?> GetFilePathAsync(string fileName)
        {
            // Names with a separator, a colon, ".." or surrounding whitespace get null without
            // touching the disk.
            if (!IsBareFileName(fileName)) return null;

            var picture = PictureExtensions.Contains(Path.GetExtension(fileName));
            // The first folder holding the file wins; an unresolvable root or a name escaping its
            // folder is skipped.
            foreach (var candidate in CandidateFolders(picture))
            {
                var folder = await candidate();
                var path = Confined(folder, fileName);
                if (path is not null && File.Exists(path)) return path;
            }

            return await customIcons.GetFilePathAsync(fileName);
        }

        /// <summary>
        /// Each entry is deferred, so later roots are resolved only when earlier folders miss: the
        /// root matching the file type, the other root, the web attachments subfolder, then the
        /// legacy store under the content root.
        /// </summary>
        private IEnumerable<Func<Task<string?>>> CandidateFolders(bool picture)
        {
            yield return () => Optional(picture ? roots.GetPicturesRootAsync : roots.GetAttachmentsRootAsync);
            yield return () => Optional(picture ? roots.GetAttachmentsRootAsync : roots.GetPicturesRootAsync);
            yield return async () =>
            {
                var attachments = await Optional(roots.GetAttachmentsRootAsync);
                return attachments is null
                    ? null
                    : Path.Combine(attachments, WebAttachmentsFolder);
            };
            yield return () => Task.FromResult<string?>(ServerLayout.LegacyStoreDirectory(environment.ContentRootPath, "attachments"));
        }

        /// <summary>
        /// A ValidationException while resolving a root becomes null, which Confined treats as a
        /// folder to skip; other exceptions propagate.
        /// </summary>
        private static async Task<string?> Optional(Func<Task<string>> root)
        {
            try { return await root(); }
            catch (global::System.ComponentModel.DataAnnotations.ValidationException) { return null; }
        }

        private static bool IsBareFileName(string? fileName) =>
            !string.IsNullOrWhiteSpace(fileName) &&
            fileName.IndexOfAny(new[] { '/', '\\', ':' }) < 0 &&
            !fileName.Contains("..") &&
            fileName == fileName.Trim();

        private static FileStream? OpenForWrite(string directory, string writePath, string filePath, bool overwrite)
        {
            try
            {
                Directory.CreateDirectory(directory);
                // CreateNew fails if the path exists, which is how a clash with an existing target
                // is detected.
                return new FileStream(writePath, FileMode.CreateNew, FileAccess.Write);
            }
            catch (IOException) when (!overwrite && File.Exists(filePath))
            {
                // The filter limits this to an existing target in non-overwrite mode; any other
                // IOException reaches the last handler.
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    "The attachments folder is not writable by the server. Check the folder permissions for the account the BeasWeb service runs under.");
            }
            catch (IOException ex)
            {
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    "The file could not be written to the attachments folder: " + ex.Message);
            }
        }

        private static void TryDelete(string filePath)
        {
            // Errors are swallowed so the caller sees the upload's own exception.
            try { File.Delete(filePath); }
            catch { }
        }

        private static string? Confined(string? folder, string fileName)
        {
            if (string.IsNullOrWhiteSpace(folder)) return null;

            // The trailing separator stops a sibling from passing as inside; e.g. root C:\data\
            // accepts C:\data\a.pdf but not C:\data2\a.pdf, comparing without case.
            var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
            var resolved = Path.GetFullPath(Path.Combine(root, fileName));
            return resolved.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? resolved : null;
        }
    }
}
