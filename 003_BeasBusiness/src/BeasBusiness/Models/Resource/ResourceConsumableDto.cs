/*
 * Public shape of a resource consumable, adding ItemName, which ResourceConsumableDB does not
 * store.
 */
namespace BeasBusiness.Models.Resource;

public class ResourceConsumableDto
{
    public required string AplatzId { get; set; }
    public required string ItemCode { get; set; }
    public string? ItemName { get; set; }
    public string? Info { get; set; }
}
