/*
 * Result records for a workday count and a computed end date, which may be null.
 */
namespace BeasBusiness.Models.Personnel;

public record WorkdayCountResult(int Workdays);

public record WorkdayEndDateResult(DateTime? To);
