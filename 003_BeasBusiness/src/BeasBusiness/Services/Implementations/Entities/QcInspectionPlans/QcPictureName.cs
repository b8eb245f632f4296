namespace BeasBusiness.Services.Implementations.Entities.QcInspectionPlans;

/// <summary>
/// Validates the bare <c>qcPictureName</c> value an inspection row holds: a plain file
/// name, never a path.
/// </summary>
public static class QcPictureName
{
    /// <summary>
    /// A bare picture NAME — never a path, relative or absolute. Path separators and the root/
    /// drive colon are banned outright, as are "." and ".."; an empty/whitespace value is
    /// accepted as-is.
    /// </summary>
    public static bool IsBareFileName(string name)
    {
        // Null counts as empty; surrounding whitespace is ignored, so " a.png " passes and "   "
        // is accepted like "".
        var n = (name ?? "").Trim();
        return n == "" || (n.IndexOfAny(['/', '\\', ':']) < 0 && n is not ("." or ".."));
    }
}
