namespace BeasBusiness.Services.Implementations.Entities.QcExpiringBatches;

/// <summary>
/// The expiry decision, extracted so it can be unit-tested without a database. A
/// batch belongs to the block set when its expiry date falls before the limit date, or —
/// where it carries a manufacturing date and a positive second shelf life — when the
/// manufacturing date plus the second shelf life falls before the limit date. Batches
/// without an expiry date are never selected.
/// </summary>
internal static class QcBatchExpiryRule
{
    public static bool IsExpiring(
        DateTime? expiryDate,
        DateTime? manufacturingDate,
        decimal secondShelfLifeDays,
        DateTime limitDate)
    {
        if (expiryDate is null)
            return false;

        var expiry = expiryDate.Value;
        // Dates only: the time of day on either side is ignored, and expiry equal to the limit
        // date is not expiring.
        if (expiry.Date < limitDate.Date)
            return true;

        // The second shelf life applies only when it is positive and a manufacturing date exists.
        if (secondShelfLifeDays <= 0 || manufacturingDate is null)
            return false;

        var manufacturing = manufacturingDate.Value;
        // Fractional days are truncated toward zero, e.g. 10.9 gives 10; made on 1 Mar with 10
        // days gives 11 Mar, which is expiring against a 12 Mar limit.
        return manufacturing.Date.AddDays((int)secondShelfLifeDays) < limitDate.Date;
    }
}
