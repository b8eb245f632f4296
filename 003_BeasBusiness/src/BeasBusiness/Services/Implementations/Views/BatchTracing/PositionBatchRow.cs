/*
 * Mutable row holding a quantity for an item, SysNumber and DistNumber under an optional LogEntry
 * and WoDocEntry/WoLine; every field is nullable.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchTracing;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class PositionBatchRow
{
	public int? LogEntry { get; set; }

	public int? WoDocEntry { get; set; }

	public int? WoLine { get; set; }

	public string? ItemCode { get; set; }

	public int? SysNumber { get; set; }

	public string? DistNumber { get; set; }

	public decimal? Quantity { get; set; }
}
