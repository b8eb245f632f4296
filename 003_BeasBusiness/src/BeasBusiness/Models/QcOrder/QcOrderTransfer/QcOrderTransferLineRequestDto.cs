/*
 * Requests one document line: which batch or serial to take from where, how much, and whether it
 * is rejected. It can also name an optional target item, batch, warehouse and bin, and
 * DocumentType starts as "Transfer".
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderTransferLineRequestDto
{
    public string? DistNumber { get; set; }
    public string? FromWarehouse { get; set; }
    public bool Rejected { get; set; }
    public decimal Quantity { get; set; }
    public string? ToWarehouse { get; set; }
    public string? ToBinCode { get; set; }
    public string? ToItemCode { get; set; }
    public string? ToBatchNumber { get; set; }
    public string DocumentType { get; set; } = "Transfer";
}
