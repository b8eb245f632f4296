namespace BeasBusiness.Others.WorkOrders;

/// <summary>
/// The engine's <c>sapObjType</c> labels for a batch calculation line's reservation
/// links (<c>AlterReservationService</c>'s case ladder).
/// </summary>
internal static class WorkOrderReservationTypes
{
    /// <summary>
    /// Work-order link for inflow purposes (<c>P</c>) — <c>insert_wo_res_for_lfs</c>.
    /// </summary>
    public const string WorkOrderLink = "wo";

    /// <summary>
    /// Inflow reservation (<c>R</c>) on a grey (planning) line — <c>insert_rs_for_row_gr</c>
    /// SKIPS its <c>AlterQuantityMainNew</c> call entirely in that case, so the
    /// booking kernel never sees a balanced inflow and the <c>lqmng_ser</c>/<c>lqmng_chb</c>
    /// row never appears. The engine fills this link immediately instead, stored as
    /// <c>F</c> (free) so it already counts as warehoused on the next screen pass.
    /// </summary>
    public const string Inflow = "P";

    /// <summary>
    /// Where <c>!_OP_CLOSE_WO</c> parks every inflow <c>wo</c> link it deletes
    /// (<c>sapObjType = 'A'</c>).
    /// </summary>
    public const string ParkedByClose = "A";
}
