/*
 * API shape for a complaint personnel line; SharePercent must be between 0 and 100 when present,
 * and null passes.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Complaint.ComplaintPersonnelLine;

public class ComplaintPersonnelLineDto
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }

    [Range(0, 100)]
    public int? SharePercent { get; set; }
    public string? Personnel { get; set; }
    public string? InfoText { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
}
