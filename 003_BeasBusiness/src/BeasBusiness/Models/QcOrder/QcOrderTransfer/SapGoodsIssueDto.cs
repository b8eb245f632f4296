/*
 * Body of a goods issue document. Dates are strings, so callers format them before assigning.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class SapGoodsIssueDto
{
    public string? DocDate { get; set; }
    public string? TaxDate { get; set; }
    public string? Comments { get; set; }
    public List<SapGoodsIssueLineDto> DocumentLines { get; set; } = new();
}
