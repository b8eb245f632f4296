/*
 * Mutable row for one document line keyed by DocEntry and LineNum, with item code, optional
 * WoDocEntry/WoLine, BomPosition and BaseType.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class MovementLine
{
	public int DocEntry { get; set; }

	public int LineNum { get; set; }

	public string? ItemCode { get; set; }

	public int? WoDocEntry { get; set; }

	public int? WoLine { get; set; }

	public int? BomPosition { get; set; }

	public string? BaseType { get; set; }
}
