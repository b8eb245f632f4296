/*
 * Maps the BEAS_AENDERUNG table, where each row records one changed field of a record. A row holds
 * the old and new values, the change type, the record's identifiers, and who made the change and
 * when. It is marked not auditable, because auditing writes to this table would be recursive, and
 * it has no permission resource. Unlike the other entities here, it uses a single [Key] rather
 * than a PrimaryKey attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ChangeLog;

[NotAuditable("Audit log target — auditing the audit log is recursive")]
[NoPermissionResource("Audit infrastructure — change log")]
[Table("BEAS_AENDERUNG")]
internal class ChangeLogDB
{
    /// <summary>
    /// By EF Core convention, a single int key is treated as generated on add unless it is
    /// configured otherwise.
    /// </summary>
    [Key]
    [Column("NR")]
    public int Number { get; set; }

    /// <summary>
    /// The columns from Type through NewValue are non-nullable strings, so EF treats them as
    /// required; null! only quiets the compiler until a value is set.
    /// </summary>
    [Column("TYP")]
    [StringLength(10)]
    public string Type { get; set; } = null!;

    [Column("TYP2")]
    [StringLength(10)]
    public string Type2 { get; set; } = null!;

    [Column("KENNUNG1")]
    [StringLength(50)]
    public string Identifier1 { get; set; } = null!;

    [Column("KENNUNG2")]
    [StringLength(50)]
    public string Identifier2 { get; set; } = null!;

    [Column("KENNUNG3")]
    [StringLength(60)]
    public string Identifier3 { get; set; } = null!;

    [Column("AENDERUNGSTYP")]
    [StringLength(20)]
    public string ChangeType { get; set; } = null!;

    [Column("FELD")]
    [StringLength(50)]
    public string FieldName { get; set; } = null!;

    [Column("ALTINHALT")]
    [StringLength(255)]
    public string OldValue { get; set; } = null!;

    [Column("NEUINHALT")]
    [StringLength(255)]
    public string NewValue { get; set; } = null!;

    [Column("ERFTSTAMP")]
    public DateTime? ChangedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? ChangedUser { get; set; }

    [Column("GRUND")]
    [StringLength(100)]
    public string? Reason { get; set; }

    [Column("KEYFIELD1")]
    [StringLength(50)]
    public string? KeyField1 { get; set; }

    [Column("BEASVERSION")]
    [StringLength(30)]
    public string? BeasVersion { get; set; }

    [Column("STATIONNAME")]
    [StringLength(40)]
    public string? StationName { get; set; }

    [Column("AppOrigin")]
    [StringLength(20)]
    public string? AppOrigin { get; set; }

    [Column("AppOrigin2")]
    [StringLength(100)]
    public string? AppOrigin2 { get; set; }

    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersonId { get; set; }
}
