/*
 * Pairs a resource code with its planned capacity hours.
 */
namespace BeasBusiness.Models.Resource
{
    public class ResourceSchedulingDto
    {
        public required string Code { get; set; }

        public decimal PlannedCapacityHours { get; set; }
    }
}
