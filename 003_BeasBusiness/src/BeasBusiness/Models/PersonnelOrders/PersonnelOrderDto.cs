/*
 * Flat public record for one personnel order entry, with its order, customer, item and resource
 * details. It has no behaviour. Its fields match PersonnelOrderRow almost one for one. It adds
 * TypeBitmapId and OpSequence and drops PosText. Where the row has three closed flags and a
 * nullable int Cancel, this record has only two booleans, Complete and Canceled. Whatever code
 * builds this object decides those two values.
 */
using System;

namespace BeasBusiness.Models.PersonnelOrders;

public class PersonnelOrderDto
{
    /// <summary>
    /// BuchNrId, BelnrId, BelposId and PosId are non-nullable ints, so an unset value reads as 0
    /// rather than null.
    /// </summary>
    public int BuchNrId { get; set; }
    public string? PersId { get; set; }
    public string? DisplayName { get; set; }
    public string? Name1 { get; set; }
    public string? Name2 { get; set; }
    public string? Name3 { get; set; }
    public string? Typ { get; set; }
    public string? TypeName { get; set; }
    public string? TypeBitmapId { get; set; }
    public int BelnrId { get; set; }
    public int BelposId { get; set; }
    public int PosId { get; set; }
    public int? SortId { get; set; }
    public string? OpSequence { get; set; }
    public DateTime? AnfZeit { get; set; }
    public DateTime? EndZeit { get; set; }
    /// <summary>
    /// Zeit is non-nullable and defaults to 0, unlike the nullable quantity and factor fields
    /// around it.
    /// </summary>
    public decimal Zeit { get; set; }
    public decimal? MengeGutRm { get; set; }
    public decimal? MengeSchlechtRm { get; set; }
    public string? RmMe { get; set; }
    /// <summary>
    /// Complete and Canceled default to false. PersonnelOrderRow has no fields with these names, so
    /// their values come from whoever fills this object.
    /// </summary>
    public bool Complete { get; set; }
    public bool Canceled { get; set; }
    public string? Grund { get; set; }
    public string? Activity { get; set; }
    public string? AplatzId { get; set; }
    public string? KststId { get; set; }
    public string? Auftrag { get; set; }
    public DateTime? Beldat { get; set; }
    public string? KndId { get; set; }
    public string? KndName { get; set; }
    public string? ItemCode { get; set; }
    public string? Project { get; set; }
    public decimal? MengeGut { get; set; }
    public decimal? MengeSchlecht { get; set; }
    public decimal? RmFaktor { get; set; }
    public decimal? TimeFactor { get; set; }
    public decimal? ExternalCost { get; set; }
    public string? BplName { get; set; }
    public string? TimeTypeId { get; set; }
    public string? WkzId { get; set; }
    public string? BatchNum { get; set; }
    public string? LogInfo { get; set; }
    public string? AdditionalText { get; set; }
    public decimal? QuantityPlanned { get; set; }
    public string? StockUom { get; set; }
    public string? PositionUom { get; set; }
    public string? ResourceDescription { get; set; }
    public string? ResourceGroup { get; set; }
    public string? ResourceLocation { get; set; }
    public string? ResourceType { get; set; }
    /// <summary>
    /// Fifteen plain string slots, UDF1 to UDF15, matching the fifteen on PersonnelOrderRow. None
    /// of them is limited or checked here.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? UDF5 { get; set; }
    public string? UDF6 { get; set; }
    public string? UDF7 { get; set; }
    public string? UDF8 { get; set; }
    public string? UDF9 { get; set; }
    public string? UDF10 { get; set; }
    public string? UDF11 { get; set; }
    public string? UDF12 { get; set; }
    public string? UDF13 { get; set; }
    public string? UDF14 { get; set; }
    public string? UDF15 { get; set; }
}
