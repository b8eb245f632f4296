using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Rights for one user on one employee; each bool grants editing of one area of the record.
/// </summary>
internal class PersonnelEditRightDomain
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

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");

        if (string.IsNullOrWhiteSpace(UserCode))
            errors.Add("User is required.");

        // Matches the 25-character USER_CODE column; the null-conditional check lets a missing
        // user code fall through to the required error only.
        if (UserCode?.Length > 25)
            errors.Add("User must not exceed 25 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
