/*
 * API shape for a complaint type line; ComplaintType holds the code that the domain calls
 * ComplaintTypeCode.
 */
namespace BeasBusiness.Models.Complaint.ComplaintTypeLine;

public class ComplaintTypeLineDto
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? ComplaintType { get; set; }
    public string? InfoText { get; set; }
    public string? Udf1 { get; set; }
    public string? Udf2 { get; set; }
    public string? Udf3 { get; set; }
    public string? Udf4 { get; set; }
}
