/*
 * Suggests a target warehouse, bin, rule and description, and each string starts empty rather than
 * null.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderWarehouseProposalDto
{
    public string ToWarehouse { get; set; } = "";
    public string ToBin { get; set; } = "";
    public string RuleId { get; set; } = "";
    public string Description { get; set; } = "";
}
