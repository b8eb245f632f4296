/*
 * Maps table BEAS_PERS_SCHICHTPLAN to an EF Core entity keyed by PersId together with DatumId, so
 * a person holds at most one row per DatumId. Each row has a nullable DateTo, a 20-character
 * SchichtId, a 100-character Information text and the same four audit columns as
 * PersonnelRuleWorkingTimeDB.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

[Auditable("PersonnelSpecialShift", Category = "Attendance")]
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_PERS_SCHICHTPLAN")]
[PrimaryKey(nameof(PersId), nameof(DatumId))]
internal class PersonnelSpecialShiftDB
{
    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; } = null!;

    [Column("DATUM_ID")]
    public DateTime DatumId { get; set; }

    /// <summary>
    /// Nullable in the table, although PersonnelSpecialShiftDomain.Validate requires it.
    /// </summary>
    [Column("DATE_TO")]
    public DateTime? DateTo { get; set; }

    [Column("SCHICHT_ID")]
    [StringLength(20)]
    public string? SchichtId { get; set; }

    [Column("INFORMATION")]
    [StringLength(100)]
    public string? Information { get; set; }

    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER")]
    [StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER")]
    [StringLength(25)]
    public string? ModifiedUser { get; set; }
}
