namespace BeasBusiness.Others.Utils;

/// <summary>
/// Splits an uploaded file's name into a base name and an extension that are safe to write on the
/// server, whatever the client sent (a path, reserved characters, a mixed-case extension).
/// </summary>
public static class FileNameSanitizer
{
    // Windows' reserved characters, refused on every platform since the stores are Windows shares.
    private static readonly char[] Reserved = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    /// <summary>The name without folder and extension, with reserved and control characters removed and trimmed.</summary>
    public static string BaseName(string originalFileName)
    {
        var name = Path.GetFileNameWithoutExtension(FileNameOnly(originalFileName));
        return new string(name.Where(ch => !char.IsControl(ch) && Array.IndexOf(Reserved, ch) < 0).ToArray()).Trim();
    }

    /// <summary>The extension in lower case with its dot (".jpg"), letters and digits only; empty when there is none.</summary>
    public static string Extension(string originalFileName)
    {
        var extension = Path.GetExtension(FileNameOnly(originalFileName)).TrimStart('.');
        var clean = new string(extension.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
        return clean.Length == 0 ? string.Empty : "." + clean;
    }

    // Both separators count, so "C:\\x\\a.png" from a Windows client gives "a.png" here too.
    private static string FileNameOnly(string name) => name[(name.LastIndexOfAny(['\\', '/']) + 1)..];
}
