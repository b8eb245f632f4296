using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// One row per employee and user pair; the composite key means a user has at most one rights row
/// per employee.
/// </summary>
[NoPermissionResource("Covered by 'personnel'")]
[Auditable("PersonnelEditRight", Category = "Attendance")]
[Table("BEAS_PERS_EDITRIGHTS")]
[PrimaryKey(nameof(PersId), nameof(UserCode))]
internal class PersonnelEditRightDB
{
    [Column("PERS_ID")]
    [StringLength(20)]
    public string? PersId { get; set; }

    [Column("USER_CODE")]
    [StringLength(25)]  
    public string? UserCode { get; set; }

    /// <summary>
    /// Each area is a one-character flag column; the domain and transfer types expose the flags as
    /// bool.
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
