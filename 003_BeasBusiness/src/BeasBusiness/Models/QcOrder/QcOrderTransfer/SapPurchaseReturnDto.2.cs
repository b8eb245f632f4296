/*
 * Shapes a purchase return from SapGoodsIssueLineDto lines plus a CardCode that defaults to empty.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapPurchaseReturnDto
{
    public string? DocDate { get; set; }
    public string? Comments { get; set; }
    public string CardCode { get; set; } = "";
    public List<SapGoodsIssueLineDto> DocumentLines { get; set; } = new();
}
