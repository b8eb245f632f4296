/*
 * Exposes a ship-to address whose three key parts are required and limited to the entity's
 * lengths. The address fields carry no length limits here.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.ShipToAddress
{
    public class ShipToAddressDto
    {
        [StringLength(15)]
        public required string CardCode { get; set; }
        [StringLength(50)]
        public required string ShipToCode { get; set; }
        [StringLength(1)]
        public required string AddressType { get; set; }
        public string? Street { get; set; }
        public string? ZipCode { get; set; }
        public string? City { get; set; }
        public string? Country { get; set; }
    }
}
