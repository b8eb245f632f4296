/*
 * Carries the five ProductConfigurationDB fields under the same names and types, without column or
 * length attributes.
 */
namespace BeasBusiness.Models.ProductConfiguration
{
    public class ProductConfigurationDto
    {
        public int Variant { get; set; }
        public string? ItemCode { get; set; }
        public string? Description { get; set; }
        public string? PriceList { get; set; }
        public string? ProjectCode { get; set; }
    }
}
