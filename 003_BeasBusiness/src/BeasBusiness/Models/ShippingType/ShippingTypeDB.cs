/*
 * Maps the OSHP lookup table keyed by a short code, declared both by [Key] and by [PrimaryKey]. It
 * needs no permission resource and has no audit attribute, and Active is a one-character string.
 */
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.ShippingType
{
    [NoPermissionResource("Read-only lookup")]
    [Table("OSHP")]
    [PrimaryKey(nameof(Code))]
    internal class ShippingTypeDB
    {
        [Key, Column("TrnspCode")]
        public short Code { get; set; }

        [Column("TrnspName"), StringLength(40)]
        public required string Name { get; set; }

        [Column("Active"), StringLength(1)]
        public string? Active { get; set; }
    }
}
