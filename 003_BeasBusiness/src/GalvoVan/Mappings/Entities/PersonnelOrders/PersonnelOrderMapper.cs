/*
 * Flattens one order-position row into the UI-facing DTO in a single pass, with no conversion in
 * the other direction. Every text column goes through Trimmed, so the UI sees null instead of
 * blanks. TypeBitmapId is chosen from the trimmed Typ: " H " maps to the green image, and null or
 * any unlisted code maps to the gray one. OpSequence falls back to PosId when PosText is blank, so
 * PosId 20 with PosText "  " yields "20". Complete is true when any one of the operation, position
 * or header closed flags is set.
 */
using BeasBusiness.Models.PersonnelOrders;

namespace BeasBusiness.Mappings.Entities.PersonnelOrders;

/// <summary>
/// Maps PERS-related order data between the domain projection and UI-facing DTOs.
/// </summary>
internal static class PersonnelOrderMapper
{
    /// <summary>
    /// Returns null for null or whitespace-only input, and otherwise the trimmed text. Because the
    /// Typ match uses this result, a padded code still finds its bitmap. Canceled does not go
    /// through it: a null Cancel counts as 0 and gives false, and any nonzero value gives true.
    /// Numeric, date and UDF values skip trimming and are copied unchanged.
    /// </summary>
    private static string? Trimmed(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value!.Trim();

    /// <summary>Projects the extended order-position row onto the UI-facing DTO.</summary>
    public static PersonnelOrderDto ToDto(PersonnelOrderRow row) =>
        new()
        {
            BuchNrId = row.BuchNrId,
            PersId = Trimmed(row.PersId),
            DisplayName = Trimmed(row.DisplayName),
            Name1 = Trimmed(row.Name1),
            Name2 = Trimmed(row.Name2),
            Name3 = Trimmed(row.Name3),
            Typ = Trimmed(row.Typ),
            TypeName = Trimmed(row.TypeName),
            TypeBitmapId = Trimmed(row.Typ) switch
            {
                "R" => "bmp\\timereceipt_blue_fill.png",
                "H" => "bmp\\timereceipt_green_fill.png",
                "N" => "bmp\\timereceipt_red_fill.png",
                _ => "bmp\\timereceipt_gray_fill.png"
            },
            BelnrId = row.BelnrId,
            BelposId = row.BelposId,
            PosId = row.PosId,
            SortId = row.SortId,
            OpSequence = Trimmed(row.PosText) ?? row.PosId.ToString(),
            AnfZeit = row.AnfZeit,
            EndZeit = row.EndZeit,
            Zeit = row.Zeit,
            MengeGutRm = row.MengeGutRm,
            MengeSchlechtRm = row.MengeSchlechtRm,
            RmMe = Trimmed(row.RmMe),
            Complete = row.OperationClosed || row.PositionClosed || row.HeaderClosed,
            Canceled = (row.Cancel ?? 0) != 0,
            Grund = Trimmed(row.Grund),
            Activity = Trimmed(row.Activity),
            AplatzId = Trimmed(row.AplatzId),
            KststId = Trimmed(row.KststId),
            Auftrag = Trimmed(row.Auftrag),
            Beldat = row.Beldat,
            KndId = Trimmed(row.KndId),
            KndName = Trimmed(row.KndName),
            ItemCode = Trimmed(row.ItemCode),
            Project = Trimmed(row.Project),
            MengeGut = row.MengeGut,
            MengeSchlecht = row.MengeSchlecht,
            RmFaktor = row.RmFaktor,
            TimeFactor = row.TimeFactor,
            ExternalCost = row.ExternalCost,
            BplName = Trimmed(row.BplName),
            TimeTypeId = Trimmed(row.TimeTypeId),
            WkzId = Trimmed(row.WkzId),
            BatchNum = Trimmed(row.BatchNum),
            LogInfo = Trimmed(row.LogInfo),
            AdditionalText = Trimmed(row.AdditionalText),
            QuantityPlanned = row.QuantityPlanned,
            StockUom = row.StockUom,
            PositionUom = row.PositionUom,
            ResourceDescription = Trimmed(row.ResourceDescription),
            ResourceGroup = Trimmed(row.ResourceGroup),
            ResourceLocation = Trimmed(row.ResourceLocation),
            ResourceType = Trimmed(row.ResourceType),
            UDF1 = row.UDF1,
            UDF2 = row.UDF2,
            UDF3 = row.UDF3,
            UDF4 = row.UDF4,
            UDF5 = row.UDF5,
            UDF6 = row.UDF6,
            UDF7 = row.UDF7,
            UDF8 = row.UDF8,
            UDF9 = row.UDF9,
            UDF10 = row.UDF10,
            UDF11 = row.UDF11,
            UDF12 = row.UDF12,
            UDF13 = row.UDF13,
            UDF14 = row.UDF14,
            UDF15 = row.UDF15
        };
}
