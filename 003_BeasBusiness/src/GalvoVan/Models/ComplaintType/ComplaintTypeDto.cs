/*
 * API shape for a complaint type code, with the Sales, Purchase and Internal usage flags and audit
 * stamps.
 */
namespace BeasBusiness.Models.ComplaintType;

public class ComplaintTypeDto
{
    public required string Code { get; set; }
    public string? Description { get; set; }
    public bool ForSales { get; set; }
    public bool ForPurchase { get; set; }
    public bool ForInternal { get; set; }
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
