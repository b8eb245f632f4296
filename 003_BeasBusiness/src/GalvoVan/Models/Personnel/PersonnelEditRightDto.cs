using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Transfer form of the edit rights; both keys are required so a row can always be located by
/// employee and user.
/// </summary>
public class PersonnelEditRightDto
{
    public required string PersId { get; set; }
    public required string UserCode { get; set; }
    public bool MasterData { get; set; }
    public bool StandardWorkHours { get; set; }
    public bool ShiftSchedule { get; set; }
    public bool Attendance { get; set; }
    public bool Absence { get; set; }
    public bool WorkOrders { get; set; }
    public bool MonthlyQuota { get; set; }
    public bool Documents { get; set; }
}
