/*
 * Describes one usage of a resource by category, context, reference and description. Category
 * starts non-null.
 */
namespace BeasBusiness.Models.Resource
{
    public class ResourceUsageEntryDto
    {
        public string Category { get; set; } = "";
        public string? Context { get; set; }
        public string? Reference { get; set; }
        public string? Description { get; set; }
    }
}
