using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Audit;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Project;

// Covered by the `projects` resource
[NoPermissionResource("Covered by 'projects'")]
// Read-only lookup mirror of the BEAS_PRJ_LINE project-structure table
[NotAuditable("Read-only project structure lookup; lines are maintained in the desktop client, never written here")]
[Table("BEAS_PRJ_LINE")]
[PrimaryKey(nameof(Prjuid))]
internal class ProjectTaskDB
{
	// Parent project key — int
	[Key, Column("PRJUID")]
	public int Prjuid { get; set; }

	// Parent project code — nvarchar(20)
	[Column("PrjCode"), StringLength(20)]
	public string? PrjCode { get; set; }

	// Project structure element number (WBSCode) — nvarchar(20)
	[Column("POS_ID"), StringLength(20)]
	public string? Task { get; set; }

	// Element description — nvarchar(255)
	[Column("DESCRIPTION"), StringLength(255)]
	public string? Description { get; set; }

	// Linked work order UID — INTEGER
	[Column("LINK_WORKORDER")]
	public int? LinkWorkorder { get; set; }

	// Tree ordering — INTEGER
	[Column("SortId")]
	public int? SortId { get; set; }
}
