/*
 * Maps read-only address rows of the CRD1 table for business partners and exposes them through a
 * DTO with the same fields.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ShipToAddress
{
    /// <summary>
    /// The key combines partner, address code and address type, so one address code can occur once
    /// per type for the same partner. All three key properties are still typed nullable.
    /// </summary>
    [PermissionResource("ship-to-addresses", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]

    [Table("CRD1")]
    [PrimaryKey(nameof(CardCode), nameof(ShipToCode), nameof(AddressType))]
    internal class ShipToAddressDB
    {
        [Column("CardCode")]
        [StringLength(15)]
        public string? CardCode { get; set; }        // Business Partner

        [Column("Address")]
        [StringLength(50)]
        public string? ShipToCode { get; set; }      // Address (Ship-To-Code)

        [Column("AdresType")]
        [StringLength(1)]
        public string? AddressType { get; set; }     // AdresType

        [Column("Street")]
        [StringLength(100)]
        public string? Street { get; set; }

        [Column("ZipCode")]
        [StringLength(20)]
        public string? ZipCode { get; set; }

        [Column("City")]
        [StringLength(100)]
        public string? City { get; set; }

        [Column("Country")]
        [StringLength(3)]
        public string? Country { get; set; }
    }

    public class ShipToAddressDto
    {
        /// <summary>
        /// A required nullable property must be assigned in an object initializer but may be
        /// assigned null. Only the three key fields carry length limits on the DTO.
        /// </summary>
        [StringLength(15)]
        public required string? CardCode { get; set; }        // Business Partner
        [StringLength(50)]
        public required string? ShipToCode { get; set; }      // Address (Ship-To-Code)
        [StringLength(1)]
        public required string? AddressType { get; set; }     // AdresType
        public string? Street { get; set; }
        public string? ZipCode { get; set; }
        public string? City { get; set; }
        public string? Country { get; set; }
    }
}
