/*
 * Read-only mapping of table CRD1 under the "SAP Lookups" module, with no audit attribute. A row
 * is identified by the three-part key of CardCode, ShipToCode and AddressType, in that order.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShipToAddress
{
    [PermissionResource("ship-to-addresses", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
    [Table("CRD1")]
    [PrimaryKey(nameof(CardCode), nameof(ShipToCode), nameof(AddressType))]
    internal class ShipToAddressDB
    {
        [Column("CardCode"), StringLength(15)]
        public string? CardCode { get; set; }

        /// <summary>
        /// The property is named ShipToCode but reads the column "Address"; the street line is held
        /// in Street.
        /// </summary>
        [Column("Address"), StringLength(50)]
        public string? ShipToCode { get; set; }

        /// <summary>
        /// The table spells this column AdresType.
        /// </summary>
        [Column("AdresType"), StringLength(1)]
        public string? AddressType { get; set; }

        [Column("Street"), StringLength(100)]
        public string? Street { get; set; }

        [Column("ZipCode"), StringLength(20)]
        public string? ZipCode { get; set; }

        [Column("City"), StringLength(100)]
        public string? City { get; set; }

        [Column("Country"), StringLength(3)]
        public string? Country { get; set; }
    }
}
