namespace BeasBusiness.Models.Precalculation;

using System;
using global::System.Collections.Generic;

/// <summary>
/// Domain frame of the precalculation header behind the calculation UI, with the
/// checks a header has to pass before it is saved.
/// </summary>
internal class PrecalculationDomain
{
    /// <summary>Item number (OITM.ItemCode) the precalculation refers to.</summary>
    public string? ItemCode { get; set; }

    /// <summary>Item version, empty for none (OWOR.Version).</summary>
    public string? Version { get; set; }

    /// <summary>Specification or breakdown variant A to K, null for none (OWOR.ShortVariant).</summary>
    public string? ShortVariant { get; set; }

    /// <summary>Configuration the version comes from, null without one (OWOR.ConfigurationId).</summary>
    public int? ConfigurationId { get; set; }

    /// <summary>Bill-based item number with version, empty for none (OWOR.BOMItemCode).</summary>
    public string? BomItemCode { get; set; }

    /// <summary>Work schedule under Production > Master Data, empty for none (OWOR.RoutingId).</summary>
    public string? RoutingId { get; set; }

    /// <summary>Calculation schema the position block is read with (OWOR.SchemaId).</summary>
    public string? SchemaId { get; set; }

    /// <summary>Single-level direction of the explosion (OWOR.SingleLevel).</summary>
    public bool OneLevel { get; set; }

    /// <summary>Material price source (OWOR.MaterialValuation).</summary>
    public string? MaterialValuation { get; set; }

    /// <summary>Second valuation, empty for none (OWOR.MaterialValuation2).</summary>
    public string? MaterialValuation2 { get; set; }

    /// <summary>Description (OWOR.Description).</summary>
    public string? Description { get; set; }

    /// <summary>Drawing number (OWOR.DrawingNumber).</summary>
    public string? DrawingNumber { get; set; }

    /// <summary>Project code (OWOR.Project).</summary>
    public string? Project { get; set; }

    /// <summary>Task or order number (OWOR.TaskId).</summary>
    public int? TaskId { get; set; }

    /// <summary>Business partner code (OWOR.CustomerCode).</summary>
    public string? CustomerCode { get; set; }

    /// <summary>Business partner name, joined on OWOR.CustomerCode = OCRD.CardCode.</summary>
    public string? CustomerName { get; set; }

    /// <summary>Customer's item number (OWOR.CustomerItemCode).</summary>
    public string? CustomerItemCode { get; set; }

    /// <summary>Customer's drawing number (OWOR.CustomerDrawingNumber).</summary>
    public string? CustomerDrawingNumber { get; set; }

    /// <summary>Who made the last change (OWOR.ChangedBy).</summary>
    public string? ChangedBy { get; set; }

    /// <summary>When it was last changed (OWOR.ChangeDate).</summary>
    public DateTime? ChangeDate { get; set; }

    /// <summary>Why it was changed (OWOR.ChangeReason).</summary>
    public string? ChangeReason { get; set; }

    /// <summary>Free-text information, searchable and printed (OWOR.Info).</summary>
    public string? Info { get; set; }

    /// <summary>Notification information (OWOR.NotificationInfo).</summary>
    public string? NotificationInfo { get; set; }

    /// <summary>Required completion date (OWOR.CompletionDate).</summary>
    public DateTime? CompletionDate { get; set; }

    /// <summary>Warehouse the item goes into when receipt is generated (OWOR.WarehouseCode).</summary>
    public string? WarehouseCode { get; set; }

    /// <summary>Branch, tenant (OWOR.BPLId and joined OBPL.BPLName).</summary>
    public int? BranchId { get; set; }

    /// <summary>
    /// Name of the branch in BranchId, joined from OBPL.BPLName; checked against 100 characters on
    /// save.
    /// </summary>
    public string? BranchName { get; set; }

    /// <summary>Special price flag (OWOR.SpecialPrice).</summary>
    public bool SpecialPrice { get; set; }

    /// <summary>Framework-agreement price flag (OWOR.BlanketAgreementPrice).</summary>
    public bool BlanketAgreementPrice { get; set; }

    /// <summary>Actual-price flag (OWOR.ActualPrice); excludes the automatic recalculation.</summary>
    public bool ActualPrice { get; set; }

