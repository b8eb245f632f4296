/*
 * Requests transfer documents built from Lines, which starts empty. Both dates and Remarks are
 * optional.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferDocumentRequestDto
{
    public DateTime? PostingDate { get; set; }
    public DateTime? DocumentDate { get; set; }
    public string? Remarks { get; set; }
    public List<QcOrderTransferLineRequestDto> Lines { get; set; } = new();
}
