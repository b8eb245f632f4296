/*
 * Mutable row pairing an item code and SysNumber with an optional WoDocEntry and WoLine.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class NodePositionRow
{
	public string? ItemCode { get; set; }

	public int? SysNumber { get; set; }

	public int? WoDocEntry { get; set; }

	public int? WoLine { get; set; }
}
