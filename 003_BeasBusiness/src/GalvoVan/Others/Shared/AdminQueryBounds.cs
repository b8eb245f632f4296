namespace BeasBusiness.Others.Shared;

/// <summary>
/// Limits applied to the look-back window and row count of administrative queries.
/// </summary>
internal static class AdminQueryBounds
{
    public const int MaxDays = 365;
    public const int MaxRows = 1000;

    /// <summary>
    /// Values of 0 or below become 1, and values above the cap become 365.
    /// </summary>
    public static int Days(int days) => Math.Clamp(days, 1, MaxDays);

    public static int Rows(int limit) => Math.Clamp(limit, 1, MaxRows);
}
