/*
 * Requests a single transfer of Quantity to ToWarehouse. Rejected marks the quantity as rejected,
 * and PostingDate and Remarks are optional.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferRequestDto
{
    public bool Rejected { get; set; }
    public decimal Quantity { get; set; }
    public string ToWarehouse { get; set; } = "";
    public DateTime? PostingDate { get; set; }
    public string? Remarks { get; set; }
    /// <summary>Document type to create. Defaults to <c>"Transfer"</c>.</summary>
    public string DocumentType { get; set; } = "Transfer";
}
