/*
 * Mutable row pairing a parent and child item code and distribution number under a RunningNumber,
 * with optional linked-document, WoDocEntry/WoLine and BomPosition references.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class AllocationSide
{
	public int RunningNumber { get; set; }

	public string? ParentItemCode { get; set; }

	public string? ParentDistNumber { get; set; }

	public string? ChildItemCode { get; set; }

	public string? ChildDistNumber { get; set; }

	public int? LinkedDocEntry { get; set; }

	public int? LinkedLine { get; set; }

	public int? WoDocEntry { get; set; }

	public int? WoLine { get; set; }

	public int? BomPosition { get; set; }
}
