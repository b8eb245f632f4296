/*
 * Maps the OSHP shipping-type lookup, with a short code, a name and a one-character Active column,
 * and exposes it through a DTO that turns Active into a bool.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ShippingType
{
    [NoPermissionResource("Read-only lookup")]

    [Table("OSHP")]
    [PrimaryKey(nameof(Code))]
    internal class ShippingTypeDB
    {
        [Key]
        [Column("TrnspCode")]
        public short Code { get; set; }

        [Column("TrnspName")]
        [StringLength(40)]
        public required string Name { get; set; }

        /// <summary>
        /// Stored as a one-character string. Any copy into ShippingTypeDto.Active must translate it
        /// to bool.
        /// </summary>
        [Column("Active")]
        [StringLength(1)]
        public string? Active { get; set; }
    }

    public class ShippingTypeDto
    {
        public short Code { get; set; }
        public string? Name { get; set; }
        public bool Active { get; set; }
    }
}
