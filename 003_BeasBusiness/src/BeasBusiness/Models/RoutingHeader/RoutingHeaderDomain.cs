/*
 * Internal reduced view of a routing header: ItemCode and Description only.
 */
namespace BeasBusiness.Models.RoutingHeader;
internal class RoutingHeaderDomain
{
    public required string ItemCode { get; set; }
    public string? Description { get; set; }
}
