/*
 * Mutable row linking parent and child item codes and distribution numbers under a RunningNumber,
 * with the child's SysNumber and an optional linked document line.
 */
namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

internal sealed class DirectLinkRow
{
	public int RunningNumber { get; set; }

	public string? ParentItemCode { get; set; }

	public string? ParentDistNumber { get; set; }

	public string? ChildItemCode { get; set; }

	public string? ChildDistNumber { get; set; }

	public int? ChildSysNumber { get; set; }

	public int? LinkedDocEntry { get; set; }

	public int? LinkedLine { get; set; }
}
