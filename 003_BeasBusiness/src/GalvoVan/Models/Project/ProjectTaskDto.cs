using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Project;

/// <summary>
/// API shape of a project structure line; only PrjCode carries a length check here, the other
/// strings are bounded by the table columns.
/// </summary>
public class ProjectTaskDto
{
	// Parent project key
	public required int Prjuid { get; set; }

	// Parent project code
	[StringLength(20)]
	public string? PrjCode { get; set; }

	// Project structure element number (WBSCode)
	public string? Task { get; set; }

	// Element description
	public string? Description { get; set; }

	// Linked work order UID
	public int? LinkWorkorder { get; set; }

	// Tree ordering
	public int? SortId { get; set; }
}
