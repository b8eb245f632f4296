namespace BeasBusiness.Others.Mrp;

/// <summary>
/// One line of <c>MRP_ORIGIN</c>: a row of the MRP summary.
/// </summary>
internal sealed class MrpOriginLine
{
	public int? Id { get; init; }

	/// <summary>
	/// Values as read from the MRP_ORIGIN row; all columns are nullable.
	/// </summary>
	public string? Art { get; init; }

	public string? Icon { get; init; }

	public string? ItemCode { get; init; }

	public string? ItemName { get; init; }

	public string? InventoryUom { get; init; }

	public string? DrawingNumber { get; init; }

	public string? Name { get; init; }

	public string? Info { get; init; }

	public string? Info2 { get; init; }

	public string? Info3 { get; init; }

	/// <summary>
	/// Inflow, outflow, demand and reservation quantities of the line; null when the column is
	/// empty.
	/// </summary>
	public decimal? ProductionInflow { get; init; }

	public decimal? PurchaseInflow { get; init; }

	public decimal? SalesDemand { get; init; }

	public decimal? ProductionOutflow { get; init; }

	public decimal? Reservation { get; init; }

	public decimal? DemandQty { get; init; }

	public decimal? CoveredQty { get; init; }

	/// <summary>
	/// Date of the line, separate from RequirementDate.
	/// </summary>
	public DateTime? Date { get; init; }

	public DateTime? RequirementDate { get; init; }

	public string? Project { get; init; }

	public string? CrossReference { get; init; }

	/// <summary>
	/// The <c>COVERAGE</c> cell as text, listing the elements that cover the line.
	/// </summary>
	public string? Coverage { get; init; }

	/// <summary>
	/// Work order and position the line refers to, when it has one.
	/// </summary>
	public int? WorkOrder { get; init; }

	public int? WorkOrderPosition { get; init; }

	/// <summary>
	/// Child item's line number within the BOM.
	/// </summary>
	public int? BomLine { get; init; }

	/// <summary>
	/// The entry of the document the line comes from.
	/// </summary>
	public int? DocEntry { get; init; }

	/// <summary>
	/// The document line behind <see cref="DocEntry"/>.
	/// </summary>
	public int? LineNum { get; init; }
}

/// <summary>
/// The document header behind an <c>MRP_ORIGIN</c> line.
/// </summary>
internal sealed class MrpOriginDocument
{
	/// <summary>
	/// Header fields of the source document; any may be null when the column is empty.
	/// </summary>
	public string? ItemCode { get; init; }

	public string? ItemName { get; init; }

	public string? DrawingNumber { get; init; }

	public decimal? Quantity { get; init; }

	public string? InventoryUom { get; init; }

	/// <summary>
	/// Order number as text, next to the numeric DocNum.
	/// </summary>
	public string? OrderNumber { get; init; }

	public int? DocNum { get; init; }

	public string? CardName { get; init; }
}
