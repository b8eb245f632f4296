/*
 * Mutable row holding a quantity for an item and SysNumber on an optional document entry and line.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class LinkedQuantityRow
{
	public int? DocEntry { get; set; }

	public int? Line { get; set; }

	public string? ItemCode { get; set; }

	public int? SysNumber { get; set; }

	public decimal? Quantity { get; set; }
}
