/*
 * Proposes a target warehouse and bin together with the rule that produced them. Every member
 * starts as an empty string.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

public class QcOrderWarehouseProposalDto
{
    public string ToWarehouse { get; set; } = "";
    public string ToBin { get; set; } = "";
    public string RuleId { get; set; } = "";
    public string RuleCode { get; set; } = "";
    public string RuleType { get; set; } = "";
    public string Description { get; set; } = "";
}
