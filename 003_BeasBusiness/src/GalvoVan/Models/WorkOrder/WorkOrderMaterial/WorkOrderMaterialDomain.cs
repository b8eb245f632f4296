/*
 * Holds a work order material position and checks it with Validate. Validate runs every rule,
 * gathers the messages in one list and throws one ValidationException that joins them with spaces,
 * so a position with several faults reports them together. The rules cover a positive DocEntry, a
 * non-negative LineNumber, a non-blank ItemCode, length caps on text fields, a fixed letter set
 * for PlanningMethod, and a size cap on the three cost fields through the shared CostLimit.
 * Quantities, dates, BomLineId and the other numeric fields are not checked.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderMaterial;

internal class WorkOrderMaterialDomain
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    /// <summary>
    /// Validate puts no range on BomLineId, unlike the DTO, which requires it to be zero or more.
    /// </summary>
    public int BomLineId { get; set; }
    public string? ItemName { get; set; }
    public string? ItemCode { get; set; }
    public string? DrawingNumber { get; set; }
    public string? RawMaterialId { get; set; }
    public string? MatchCode { get; set; }
    public string? Group { get; set; }
    public string? Project { get; set; }
    public string? PositionText { get; set; }
    public int? SortId { get; set; }
    public int? OperationId { get; set; }

    /// <summary>
    /// A non-nullable bool, so it is false unless set.
    /// </summary>
    public bool Closed { get; set; }
    public decimal? StockQuantity { get; set; }
    public decimal? ConsumptionQuantity { get; set; }
    public decimal? QuantityPer { get; set; }
    public decimal? WasteQuantity { get; set; }
    public decimal? UnitConversionFactor { get; set; }
    public decimal? Scrap { get; set; }
    public int? RoundType { get; set; }
    public int? RoundDecimals { get; set; }
    public int? DontBookScrap { get; set; }
    public decimal? Dimension1 { get; set; }
    public decimal? Dimension2 { get; set; }
    public decimal? Dimension3 { get; set; }
    public string? Version { get; set; }
    public int? ColorId { get; set; }
    public string? StatusIcon { get; set; }
    public decimal? InputQuantity { get; set; }
    public string? InputUnit { get; set; }
    public decimal? InputFactor { get; set; }
    public decimal? ScrapPercent { get; set; }
    public decimal? WasteQuantityWarehouse { get; set; }
    public decimal? Density { get; set; }
    /// <summary>
    /// Validated to at most one character.
    /// </summary>
    public string? Form { get; set; }
    /// <summary>
    /// Null or empty means no planning method; otherwise it must be a single letter from the set
    /// checked in Validate.
    /// </summary>
    public string? PlanningMethod { get; set; }
    public int? PlaningSysNoSubMaterial { get; set; }
    public int? OnlyReservation { get; set; }
    public decimal? RestChargeOff { get; set; }
    public DateTime? DeliveryDate { get; set; }
    public int? ProjectUid { get; set; }
    /// <summary>
    /// This field and the two surcharges below are checked by absolute value against CostLimit.
    /// </summary>
    public decimal? MaterialCost { get; set; }
    public decimal? MarginalCostSurcharge { get; set; }
    public decimal? FullCostSurcharge { get; set; }
    public string? UserText { get; set; }
    public string? Info { get; set; }
    /// <summary>
    /// UDF1 through UDF15 each share one cap of 100 characters.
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
    public string? WarehouseCode { get; set; }
    public string? BinCode { get; set; }
    /// <summary>
    /// Validate the domain and throw a <see cref="ValidationException"/> if it’s invalid.
    /// </summary>
    public void Validate()
    {
        // Rules append to this list instead of throwing, so their order only sets the order of
        // messages in the final text.
        var errors = new List<string>();

        // Zero counts as missing for DocEntry. DocEntry 0 with LineNumber 0 yields only the
        // DocEntry message.
        if (this.DocEntry <= 0)
        {
            errors.Add("DocEntry is required.");
        }

        if (this.LineNumber < 0)
        {
            errors.Add("LineNumber must not be negative.");
        }

        // ItemCode is the only required text field. The else keeps a blank code from also getting
        // the length message, and a null code never reaches Length because IsNullOrWhiteSpace is
        // true for null.
        if (string.IsNullOrWhiteSpace(this.ItemCode))
        {
            errors.Add("ItemCode is required.");
        }
        else if (this.ItemCode.Length > 50)
        {
            errors.Add("ItemCode must not exceed 50 characters.");
        }

        // Optional text fields share one pattern: null and empty strings pass, and only a non-null
        // value longer than its cap adds a message.
        if (this.ItemName != null && this.ItemName.Length > 200)
        {
            errors.Add("ItemName must not exceed 200 characters.");
        }

        if (this.DrawingNumber != null && this.DrawingNumber.Length > 50)
        {
            errors.Add("DrawingNumber must not exceed 50 characters.");
        }

        if (this.RawMaterialId != null && this.RawMaterialId.Length > 20)
        {
            errors.Add("RawMaterialId must not exceed 20 characters.");
        }

        if (this.MatchCode != null && this.MatchCode.Length > 50)
        {
            errors.Add("MatchCode must not exceed 50 characters.");
        }

        if (this.Group != null && this.Group.Length > 20)
        {
            errors.Add("Group must not exceed 20 characters.");
        }

        if (this.Project != null && this.Project.Length > 20)
        {
            errors.Add("Project must not exceed 20 characters.");
        }

        if (this.Version != null && this.Version.Length > 20)
        {
            errors.Add("Version must not exceed 20 characters.");
        }

        if (this.StatusIcon != null && this.StatusIcon.Length > 50)
        {
            errors.Add("StatusIcon must not exceed 50 characters.");
        }

        if (this.PositionText != null && this.PositionText.Length > 200)
        {
            errors.Add("PositionText must not exceed 200 characters.");
        }

        if (this.InputUnit != null && this.InputUnit.Length > 20)
        {
            errors.Add("InputUnit must not exceed 20 characters.");
        }

        if (this.UserText != null && this.UserText.Length > 255)
        {
            errors.Add("UserText must not exceed 255 characters.");
        }

        if (this.Info != null && this.Info.Length > 50)
        {
            errors.Add("Info must not exceed 50 characters.");
        }

        if (this.WarehouseCode != null && this.WarehouseCode.Length > 20)
        {
            errors.Add("WarehouseCode must not exceed 20 characters.");
        }

        if (this.BinCode != null && this.BinCode.Length > 20)
        {
            errors.Add("BinCode must not exceed 20 characters.");
        }

        if (this.Form != null && this.Form.Length > 1)
        {
            errors.Add("Form must not exceed 1 character.");
        }

        // A value such as "KA" fails this length rule and also the set check below, so it adds two
        // messages.
        if (this.PlanningMethod != null && this.PlanningMethod.Length > 1)
        {
            errors.Add("PlanningMethod must not exceed 1 character.");
        }

        // An empty string skips the set check, so null and empty both mean no method. The ==
        // comparison is ordinal and case-sensitive, so "k" is rejected.
        if (!string.IsNullOrEmpty(this.PlanningMethod))
        {
            var pm = this.PlanningMethod;
            if (!(pm == "K" || pm == "A" || pm == "B" || pm == "S" || pm == "O" || pm == "V" || pm == "T"))
            {
                errors.Add("PlanningMethod must be one of 'K', 'A', 'B', 'S', 'O', 'V', or 'T'.");
            }
        }

        // decimal(19,6) leaves 13 digits before the point, and CostLimit is 10^13. So
        // 9999999999999.5 passes, while 10000000000000 and -10000000000000 fail. Digits beyond the
        // sixth decimal place are not checked.
        if (this.MaterialCost.HasValue && Math.Abs(this.MaterialCost.Value) >= CostLimit)
        {
            errors.Add("MaterialCost must fit a decimal(19,6) value.");
        }

        if (this.MarginalCostSurcharge.HasValue && Math.Abs(this.MarginalCostSurcharge.Value) >= CostLimit)
        {
            errors.Add("MarginalCostSurcharge must fit a decimal(19,6) value.");
        }

        if (this.FullCostSurcharge.HasValue && Math.Abs(this.FullCostSurcharge.Value) >= CostLimit)
        {
            errors.Add("FullCostSurcharge must fit a decimal(19,6) value.");
        }

        // Each UDF field is reported under its own name, so several overlong fields give several
        // messages.
        if (this.UDF1 != null && this.UDF1.Length > 100)
        {
            errors.Add("UDF1 must not exceed 100 characters.");
        }

        if (this.UDF2 != null && this.UDF2.Length > 100)
        {
            errors.Add("UDF2 must not exceed 100 characters.");
        }

        if (this.UDF3 != null && this.UDF3.Length > 100)
        {
            errors.Add("UDF3 must not exceed 100 characters.");
        }

        if (this.UDF4 != null && this.UDF4.Length > 100)
        {
            errors.Add("UDF4 must not exceed 100 characters.");
        }

        if (this.UDF5 != null && this.UDF5.Length > 100)
        {
            errors.Add("UDF5 must not exceed 100 characters.");
        }

        if (this.UDF6 != null && this.UDF6.Length > 100)
        {
            errors.Add("UDF6 must not exceed 100 characters.");
        }

        if (this.UDF7 != null && this.UDF7.Length > 100)
        {
            errors.Add("UDF7 must not exceed 100 characters.");
        }

        if (this.UDF8 != null && this.UDF8.Length > 100)
        {
            errors.Add("UDF8 must not exceed 100 characters.");
        }

        if (this.UDF9 != null && this.UDF9.Length > 100)
        {
            errors.Add("UDF9 must not exceed 100 characters.");
        }

        if (this.UDF10 != null && this.UDF10.Length > 100)
        {
            errors.Add("UDF10 must not exceed 100 characters.");
        }

        if (this.UDF11 != null && this.UDF11.Length > 100)
        {
            errors.Add("UDF11 must not exceed 100 characters.");
        }

        if (this.UDF12 != null && this.UDF12.Length > 100)
        {
            errors.Add("UDF12 must not exceed 100 characters.");
        }

        if (this.UDF13 != null && this.UDF13.Length > 100)
        {
            errors.Add("UDF13 must not exceed 100 characters.");
        }

        if (this.UDF14 != null && this.UDF14.Length > 100)
        {
            errors.Add("UDF14 must not exceed 100 characters.");
        }

        if (this.UDF15 != null && this.UDF15.Length > 100)
        {
            errors.Add("UDF15 must not exceed 100 characters.");
        }

        // Throws only when at least one rule failed; a valid position returns without changing any
        // state.
        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }

    /// <summary>
    /// Shared by the three cost checks. As a static readonly field it is set once for the type.
    /// </summary>
    private static readonly decimal CostLimit = 10000000000000m;
}
