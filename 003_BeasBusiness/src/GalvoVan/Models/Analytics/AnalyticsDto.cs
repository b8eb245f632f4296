namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Totals for the chosen reporting period; every count is an int, so an overflow would wrap.
/// </summary>
public class AnalyticsKpiDto
{
    public int TotalPageViews { get; set; }
    public int TotalApiCalls { get; set; }
    public int UniqueUsers { get; set; }
    public int TotalCreates { get; set; }
    public int TotalUpdates { get; set; }
    public int TotalDeletes { get; set; }
    /// <summary>
    /// Fractional minutes, for example 90 seconds is 1.5.
    /// </summary>
    public double AvgSessionDurationMinutes { get; set; }
    public int TotalLogins { get; set; }
}

public class AnalyticsChartPointDto
{
    public DateTime Date { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// String members default to empty so serialized results never carry null names.
/// </summary>
public class TopPageDto
{
    public string PagePath { get; set; } = string.Empty;
    public int ViewCount { get; set; }
    public double AvgDurationSeconds { get; set; }
}

public class TopEntityDto
{
    public string EntityName { get; set; } = string.Empty;
    public int TotalOperations { get; set; }
    public int Creates { get; set; }
    public int Reads { get; set; }
    public int Updates { get; set; }
    public int Deletes { get; set; }
}

public class TopUserDto
{
    public string UserCode { get; set; } = string.Empty;
    public int PageViews { get; set; }
    public int ApiCalls { get; set; }
    public DateTime? LastActive { get; set; }
}

public class CrudBreakdownDto
{
    public int Count { get; set; }
    public string Operation { get; set; } = string.Empty;
}
