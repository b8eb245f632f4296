/*
 * Active is a bool here, not ShippingTypeDB's one-character string.
 */
namespace BeasBusiness.Models.ShippingType
{
    public class ShippingTypeDto
    {
        public short Code { get; set; }
        public string? Name { get; set; }
        public bool Active { get; set; }
    }
}
