/*
 * Maps the BEAS_PROTOKOLL log table to an internal Entity Framework Core entity keyed on NR.
 * Properties carry English names, while each Column attribute keeps the table's own column name,
 * such as BEREICH for Area and DATUM for Date. The class attributes exclude it from auditing and
 * give it no permission resource of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.BeasProtokoll;

/// <summary>
/// Entity model for BEAS_PROTOKOLL table
/// </summary>
[Table("BEAS_PROTOKOLL")]
[PrimaryKey(nameof(Nr))]
[NotAuditable("Append-only BEAS application log written by the BEAS backend; the table itself is the audit trail and is high-volume.")]
[NoPermissionResource("Internal application log")]
internal class BeasProtokollDB
{
    /// <summary>
    /// NR is the only key column; both the class-level PrimaryKey and this Key attribute name it.
    /// </summary>
    [Key]
    [Column("NR")]
    public int Nr { get; set; }

    /// <summary>
    /// PRIOR maps to Priority as a nullable int, so a row without a priority loads as null, not 0.
    /// </summary>
    [Column("PRIOR")]
    public int? Priority { get; set; }

    /// <summary>
    /// The StringLength values should stay matched to the table's column widths when a column is
    /// added or resized.
    /// </summary>
    [Column("BEREICH")]
    [StringLength(20)]
    public string? Area { get; set; }

    [Column("INFORMATION")]
    public string? Information { get; set; }

    [Column("DATUM")]
    public DateTime? Date { get; set; }

    [Column("REMOTESTATION")]
    [StringLength(50)]
    public string? RemoteStation { get; set; }

    [Column("STATION")]
    [StringLength(50)]
    public string? Station { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonnelId { get; set; }

    [Column("CURRENTUSER")]
    [StringLength(25)]
    public string? CurrentUser { get; set; }

    /// <summary>
    /// Checked is stored as int?, not bool, so null stays distinct from 0.
    /// </summary>
    [Column("Checked")]
    public int? Checked { get; set; }

    [Column("SAPERRORID")]
    [StringLength(20)]
    public string? SapErrorId { get; set; }

    [Column("BEASERRORID")]
    [StringLength(20)]
    public string? BeasErrorId { get; set; }

    [Column("BASE_DOCTYPE")]
    [StringLength(20)]
    public string? BaseDocType { get; set; }

    [Column("BASE_DOCENTRY")]
    public int? BaseDocEntry { get; set; }

    [Column("BASE_LINENUM")]
    public int? BaseLineNum { get; set; }

    [Column("BASE_LINENUM2")]
    public int? BaseLineNum2 { get; set; }

    [Column("BASE_INFO")]
    [StringLength(40)]
    public string? BaseInfo { get; set; }

    [Column("INFO")]
    [StringLength(100)]
    public string? Info { get; set; }

    [Column("INFOFROM")]
    [StringLength(20)]
    public string? InfoFrom { get; set; }

    [Column("INFODATE")]
    public DateTime? InfoDate { get; set; }

    /// <summary>
    /// Deleted is an int? like Checked and, together with DELETEDFROM and DELETEDDATE, is mapped as
    /// plain data.
    /// </summary>
    [Column("Deleted")]
    public int? Deleted { get; set; }

    [Column("DELETEDFROM")]
    [StringLength(20)]
    public string? DeletedFrom { get; set; }

    [Column("DELETEDDATE")]
    public DateTime? DeletedDate { get; set; }
}
