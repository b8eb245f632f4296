/*
 * Business model of one user's edit rights on one personnel record, with each area held as a bool.
 * Validate collects its messages and throws a single ValidationException, the same way
 * PersonnelDomain does.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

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

        // Runs even when the check above already failed, so a 26-character all-space code gets
        // both the "required" and the length message.
        if (UserCode is not null && UserCode.Length > 25)
            errors.Add("User must not exceed 25 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
