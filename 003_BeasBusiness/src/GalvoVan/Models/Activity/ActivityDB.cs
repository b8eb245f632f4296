/*
 * Maps SAP's OCLG activity table, keyed by ClgCode, and carries three U_beas_ user-defined columns
 * alongside the standard fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Activity;

[Table("OCLG")]
[NoPermissionResource("Covered by 'qc-orders'")]
internal class ActivityDB
{
    [Key]
    [Column("ClgCode")]
    public int ClgCode { get; set; }

    /// <summary>
    /// CardCode, Closed and Action are non-nullable strings initialised with null!, so each must be
    /// assigned before saving; Closed and Action hold one character.
    /// </summary>
    [Column("CardCode")]
    [StringLength(15)]
    public string CardCode { get; set; } = null!;

    [Column("CntctDate")]
    public DateTime? ContactDate { get; set; }

    /// <summary>
    /// ContactTime is stored as an integer, not as a time type.
    /// </summary>
    [Column("CntctTime")]
    public int? ContactTime { get; set; }

    [Column("Closed")]
    [StringLength(1)]
    public string Closed { get; set; } = null!;

    [Column("Action")]
    [StringLength(1)]
    public string Action { get; set; } = null!;

    [Column("CntctType")]
    public short? ContactType { get; set; }

    [Column("Details")]
    [StringLength(60)]
    public string? Details { get; set; }

    [Column("Notes")]
    public string? Notes { get; set; }

    [Column("U_beas_basetype")]
    [StringLength(2)]
    public string? BeasBaseType { get; set; }

    [Column("U_beas_prjcode")]
    [StringLength(20)]
    public string? BeasProjectCode { get; set; }

    [Column("U_beas_prjuid")]
    public int? BeasProjectUid { get; set; }
}
