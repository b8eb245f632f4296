namespace BeasBusiness.Models.Views.PlanningPool;

/// <summary>
/// Snapshot for the board planning pool window: the open production demand (positions with their
/// material components) of one planning date, together with availability, supply and the
/// already existing draft proposals so that drafts can be counted per status in the planning
/// board status chips.
/// </summary>
public class PlanningPoolDto
{
    /// <summary>
    /// Plain string rather than DateTime, like the other dates of the pool; an instance without a
    /// value carries an empty string.
    /// </summary>
    public string PlanningDate { get; set; } = "";

    /// <summary>
    /// All list properties start as empty lists, so a serialized pool never carries null
    /// collections.
    /// </summary>
    public List<PlanningPoolWarehouseDto> Warehouses { get; set; } = new();

    /// <summary>The manufactured items planned at the date (only items with a BOM).</summary>
    public List<PlanningPoolItemDto> Items { get; set; } = new();

    /// <summary>Open production positions of the date, including their material components.</summary>
    public List<PlanningPoolPositionDto> Positions { get; set; } = new();

    /// <summary>Current physical stock per item and warehouse (Beas warehouses only).</summary>
    public List<PlanningPoolStockDto> Stock { get; set; } = new();

    /// <summary>Open commitments (all production demand) per item and warehouse. The component
    /// detail of open positions and at-date drafts is contained in the position data; this list
    /// therefore reflects the demand from around the dates as well (scheduled in advance).</summary>
    public List<PlanningPoolCommitmentDto> Commitments { get; set; } = new();

    /// <summary>Open supply (purchase orders, in-house releases, production orders) per item and warehouse.</summary>
    public List<PlanningPoolReceiptDto> Receipts { get; set; } = new();
}

/// <summary>
/// Code and name default to empty strings, never null.
/// </summary>
public class PlanningPoolWarehouseDto
{
    public string Code { get; set; } = "";
    public string Name { get; set; } = "";
}

public class PlanningPoolItemDto
{
    public string ItemCode { get; set; } = "";
    public string ItemName { get; set; } = "";
    public string Uom { get; set; } = "";
}

public class PlanningPoolPositionDto
{
    /// <summary>SAP entry of the BeasProductionOrder.</summary>
    public int DocEntry { get; set; }

    /// <summary>Position number; unique per BOM.</summary>
    public int Position { get; set; }

    /// <summary>SAP line number of the parent position, null for the top-level position.</summary>
    public int? ParentPosition { get; set; }

    /// <summary>Manufactured item of the position.</summary>
    public string ItemCode { get; set; } = "";

    /// <summary>Open quantity.</summary>
    public decimal Quantity { get; set; }

    /// <summary>
    /// Dates of the pool are carried as strings; the format is set by whoever fills them.
    /// </summary>
    public string StartDate { get; set; } = "";

    public string EndDate { get; set; } = "";

    public string Status { get; set; } = "";

    public int Priority { get; set; }

    /// <summary>Priority code i.e. the label of the document priority.</summary>
    public string PriorityCode { get; set; } = "";

    /// <summary>
    /// The only nullable text of the position; the other strings default to empty.
    /// </summary>
    public string? Reference { get; set; }

    /// <summary>Manufacturing warehouse of the position.</summary>
    public string Warehouse { get; set; } = "";

    /// <summary>Whether the position has open components.</summary>
    public bool HasMaterialList { get; set; }

    /// <summary>Open components of the position.</summary>
    public List<PlanningPoolComponentDto> Components { get; set; } = new();
}

/// <summary>
/// Material component of a planning pool position.
/// </summary>
public class PlanningPoolComponentDto
{
    public int LineNumber { get; set; }

    public string ItemCode { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public decimal QuantityPerUnit { get; set; }

    public decimal Quantity { get; set; }

    /// <summary>Issued quantity of the component.</summary>
    public decimal Issued { get; set; }

    public string NeedDate { get; set; } = "";

    /// <summary>
    /// Null when the component is not linked to a source position.
    /// </summary>
    public int? SourcePosition { get; set; }
}

/// <summary>
/// Physical stock of one item in one warehouse.
/// </summary>
public class PlanningPoolStockDto
{
    public string ItemCode { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public decimal OnHand { get; set; }
}

/// <summary>
/// Open commitment of one item in one warehouse, together with the reference of the demand.
/// </summary>
public class PlanningPoolCommitmentDto
{
    public string ItemCode { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public decimal Quantity { get; set; }

    /// <summary>
    /// Empty string when no reference is set, never null.
    /// </summary>
    public string Reference { get; set; } = "";
}

public class PlanningPoolReceiptDto
{
    /// <summary>Source document, e.g. "Purchase Order 123", "Release 123" or "Production Order 123".</summary>
    public string Document { get; set; } = "";

    /// <summary>
    /// Empty string for supply without a vendor, e.g. internal production.
    /// </summary>
    public string Vendor { get; set; } = "";

    public string ItemCode { get; set; } = "";

    public string Warehouse { get; set; } = "";

    public decimal Quantity { get; set; }

    /// <summary>
    /// Supply date as a string, like the other dates of the pool.
    /// </summary>
    public string Date { get; set; } = "";

    /// <summary>Whether the purchase delivery date is confirmed.</summary>
    public bool Confirmed { get; set; }
}
