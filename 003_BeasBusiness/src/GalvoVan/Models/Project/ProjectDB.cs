using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Project;

/// <summary>
/// Read-only EF mapping of SAP's OPRJ (Projects). Used as a lookup/validation source.
/// </summary>
[Table("OPRJ")]
[PrimaryKey(nameof(Code))]
[PermissionResource("projects", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
internal class ProjectDB
{
    /// <summary>
    /// Code is the sole key, so EF tracks one entity per PrjCode; two rows that differ only in case
    /// or trailing space depend on the database collation to count as distinct.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Key]
    [Column("PrjCode")]
    [StringLength(20)]
    public string? Code { get; set; }

    /// <summary>
    /// Name is nullable here and in ProjectDto, so a project can come back with no name.
    /// </summary>
    [Column("PrjName")]
    [StringLength(100)]
    public string? Name { get; set; }

    /// <summary>
    /// Active is a one-character column; ProjectDto exposes it as a bool, so any mapping has to
    /// decide which stored character counts as true and what null becomes.
    /// </summary>
    [Column("Active")]
    [StringLength(1)]
    public string? Active { get; set; }

    /// <summary>UDF stamping a Beas work order: the work order's ABSEG.BELNR_ID.</summary>
    [Column("U_beas_belnr_id")]
    public int? WorkOrderDocEntry { get; set; }

    /// <summary>UDF stamping a Beas work order: the position's ABSEG.BELPOS_ID.</summary>
    [Column("U_beas_belpos_id")]
    public int? WorkOrderLineNumber { get; set; }
}
