namespace BeasBusiness.Models.ProductConfiguration;

// One header per product configurator variant. Read-only.
public class ProductConfigurationDto
{
    public int Variant { get; set; }
    public string? ItemCode { get; set; }
    public string? Description { get; set; }
    public string? PriceList { get; set; }

    public string? ProjectCode { get; set; }
}
