/*
 * Describes a requested move of stock. DocumentType defaults to "Transfer", ToWarehouse to empty
 * and Quantity to 0 until set.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferRequestDto
{
    public string DocumentType { get; set; } = "Transfer";
    
    public string ToWarehouse { get; set; } = "";
    
    public bool Rejected { get; set; }
    
    public decimal Quantity { get; set; }
    
    public DateTime? PostingDate { get; set; }
    
    public string? Remarks { get; set; }
}
