/*
 * Describes a document already recorded for a transfer, with its quantity, optional batch or
 * serial value, and warehouses. Rejected and Canceled are separate flags, so both can be true at
 * once.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferExistingDocumentDto
{
    public string DocumentType { get; set; } = "";
    public int ObjectType { get; set; }
    public int DocEntry { get; set; }
    public int? DocNum { get; set; }
    public DateTime? DocDate { get; set; }
    public decimal Quantity { get; set; }
    public string? BatchSerial { get; set; }
    public string? FromWarehouse { get; set; }
    public string? ToWarehouse { get; set; }
    public bool Rejected { get; set; }
    public bool Canceled { get; set; }
}
