/*
 * Holds just the code and description of a raw material, both required.
 */
namespace BeasBusiness.Models.Item.RawMaterial;

internal class RawMaterialDomain
{
    public required string Code { get; set; }
    public required string Description { get; set; }
}
