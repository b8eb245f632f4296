/*
 * Entity Framework Core entity for table BEAS_PERS_EDITRIGHTS, holding which edit areas one user
 * may change for one personnel record. Each area is a nullable one-character string column, while
 * PersonnelEditRightDomain and PersonnelEditRightDto show the same areas as bool. The row has no
 * permission resource of its own and relies on the 'personnel' resource of PersonnelDB.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.Personnel;

[Auditable("PersonnelEditRight", Category = "Attendance")]
[NoPermissionResource("Covered by 'personnel'")]
[Table("BEAS_PERS_EDITRIGHTS")]
[PrimaryKey("PersId", "UserCode")]
internal class PersonnelEditRightDB
{
    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; }

    /// <summary>
    /// The 25-character limit matches the check in PersonnelEditRightDomain.Validate and the
    /// ERFUSER and ANDUSER columns.
    /// </summary>
    [Column("USER_CODE")]
    [StringLength(25)]
    public string UserCode { get; set; }

    /// <summary>
    /// Each flag column holds at most one character and may be null.
    /// </summary>
    [Column("MASTERDATA")]
    [StringLength(1)]
    public string? MasterData { get; set; }

    [Column("STANDARDWORKHOURS")]
    [StringLength(1)]
    public string? StandardWorkHours { get; set; }

    [Column("SHIFTSCHEDULE")]
    [StringLength(1)]
    public string? ShiftSchedule { get; set; }

    [Column("ATTENDANCE")]
    [StringLength(1)]
    public string? Attendance { get; set; }

    [Column("ABSENCE")]
    [StringLength(1)]
    public string? Absence { get; set; }

    [Column("WORKORDERS")]
    [StringLength(1)]
    public string? WorkOrders { get; set; }

    [Column("MONTHLYQUOTA")]
    [StringLength(1)]
    public string? MonthlyQuota { get; set; }

    [Column("DOCUMENTS")]
    [StringLength(1)]
    public string? Documents { get; set; }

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
