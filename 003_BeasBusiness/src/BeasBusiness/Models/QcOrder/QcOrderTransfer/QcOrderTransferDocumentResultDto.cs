/*
 * Collects the outcome of a document run: the created Documents, an optional Error with its
 * FailedDocumentType, the transferred quantity, and BinBookingErrors messages. Both lists start
 * empty rather than null.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferDocumentResultDto
{
    public List<QcOrderTransferCreatedDocumentDto> Documents { get; set; } = new();
    public string? Error { get; set; }
    public string? FailedDocumentType { get; set; }
    public decimal TransferredQuantity { get; set; }
    public int MaterialTransfer { get; set; }
    
    public List<string> BinBookingErrors { get; set; } = new();
}
