namespace BeasBusiness.Models.InventoryTransaction;

/// <summary>
/// The work-order stamps written on a stock line, in one place.
///
/// <para>The names differ by database: HANA carries <c>U_beas_belnrid</c> /
/// <c>U_beas_belposid</c> / <c>U_beas_posid</c>, while SQL Server carries <c>U_belnrid</c> /
/// <c>U_belposid</c> / <c>U_posid</c>, so the right set is fixed by the connection.</para>
/// </summary>
public static class SapWorkOrderLink
{
    /// <summary>
    /// Whether the connection is to HANA, read off the EF provider name.
    /// </summary>
    public static bool UsesHanaNames(string efProviderName)
    {
        // A null provider name counts as not HANA, so the SQL Server column names are used.
        return efProviderName?.Contains("Hana", StringComparison.OrdinalIgnoreCase) ?? false;
    }

    /// <summary>
    /// Exactly one set of columns is written; the other set is left untouched. Null ids clear the
    /// stamp.
    /// </summary>
    public static void Apply(ISapWorkOrderLink line, int? workOrderId, int? positionId, int? bomLineId, bool hana)
    {
        if (hana)
        {
            line.U_beas_belnrid  = workOrderId;
            line.U_beas_belposid = positionId;
            line.U_beas_posid    = bomLineId;
            return;
        }

        // SQL Server column names.
        line.U_belnrid  = workOrderId;
        line.U_belposid = positionId;
        line.U_posid    = bomLineId;
    }
}
