/*
 * API shape for a complaint origin code, with three usage flags and the creation and modification
 * stamps.
 */
namespace BeasBusiness.Models.ComplaintOrigin;

public class ComplaintOriginDto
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
