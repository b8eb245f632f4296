/*
 * Public transfer shape of one edit-right row: the personnel id, the user code and the eight area
 * flags as bool.
 */
namespace BeasBusiness.Models.Personnel;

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
