/*
 * Pairs a resource code with a required status string.
 */
namespace BeasBusiness.Models.Resource
{
    public class ResourceStatusDto
    {
        public required string Code { get; set; }

        public required string Status { get; set; }
    }
}
