/*
 * Mirrors ShortVariantDB field for field, with Code required and no length limits.
 */
namespace BeasBusiness.Models.ShortVariant
{
    public class ShortVariantDto
    {
        public required string Code { get; set; }
        public string? Description { get; set; }
        public string? CalculationSchema { get; set; }
        public string? PriceList { get; set; }
    }
}
