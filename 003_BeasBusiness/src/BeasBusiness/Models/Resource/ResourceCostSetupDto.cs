/*
 * Carries one setting, the boolean CostRatePerHour, false unless set.
 */
namespace BeasBusiness.Models.Resource;

public class ResourceCostSetupDto
{
    public bool CostRatePerHour { get; set; }
}
