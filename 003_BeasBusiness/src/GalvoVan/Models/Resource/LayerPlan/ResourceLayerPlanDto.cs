/*
 * Public code-and-description view of a layer plan, with Code marked as key.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Resource.LayerPlan
{
    public class ResourceLayerPlanDto
    {
        [Key]
        public required string Code { get; set; }

        public string? Description { get; set; }
    }
}
