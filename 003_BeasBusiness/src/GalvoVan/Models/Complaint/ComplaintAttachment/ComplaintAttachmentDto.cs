/*
 * API shape for a complaint attachment row, keyed by complaint and position and including its
 * creation and modification stamps.
 */
namespace BeasBusiness.Models.Complaint.ComplaintAttachment;

public class ComplaintAttachmentDto
{
    public int ComplaintId { get; set; }
    public int PositionId { get; set; }
    public string? InfoText { get; set; }
    public string? Reference { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
