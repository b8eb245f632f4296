namespace BeasBusiness.Models.Personnel;

/// <summary>
/// The number of workdays of a personnel id in a date range.
/// </summary>
public record WorkdayCountResult(int Workdays);
