using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Project;

/// <summary>
/// Read-only EF mapping of dbo.BEAS_PRJ_LINE, the hierarchical project structure table
/// (replaces SAP's PRJ1) shared by the Beas Client and Middleware; its WBS tasks/subtasks
/// identify where on a project a work order sits.
/// </summary>
[Table("BEAS_PRJ_LINE")]
[PrimaryKey(nameof(Prjuid))]
[NoPermissionResource("Covered by 'projects'")]
[NotAuditable("Read-only project structure lookup; lines are maintained in the desktop client, never written here")]
internal class ProjectTaskDB
{
    /// <summary>PRIMARY KEY NONCLUSTERED ([PRJUID]), enforced IDENTITY(1,1).</summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("PRJUID")]
    public int Prjuid { get; set; }

    /// <summary>
    /// PrjCode is nullable and not a declared foreign key, so a line may name no project or a code
    /// that has no OPRJ row.
    /// </summary>
    [Column("PrjCode")]
    [StringLength(20)]
    public string? PrjCode { get; set; }

    /// <summary>
    /// Task reads the POS_ID column, a string of up to 20 characters, unlike the int POS_ID of
    /// BEAS_ARBZEIT.
    /// </summary>
    [Column("POS_ID")]
    [StringLength(20)]
    public string? Task { get; set; }

    [Column("DESCRIPTION")]
    [StringLength(255)]
    public string? Description { get; set; }

    /// <summary>
    /// LinkWorkorder is a plain nullable int with no navigation, so a line may be linked to no work
    /// order at all.
    /// </summary>
    [Column("LINK_WORKORDER")]
    public int? LinkWorkorder { get; set; }

    /// <summary>
    /// SortId is nullable, so ordering by it alone leaves lines without a value in a
    /// provider-dependent position.
    /// </summary>
    [Column("SortId")]
    public int? SortId { get; set; }
}
