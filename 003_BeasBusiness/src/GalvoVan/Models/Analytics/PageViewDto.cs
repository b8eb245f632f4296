/*
 * Mirrors PageViewDB's fields, but every string property is non-nullable and starts as an empty
 * string, so an instance built without them holds empty text rather than null.
 */
namespace BeasBusiness.Models.Analytics;

/// <summary>
/// Public write shape for recording a page view.
/// </summary>
public class PageViewDto
{
    public int Id { get; set; }
    public string UserCode { get; set; } = string.Empty;
    public string PagePath { get; set; } = string.Empty;
    public string PageTitle { get; set; } = string.Empty;
    public int Duration { get; set; }
    public string Version { get; set; } = string.Empty;
    public string VisitId { get; set; } = string.Empty;

    public string Route { get; set; } = string.Empty;

    public DateTime? CreatedAt { get; set; }
}