    /// <summary>
    /// Raw header flag (OWOR.CalculateAutomatic). Null puts the switch back under the
    /// actual-price inverse; see <see cref="EffectiveCalculateAutomatic"/>.
    /// </summary>
    public bool? CalculateAutomatic { get; set; }

    /// <summary>
    /// Effective switch: the flag, or the actual-price inverse when the flag is null.
    /// </summary>
    public bool EffectiveCalculateAutomatic => IsAutomatic(CalculateAutomatic, ActualPrice);

    /// <summary>Automatic recalculation on lot size change; same null rule as <see cref="EffectiveCalculateAutomatic"/>.</summary>
    public static bool IsAutomatic(bool? calculateAutomatic, bool actualPrice) =>
        calculateAutomatic ?? !actualPrice;

    /// <summary>Integer-flag form for the B1 columns, 1 automatic, 0 manual.</summary>
    public static bool IsAutomatic(int? calculateAutomatic, int? actualPrice) =>
        IsAutomatic(calculateAutomatic.HasValue ? calculateAutomatic.Value == 1 : null,
            actualPrice.GetValueOrDefault() == 1);

    /// <summary>Unit the prices are quoted in, from B1 UoM management (ITM1).</summary>
    public string? DisplayUnit { get; set; }

    /// <summary>Calculation lot size and up to three further quantity lines (OWOR.Quantity).</summary>
    public decimal? Quantity1 { get; set; }

    /// <summary>
    /// Second quantity line; may stay null, and only a negative value is rejected.
    /// </summary>
    public decimal? Quantity2 { get; set; }

    /// <summary>
    /// Third quantity line; may stay null, and only a negative value is rejected.
    /// </summary>
    public decimal? Quantity3 { get; set; }

    /// <summary>
    /// Fourth quantity line; may stay null, and only a negative value is rejected.
    /// </summary>
    public decimal? Quantity4 { get; set; }

    /// <summary>Production price 1 to 4 (OWOR.Price).</summary>
    public decimal? Price1 { get; set; }

    /// <summary>
    /// Production price 2; null passes validation, a negative value does not.
    /// </summary>
    public decimal? Price2 { get; set; }

    /// <summary>
    /// Production price 3; null passes validation, a negative value does not.
    /// </summary>
    public decimal? Price3 { get; set; }

    /// <summary>
    /// Production price 4; null passes validation, a negative value does not.
    /// </summary>
    public decimal? Price4 { get; set; }

    /// <summary>Weight was typed or taken from the item and stays as it is (OWOR.ManualWeight).</summary>
    public bool ManualWeight { get; set; }

    /// <summary>Net weight of the finished item (OWOR.NetWeight).</summary>
    public decimal? NetWeight { get; set; }

    /// <summary>Gross weight of the finished item (OWOR.GrossWeight).</summary>
    public decimal? GrossWeight { get; set; }

    /// <summary>Weight unit (OWOR.UoMForWeight).</summary>
    public string? WeightUoM { get; set; }

    /// <summary>Factor from the weight unit to the item weight (OWOR.WeightRatio).</summary>
    public decimal? WeightFactor { get; set; }

    /// <summary>Scrap table the material scrap resolves against; null falls to the item default.</summary>
    public string? WasteTable { get; set; }

    /// <summary>Scrap percent (OWOR.ScrapPercentage).</summary>
    public decimal? ScrapPercent { get; set; }

    /// <summary>User-defined field 1, max 50 characters (OWOR.U_UDF1).</summary>
    public string? Udf1 { get; set; }

    /// <summary>User-defined field 2, max 50 characters (OWOR.U_UDF2).</summary>
    public string? Udf2 { get; set; }

    /// <summary>User-defined field 3, max 50 characters (OWOR.U_UDF3).</summary>
    public string? Udf3 { get; set; }

    /// <summary>User-defined field 4, max 50 characters (OWOR.U_UDF4).</summary>
    public string? Udf4 { get; set; }

    /// <summary>
    /// Collects every failure first and throws once at the end, so the user sees all problems in
    /// one message rather than fixing them one at a time. Item and schema are only required on a
    /// new header; an existing one may keep them empty.
    /// </summary>
    public void Validate(bool isNew, bool lotSizeChanged)
    {
        // Messages are joined with single spaces in the order added, so this order is the order
        // the user reads them.
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(Description))
            errors.Add("Description is required.");

