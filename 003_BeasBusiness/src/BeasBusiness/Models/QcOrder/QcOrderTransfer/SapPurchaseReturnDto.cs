/*
 * Body of a purchase return for CardCode. Its lines are SapGoodsIssueLineDto entries, so they
 * carry the same fields as goods issue lines.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapPurchaseReturnDto
{
    public string CardCode { get; set; } = "";
    public string? DocDate { get; set; }
    public string? TaxDate { get; set; }
    public string? Comments { get; set; }
    public List<SapGoodsIssueLineDto> DocumentLines { get; set; } = new();
}
