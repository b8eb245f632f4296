namespace BeasBusiness.Models.Permission;

/// <summary>
/// Code-mapping helpers for <see cref="AccessLevel"/>. The single-letter codes
/// are N (None), R (Read) and F (FullControl).
/// </summary>
public static class AccessLevelExtensions
{
    /// <summary>
    /// Any level outside the three known ones maps to "N".
    /// </summary>
    public static string ToCode(this AccessLevel level) => level switch
    {
        AccessLevel.None => "N",
        AccessLevel.Read => "R",
        AccessLevel.FullControl => "F",
        _ => "N"
    };

    /// <summary>
    /// Unknown, lowercase or empty codes fall back to None, so a bad code grants no access.
    /// </summary>
    public static AccessLevel ParseCode(this string? code) => code switch
    {
        "F" => AccessLevel.FullControl,
        "R" => AccessLevel.Read,
        "N" => AccessLevel.None,
        _ => AccessLevel.None
    };

    /// <summary>
    /// True when the actual level meets the required level (F satisfies R).
    /// </summary>
    public static bool Satisfies(this AccessLevel actual, AccessLevel required) => actual >= required;
}
