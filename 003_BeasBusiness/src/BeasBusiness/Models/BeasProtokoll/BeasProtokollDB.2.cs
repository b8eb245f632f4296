/*
 * Entity for the BEAS_PROTOKOLL log table, with one row per entry keyed by the integer NR column.
 * Every column apart from the key is nullable, so a row may carry any subset of priority, area,
 * message text, station, user, error ids, base-document reference, info and deletion fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.BeasProtokoll;

[Table("BEAS_PROTOKOLL")]
[PrimaryKey(nameof(Nr))]
[NotAuditable("Append-only BEAS application log written by the BEAS backend; the table itself is the audit trail and is high-volume.")]
[NoPermissionResource("Internal application log")]
internal class BeasProtokollDB {

    [Key]
    [Column("NR")]
    public int Nr { get; set; }

    [Column("PRIOR")]
    public int? Priority { get; set; }

    [Column("BEREICH")]
    [StringLength(20)]
    public string? Area { get; set; }

    /// <summary>
    /// Unlike the other text columns, this one declares no StringLength, so the model puts no upper
    /// bound on the message text.
    /// </summary>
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
    /// Checked and Deleted are nullable ints rather than bools, so readers must compare the values
    /// themselves, and null is a third state distinct from zero.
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
    /// The three deletion columns, Deleted, DeletedFrom and DeletedDate, have no counterpart on
    /// BeasProtokollDto.
    /// </summary>
    [Column("Deleted")]
    public int? Deleted { get; set; }

    [Column("DELETEDFROM")]
    [StringLength(20)]
    public string? DeletedFrom { get; set; }

    [Column("DELETEDDATE")]
    public DateTime? DeletedDate { get; set; }

}
