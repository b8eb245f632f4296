/*
 * Maps one account-plan period of a person: a from and to date, a number, an info text and created
 * and modified stamps. The key is person plus start date, so a person may hold many periods, but
 * no two of them may start on the same date.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Persistence row for BEAS_PERS_STDKONTONR (account-plan date range per person).
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_PERS_STDKONTONR")] // cSpell:disable-line
[PrimaryKey(nameof(PersId), nameof(VonDat))]
[Auditable("PersonnelAccountPlan", Category = "Attendance")]
internal class PersonnelAccountPlanDB
{
    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; } = null!;

    [Column("VON_DAT")]
    public DateTime VonDat { get; set; }

    /// <summary>
    /// This date is required in the mapping. The rule that it must not come before VonDat is
    /// checked in PersonnelAccountPlanDomain.Validate.
    /// </summary>
    [Column("BIS_DAT")]
    public DateTime BisDat { get; set; }

    /// <summary>1 / 2.</summary>
    [Column("NUMMER")]
    public short? Nummer { get; set; }

    /// <summary>
    /// The 50-character limit here matches the limit that PersonnelAccountPlanDomain.Validate
    /// enforces.
    /// </summary>
    [Column("INFO")]
    [StringLength(50)]
    public string? Info { get; set; }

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
