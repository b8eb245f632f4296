namespace BeasBusiness.Models.Views.MrpCurrentIncome;

/// <summary>
/// Item availability payload of the egg lifter "currentIncomes": the supply and demand lines of an
/// item state (or of a warehouse projection) over its stock aggregation variants, feeding the
/// "Current incomes" dialog: sortable lists per flow symbol, a flow diagram and related items.
/// Per design decision the Beas egg content is expressed via fields and line descriptions, no icons are returned.
/// </summary>
public class MrpCurrentIncomeDto
{
    /// <summary>Aggregation variant of the lines: Warehouse, WarehouseAndVersion or WarehouseAndBox.</summary>
    public required string Key { get; set; }

    /// <summary>Item the availability belongs to.</summary>
    public required string ItemCode { get; set; }

    /// <summary>Supply or Demand.</summary>
    public required string Kind { get; set; }

    /// <summary>True only for requests the Beas component itself generated (the "MRP" flow symbol).</summary>
    public bool IsBeasRequest { get; set; }

    /// <summary>
    /// Delivery date of supply lines, requirement date of demand lines.
    /// </summary>
    public DateTime? DeliveryDate { get; set; }

    /// <summary>Supplier for supply lines, customer for demand lines.</summary>
    public string? CardCode { get; set; }

    public int? DocNum { get; set; }

    public int? DocEntry { get; set; }

    public int? LineNum { get; set; }

    /// <summary>
    /// Nullable so that a missing quantity is not mistaken for zero.
    /// </summary>
    public decimal? Quantity { get; set; }

    public string? Uom { get; set; }

    public decimal? Price { get; set; }

    public string? Currency { get; set; }

    /// <summary>
    /// True if Price includes tax.
    /// </summary>
    public bool IsGrossPrice { get; set; }

    public string? WhsCode { get; set; }

    /// <summary>The egg "text" field, e.g. the information text of a purchase order.</summary>
    public string? Info { get; set; }

    /// <summary>User defined field updated by the egg.</summary>
    public string? Project { get; set; }

    /// <summary>User defined field updated by the egg, type of production.</summary>
    public string? ProductionType { get; set; }

    /// <summary>User defined egg fields.</summary>
    public string? Udf1 { get; set; }

    /// <summary>
    /// Further user-defined fields, filled when the egg writes them.
    /// </summary>
    public string? Udf2 { get; set; }

    public string? Udf3 { get; set; }

    public string? Udf4 { get; set; }

    public string? AdditionalText { get; set; }

    /// <summary>Referenced origin document type, e.g. SalesOrder, WorkOrder, Request, Forecast.</summary>
    public string? OriginType { get; set; }

    /// <summary>
    /// Document number of the origin document named by OriginType.
    /// </summary>
    public int? OriginDocNum { get; set; }

    public int? OriginDocEntry { get; set; }

    public int? OriginLine { get; set; }

    /// <summary>
    /// Second line reference of the origin, e.g. a position inside a work order position.
    /// </summary>
    public int? OriginLine2 { get; set; }

    /// <summary>Item variant, e.g. a work order position variant.</summary>
    public string? Variant { get; set; }

    public int? Configuration { get; set; }

    /// <summary>True for a released line.</summary>
    public bool Released { get; set; }

    /// <summary>
    /// Item version of the line; it matters for the WarehouseAndVersion key.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>Dimensions of the line.</summary>
    public decimal? Length { get; set; }

    /// <summary>
    /// Width and height complete the dimensions of the line.
    /// </summary>
    public decimal? Width { get; set; }

    public decimal? Height { get; set; }

    /// <summary>Purchase request key of open procurement supply, lookup target of the related item tab.</summary>
    public int? RequestId { get; set; }
}
