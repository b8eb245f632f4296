namespace BeasBusiness.Others.Utils
{
    /// <summary>
    /// Splits an uploaded file name into a base name and an extension that are safe to use as a
    /// file name on Windows and Linux alike: any folder part is dropped and characters that are
    /// invalid in Windows file names are removed.
    /// </summary>
    public static class FileNameSanitizer
    {
        private static readonly char[] Invalid = "<>:\"/\\|?*".ToCharArray();

        /// <summary>
        /// The name without folder and extension, invalid characters removed and surrounding
        /// spaces trimmed; empty when nothing usable is left.
        /// </summary>
        public static string BaseName(string originalFileName)
            => Clean(Path.GetFileNameWithoutExtension(FileNamePart(originalFileName))).Trim();

        /// <summary>
        /// The extension with its dot, in lower case and with invalid characters removed; empty
        /// when the name has none.
        /// </summary>
        public static string Extension(string originalFileName)
        {
            var extension = Clean(Path.GetExtension(FileNamePart(originalFileName))).Trim().ToLowerInvariant();
            return extension == "." ? string.Empty : extension;
        }

        // Both separators count, so "C:\\temp\\a.pdf" sent by a Windows browser gives "a.pdf".
        private static string FileNamePart(string? name)
            => (name ?? string.Empty)[((name ?? string.Empty).LastIndexOfAny(new[] { '\\', '/' }) + 1)..];

        private static string Clean(string part)
            => new string(part.Where(c => !char.IsControl(c) && Array.IndexOf(Invalid, c) < 0).ToArray());
    }
}
