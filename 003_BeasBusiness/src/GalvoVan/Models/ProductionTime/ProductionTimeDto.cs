/*
 * Carries one production time transaction to API clients. It holds booking, document and position
 * ids, the order, person, resource and time window, recorded time, good and scrap quantities, cost
 * figures, audit stamps and free UDF text fields. After the transaction columns come descriptive
 * details for the person, the resource and the order, each group opened by its own summary. Nearly
 * every field is nullable, so an unset value stays null. The exceptions are the four integer ids,
 * Zeit and Abgkz, which always hold a value.
 */
using System;

namespace BeasBusiness.Models.ProductionTime;

/// <summary>
/// A single time transaction as exposed by the API.
/// </summary>
public class ProductionTimeDto
{
    public int BuchNrId { get; set; }
    public int BelnrId { get; set; }
    public int BelposId { get; set; }
    public int PosId { get; set; }
    public string? Typ { get; set; }
    public string? Auftrag { get; set; }
    public string? PersId { get; set; }
    public DateTime? AnfZeit { get; set; }
    public DateTime? EndZeit { get; set; }
    public decimal Zeit { get; set; }
    /// <summary>
    /// The explicit false equals the bool default, so a DTO built without setting it reads as false
    /// either way.
    /// </summary>
    public bool Abgkz { get; set; } = false;
    public string? TypeName { get; set; }
    public string? APlatzId { get; set; }
    public string? KststId { get; set; }
    /// <summary>
    /// Cost fields come in Gk/Vk pairs here and in the Ruest, AdditionalPc, AdditionalCost, PCost
    /// and AdditionalPCost groups. When adding or mapping one member of a pair, handle the other as
    /// well.
    /// </summary>
    public decimal? KostenGk { get; set; }
    public decimal? KostenVk { get; set; }
    public decimal? RuestGk { get; set; }
    public decimal? RuestVk { get; set; }
    public decimal? MengeGut { get; set; }
    public decimal? MengeSchlecht { get; set; }
    public string? Grund { get; set; }
    public bool? Auswaertsbearbeitung { get; set; }
    public int? ResourcenposId { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
    public decimal? MengeGutRm { get; set; }
    public decimal? MengeSchlechtRm { get; set; }
    public string? RmMe { get; set; }
    public decimal? RmFaktor { get; set; }
    public string? BatchNum { get; set; }
    /// <summary>
    /// UDF1 to UDF4 sit here, while UDF5 to UDF15 follow further down. All fifteen are nullable
    /// strings.
    /// </summary>
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }
    public string? TimeTypeId { get; set; }
    public bool? JournalEntry { get; set; }
    public DateTime? DocDate { get; set; }
    public DateTime? OrderDate { get; set; }
    public decimal? PositionQuantity { get; set; }
    public string? PositionUom { get; set; }
    public decimal? AdditionalPcGk { get; set; }
    public decimal? AdditionalPcVk { get; set; }
    public decimal? AdditionalCostGk { get; set; }
    public decimal? AdditionalCostVk { get; set; }
    public string? Project { get; set; }
    public string? PTimeTypeId { get; set; }
    public decimal? PCostGk { get; set; }
    public decimal? PCostVk { get; set; }
    public decimal? ExternalCost { get; set; }
    public decimal? AdditionalPCostGk { get; set; }
    public decimal? AdditionalPCostVk { get; set; }
    public bool? Cancel { get; set; }
    public int? ProcessId { get; set; }
    public decimal? TimeFactor { get; set; }
    public string? WkzId { get; set; }
    public int? PrjUid { get; set; }
    public string? DisplayName { get; set; }
    /// <summary>
    /// PostInDocEntry, PostOutDocEntry and PostInBomDocEntry are nullable document entry
    /// references; the last one is placed after the UDF block.
    /// </summary>
    public int? PostInDocEntry { get; set; }
    public int? PostOutDocEntry { get; set; }
    public string? StationName { get; set; }
    public int? SlaveFromMaster { get; set; }
    public int? BplId { get; set; }
    public string? BplName { get; set; }
    public string? LogInfo { get; set; }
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
    public int? PostInBomDocEntry { get; set; }

    /// <summary>Person details.</summary>
    public string? FirstName { get; set; }
    /// <summary>
    /// The person summary above FirstName also covers FirstName2 and LastName, which complete that
    /// group.
    /// </summary>
    public string? FirstName2 { get; set; }
    public string? LastName { get; set; }

    /// <summary>
    /// Machine / resource details.
    /// </summary>
    public string? ResourceDescription { get; set; }
    public string? ResourceGroup { get; set; }
    public string? ResourceLocation { get; set; }
    public string? ResourceType { get; set; }

    /// <summary>
    /// Order details.
    /// </summary>
    public string? ItemCode { get; set; }
    public string? CustomerId { get; set; }
    public string? CustomerName { get; set; }
    public string? AdditionalText { get; set; }
    public string? Activity { get; set; }
    public string? OpSequence { get; set; }
}
