/*
 * Describes one document created by a transfer. DocEntry is a plain int, while DocNum may be null.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferCreatedDocumentDto
{
    public string DocumentType { get; set; } = "";
    public int ObjectType { get; set; }
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
}
