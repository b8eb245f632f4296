namespace BeasBusiness.Models.Views.MrpOrigin;

/// <summary>
/// One row of the MRP origin view: location, result or supply/demand line of one MRP scenario.
/// The hierarchy follows <see cref="Level"/>. Mirrors the display logic of the
/// egg:mrp_results calculation model: a location line shown as
/// folder without icon, every other line with icon. For location lines the <see cref="Name"/>
/// carries the plan date, not the warehouse name. Quantities stay null if a part of the MRP
/// result fields is empty, because the egg result layout varies per scenario, its source is
/// configured per column.
/// </summary>
public class MrpOriginRowDto
{
    /// <summary>Depth in the hierarchy, 0 = result line.</summary>
    public int Level { get; set; }

    /// <summary>Line type of the egg result model, e.g. Flow line, Forecast, Level proposal.</summary>
    public required string Kind { get; set; }

    /// <summary>True if this line starts a level in the hierarchy, e.g. a location line or a forecast group line.</summary>
    public bool IsStart { get; set; }

    /// <summary>MRP result table key, null for aggregated lines.</summary>
    public int? Id { get; set; }

    /// <summary>MRP result status: P planned, E exploded, S shortage.</summary>
    public string? Art { get; set; }

    /// <summary>Symbolic icon name of the egg model, e.g. ArrowIn, ArrowOut.</summary>
    public string? Icon { get; set; }

    /// <summary>
    /// Null for location and aggregated lines that are not tied to an item.
    /// </summary>
    public string? ItemCode { get; set; }

    public string? ItemName { get; set; }

    public string? InventoryUom { get; set; }

    public string? DrawingNumber { get; set; }

    /// <summary>What is shown: for location lines the plan date, otherwise code and/or name.</summary>
    public string? Name { get; set; }

    /// <summary>
    /// First information line of the row, shown with Name.
    /// </summary>
    public string? Info { get; set; }

    /// <summary>Additional second line of a result line, e.g. the text of the MRP grid list cell.</summary>
    public string? Info2 { get; set; }

    /// <summary>Additional third line of a result line, e.g. the text of the MRP grid list cell.</summary>
    public string? Info3 { get; set; }

    /// <summary>Result quantity, e.g. proposal or coverage quantity.</summary>
    public decimal? Quantity { get; set; }

    /// <summary>Reserved quantity of result lines.</summary>
    public decimal? Reservation { get; set; }

    /// <summary>Result aggregation: covered quantity.</summary>
    public decimal? CoveredQty { get; set; }

    /// <summary>Result aggregation: demand quantity.</summary>
    public decimal? DemandQty { get; set; }

    /// <summary>Result aggregation: covering quantity.</summary>
    public decimal? CoveringQty { get; set; }

    /// <summary>Table key of the supply/demand line.</summary>
    public int? DocEntry { get; set; }

    /// <summary>Supply/demand line number.</summary>
    public int? LineNum { get; set; }

    /// <summary>Document number of the referenced origin document.</summary>
    public int? DocNum { get; set; }

    /// <summary>Referenced origin date, e.g. purchase delivery date or order end date.</summary>
    public DateTime? Date { get; set; }

    /// <summary>Requirement date. Bound GMB lines show the end date of their egg element instead of this field.</summary>
    public DateTime? RequirementDate { get; set; }

    /// <summary>Business partner of the supply/demand line, e.g. supplier or customer.</summary>
    public string? CardName { get; set; }

    /// <summary>Production order number of a GMB result line.</summary>
    public string? OrderNumber { get; set; }

    /// <summary>Project assigned to the calculation row, usually a work order.</summary>
    public string? Project { get; set; }

    /// <summary>Coverage e.g. Covered, Unsecured, Action required.</summary>
    public string? Coverage { get; set; }
}

/// <summary>
/// Result for the tree display. The hierarchy follows the Level of the rows.
/// </summary>
public class MrpOriginTreeDto
{
    /// <summary>
    /// Rows in display order; the Level values define the tree, there is no parent reference.
    /// </summary>
    public required IReadOnlyList<MrpOriginRowDto> Rows { get; init; }

    /// <summary>True if the result with its full hierarchy was larger than the configured line limit and shown reduced to the level lines.</summary>
    public bool Truncated { get; init; }
}
