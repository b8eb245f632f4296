using System.Xml;
using System.Xml.Linq;

namespace ValdaVex.Infrastructure.Authentication;

internal static class UnprotectedKeyRemoval
{
    /// <summary>
    /// Deletes every key file in the directory that holds no protected secret
    /// and returns the file names that were removed.
    /// </summary>
    public static IReadOnlyList<string> RemoveUnprotectedKeys(string directory)
    {
        if (!Directory.Exists(directory))
        {
            return Array.Empty<string>();
        }

        var removed = new List<string>();
        // Only files named key-*.xml at the top level are looked at; subdirectories are not
        // searched.
        foreach (string file in Directory.EnumerateFiles(directory, "key-*.xml"))
        {
            if (IsUnprotected(file))
            {
                File.Delete(file);
                removed.Add(Path.GetFileName(file));
            }
        }

        return removed;
    }

    internal static bool IsUnprotected(string file)
    {
        XElement root;
        try
        {
            root = XElement.Load(file);
        }
        catch (Exception ex)
            when (ex is XmlException or IOException or UnauthorizedAccessException)
        {
            // A file that cannot be read is left alone.
            return false;
        }

        // Elements are matched by local name, so a masterKey inside a namespace is still found.
        List<XElement> masterKeys = root.Descendants().Where(e => e.Name.LocalName == "masterKey").ToList();
        // A file with no masterKey element is never deleted.
        if (masterKeys.Count > 0)
        {
            // One masterKey without an encryptedSecret beneath it is enough to delete the whole
            // file, even if other keys in it are protected.
            return masterKeys.Any(masterKey =>
                !masterKey.Descendants().Any(e => e.Name.LocalName == "encryptedSecret"));
        }

        return false;
    }
}
