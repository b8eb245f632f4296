using System;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Calculated end workday; null when it could not be reached.
/// </summary>
public record WorkdayEndDateResult(DateTime? To);
