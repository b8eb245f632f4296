/*
 * Flattens a joined personnel booking row into a DTO, trimming text and turning blank text into
 * null.
 */
using BeasBusiness.Models.PersonnelOrders;

namespace BeasBusiness.Mappings.Entities.PersonnelOrders;

internal static class PersonnelOrderMapper
{
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// OpSequence falls back to the position number as text when PosText is blank, so PosText "  "
    /// with PosId 20 gives "20". Complete is true when any one of the operation, position or header
    /// flags is closed. Canceled is true for any nonzero Cancel, and a null Cancel counts as 0.
    /// </summary>
    public static PersonnelOrderDto ToDto(PersonnelOrderRow row) => new()
    {
        BuchNrId = row.BuchNrId,
        PersId = Trimmed(row.PersId),
        Typ = Trimmed(row.Typ),
        TypeName = Trimmed(row.TypeName),
        BelnrId = row.BelnrId,
        BelposId = row.BelposId,
        PosId = row.PosId,
        OpSequence = Trimmed(row.PosText) ?? row.PosId.ToString(),
        AnfZeit = row.AnfZeit,
        EndZeit = row.EndZeit,
        Zeit = row.Zeit,
        MengeGutRm = row.MengeGutRm,
        MengeSchlechtRm = row.MengeSchlechtRm,
        RmMe = Trimmed(row.RmMe),
        Complete = row.OperationClosed || row.PositionClosed || row.HeaderClosed,
        Canceled = row.Cancel.GetValueOrDefault() != 0,
        Grund = Trimmed(row.Grund),
        Activity = Trimmed(row.Activity),
        AplatzId = Trimmed(row.AplatzId),
        KststId = Trimmed(row.KststId),
        Auftrag = Trimmed(row.Auftrag),
        Beldat = row.Beldat,
        KndId = Trimmed(row.KndId),
        KndName = Trimmed(row.KndName),
        ItemCode = Trimmed(row.ItemCode),
        Project = Trimmed(row.Project)
    };
}
