namespace BeasBusiness.Models.ProductionType;

/// <summary>
/// Wire shape of a production type; the code lists and the clearing of hidden fields live in
/// ProductionTypeDomain, not here.
/// </summary>
public class ProductionTypeDto
{
	// nvarchar(20)
	public required string Code { get; set; }

	// nvarchar(100)
	public required string Description { get; set; }

	// TimeCalculate — int
	public int? TimeCalculate { get; set; }

	// Locked — int: 1 = locked
	public int? Locked { get; set; }

	// OverheadCosts — int: overhead costs flag
	public int? OverheadCosts { get; set; }

	// WipDiff — int: WIP differences flag
	public int? WipDiff { get; set; }

	// PlanningOrder — int: planning flag
	public int? PlanningOrder { get; set; }

	// BitmapClose — nvarchar(50): close-marker image name
	public string? BitmapClose { get; set; }

	// BitmapLock — nvarchar(50): lock-marker image name
	public string? BitmapLock { get; set; }

	// ColorNumber — int: color identifier
	public int? ColorNumber { get; set; }

	// Invisible — int: 1 = hidden
	public int? Invisible { get; set; }

	// EditInWorkOrder — int: edit in work order flag
	public int? EditInWorkOrder { get; set; }

	// ProjectOrder — int: project order flag
	public int? ProjectOrder { get; set; }

	// ProductionValuation — nvarchar(2)
	public string? ProductionValuation { get; set; }

	// ProductionValuation2 — nvarchar(2): the second valuation
	public string? ProductionValuation2 { get; set; }

	// PostingPriceMethod — nvarchar(2): posting price method
	public string? PostingPriceMethod { get; set; }

	// ExpandAll — int: expand all flag
	public int? ExpandAll { get; set; }

	// PostInPrice — int: post-in price flag
	public int? PostInPrice { get; set; }

	// PostInBatchManually — int: choose batch number manually
	public int? PostInBatchManually { get; set; }

	// ProductionPostingType — nvarchar(1)
	public string? ProductionPostingType { get; set; }

	// UDF1..UDF4 — nvarchar(100): freely usable text fields
	public string? UDF1 { get; set; }

	/// <summary>
	/// UDF2 to UDF4 share the nvarchar(100) limit of UDF1 but carry no length check on this type.
	/// </summary>
	public string? UDF2 { get; set; }

	public string? UDF3 { get; set; }

	public string? UDF4 { get; set; }

	// CanCreateForLockedVersion — int
	public int? CanCreateForLockedVersion { get; set; }

	// Record metadata — all datetime / nvarchar(25)
	public DateTime? CreatedTimestamp { get; set; }

	/// <summary>
	/// Metadata fields are returned from the record; the shown code does not check their length
	/// here.
	/// </summary>
	public string? CreatedUser { get; set; }

	public DateTime? ModifiedTimestamp { get; set; }

	public string? ModifiedUser { get; set; }
}
