/*
 * Body of a goods receipt document, with dates as strings and lines that start empty.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsReceiptDto
{
    public string? DocDate { get; set; }
    public string? TaxDate { get; set; }
    public string? Comments { get; set; }
    public List<SapGoodsReceiptLineDto> DocumentLines { get; set; } = new();
}
