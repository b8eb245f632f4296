/*
 * API shape for a complaint origin line; SharePercent must lie between 0 and 100 if given, and
 * null passes the Range check.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Complaint.ComplaintOriginLine;

public class ComplaintOriginLineDto
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }

    [Range(0, 100)]
    public int? SharePercent { get; set; }
    public string? ComplaintOrigin { get; set; }
    public string? InfoText { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
}
