/*
 * Reduces a raw material to just its required code and description.
 */
namespace BeasBusiness.Models.Item.RawMaterial
{
    internal class RawMaterialDomain
    {
        public required string Code { get; set; }
        public required string Description { get; set; }
    }
}
