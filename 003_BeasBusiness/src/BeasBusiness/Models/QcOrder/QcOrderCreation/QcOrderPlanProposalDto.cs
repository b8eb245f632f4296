/*
 * Carries an inspection order with plan and item text, all optional.
 */
namespace BeasBusiness.Models.QcOrder.QcOrderCreation;

public class QcOrderPlanProposalDto
{
    public string? InspectionOrder { get; set; }
    public string? PlanInfo { get; set; }
    public string? ItemInfo { get; set; }
}
