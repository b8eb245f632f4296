/*
 * Holds an item's material position as plain properties that mirror most of ItemMaterialDB's
 * columns, without EF Core attributes or navigations, and checks its minimal business rules in
 * Validate. The one-character active flag appears here as a bool IsActive, while the 0/1 flags
 * stay nullable ints. Validate is the only behavior: it gathers every failed rule before throwing,
 * so a caller sees all problems in one ValidationException rather than just the first.
 */
namespace BeasBusiness.Models.Item.ItemMaterial;

using System;
using global::System.Collections.Generic;
using global::System.ComponentModel.DataAnnotations;

/// <summary>
/// Pure domain model for ItemMaterial, encapsulating SAP Beas business rules.
/// </summary>
internal class ItemMaterialDomain
{
    public required string ItemCode { get; set; }

    /// <summary>
    /// Not required here, unlike in ItemMaterialDB, so an unset position defaults to 0, and
    /// Validate does not check it.
    /// </summary>
    public int PositionId { get; set; }

    public string? PositionText { get; set; }

    public bool IsActive { get; set; }

    public string? MaterialCode { get; set; }

    public string? MaterialDescription { get; set; }

    public string? Version { get; set; }

    public decimal? InputQuantity { get; set; }

    public string? InputUnitCode { get; set; }

    public decimal? InputFactor { get; set; }

    public decimal? ScrapFixedQty { get; set; }

    public decimal? ScrapPercentage { get; set; }

    public int? LinkedOperation { get; set; }

    public string? WhsCode { get; set; }

    public string? BinCode { get; set; }

    public string? DrawingNumber { get; set; }

    public int? RoundingType { get; set; }

    public int? RoundingDecimals { get; set; }

    public decimal? Length { get; set; }

    public decimal? Width { get; set; }

    public decimal? Height { get; set; }

    public string? Info { get; set; }

    public string? AdditionalText { get; set; }

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public string? IVersionFrom { get; set; }

    public string? IVersionTo { get; set; }

    public string? IVersionRange { get; set; }

    public int? OnlyReservationBooking { get; set; }

    public int? DontPostScrap { get; set; }

    public int? PlanningMethod { get; set; }

    public string? BitmapName { get; set; }

    public int? ColorId { get; set; }

    public int? NonSynchronized { get; set; }

    public decimal StockQuantity { get; set; }

    public decimal ConsumptionQuantity { get; set; }

    public decimal? QuantityPer { get; set; }

    public string? Formula { get; set; }

    public string? CaftInfo { get; set; }

    public int? UnitIn { get; set; }

    public string? Scripts { get; set; }

    public string? ExpandId { get; set; }

    public string? AlternativeMaterial { get; set; }

    public string? BeasVersion { get; set; }

    public decimal? RestChargeOff { get; set; }

    public int? SortId { get; set; }

    public int? UseOwnDescription { get; set; }

    public string? ShortVariant { get; set; }

    public string? BbdOption { get; set; }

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

    /// <summary>
    /// Throws System.ComponentModel.DataAnnotations.ValidationException with the messages joined by
    /// single spaces, and returns normally when both checks pass; no other field is checked.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(ItemCode))
        {
            errors.Add("ItemCode is required.");
        }

        // Whitespace counts as missing. The material is needed only when UseOwnDescription is not
        // 1, so null, 0 or any other value still demands it. Example: ItemCode "" and MaterialCode
        // null with UseOwnDescription null yields "ItemCode is required. MaterialCode is
        // required."
        if (string.IsNullOrWhiteSpace(MaterialCode))
        {
            if (UseOwnDescription != 1)
            {
                errors.Add("MaterialCode is required.");
            }
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