        // Only a new header needs an item; later saves leave ItemCode as loaded.
        if (isNew && string.IsNullOrWhiteSpace(ItemCode))
            errors.Add("Item is required.");

        if (isNew && string.IsNullOrWhiteSpace(SchemaId))
            errors.Add("Calculation schema is required.");

        // Limits follow the OWOR column widths; null passes, since a null length comparison is
        // false.
        MaxLength(errors, Description, 255, "Description");
        MaxLength(errors, ItemCode, 50, "Item");
        MaxLength(errors, Version, 20, "Version");
        // One character holds the single variant letter; longer input would not fit the column.
        MaxLength(errors, ShortVariant, 1, "Variant");
        MaxLength(errors, BomItemCode, 60, "Bill of materials");
        MaxLength(errors, RoutingId, 60, "Routing");
        MaxLength(errors, SchemaId, 20, "Calculation schema");
        MaxLength(errors, MaterialValuation, 5, "Material valuation");
        MaxLength(errors, MaterialValuation2, 5, "Material valuation 2");
        MaxLength(errors, DrawingNumber, 50, "Drawing number");
        MaxLength(errors, Project, 20, "Project");
        MaxLength(errors, CustomerCode, 20, "Customer");
        MaxLength(errors, CustomerName, 255, "Customer name");
        MaxLength(errors, CustomerItemCode, 50, "Customer item number");
        MaxLength(errors, CustomerDrawingNumber, 50, "Customer drawing number");
        MaxLength(errors, ChangedBy, 20, "Changed by");
        MaxLength(errors, ChangeReason, 255, "Change reason");
        MaxLength(errors, Info, 255, "Info");
        MaxLength(errors, NotificationInfo, 255, "Notification info");
        MaxLength(errors, WarehouseCode, 20, "Warehouse");
        MaxLength(errors, BranchName, 100, "Branch");
        MaxLength(errors, DisplayUnit, 20, "Display unit");
        MaxLength(errors, WeightUoM, 10, "Weight unit");
        MaxLength(errors, WasteTable, 20, "Waste");
        MaxLength(errors, Udf1, 50, "UDF 1");
        MaxLength(errors, Udf2, 50, "UDF 2");
        MaxLength(errors, Udf3, 50, "UDF 3");
        MaxLength(errors, Udf4, 50, "UDF 4");

        // A null or zero lot size fails here, because a lifted comparison with null is false and
        // the negation turns it into an error. Without a lot size change the check is skipped, so
        // a stored null is tolerated.
        if (lotSizeChanged && !(Quantity1 > 0))
            errors.Add("Calculation lot size must be greater than zero.");

        // Null values pass this loop; only a value below zero is reported, once per field.
        foreach (var (value, label) in new (decimal? Value, string Label)[]
                 {
                     (Quantity1, "Calculation lot size"), (Quantity2, "Quantity 2"),
                     (Quantity3, "Quantity 3"), (Quantity4, "Quantity 4"),
                     (Price1, "Price 1"), (Price2, "Price 2"), (Price3, "Price 3"), (Price4, "Price 4"),
                     (NetWeight, "Net weight"), (GrossWeight, "Gross weight"), (WeightFactor, "Weight factor")
                 })
        {
            if (value < 0)
                errors.Add($"{label} must not be negative.");
        }

        // With a null flag the effective switch is the inverse of ActualPrice, so this only fires
        // when CalculateAutomatic is explicitly true while ActualPrice is on. Example: flag null,
        // actual price true gives false, no error; flag true, actual price true gives an error.
        if (EffectiveCalculateAutomatic && ActualPrice)
            errors.Add("Calculate automatically and Actual price cannot both be switched on.");

        // Null passes; 100 is excluded, so a full scrap share cannot be stored. Example: 99.5
        // passes, 100 fails.
        if (ScrapPercent is < 0 or >= 100)
            errors.Add("Scrap must be at least 0 and below 100 percent.");

        // The message is one string for the UI, without separate per-field entries.
        if (errors.Count > 0)
            throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }

    private static void MaxLength(List<string> errors, string? value, int max, string label)
    {
        // Null compares as false, so an absent value never counts as too long.
        if (value?.Length > max)
            errors.Add($"{label} must not exceed {max} characters.");
    }
}
