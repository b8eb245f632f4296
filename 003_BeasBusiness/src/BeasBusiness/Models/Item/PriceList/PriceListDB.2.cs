/*
 * Maps table OPLN to an EF Core entity keyed by ListNum and tags it as a read-only price-lists
 * permission resource.
 */
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.PriceList
{
    [Table("OPLN")]
    [Microsoft.EntityFrameworkCore.PrimaryKey(nameof(ListNum))]
    [PermissionResource("price-lists", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
    internal class PriceListDB
    {
        /// <summary>
        /// Typed short here but int in PriceListDto, so every key fits when widened.
        /// </summary>
        [Key]
        [Column("ListNum")]
        public short ListNum { get; set; }

        [Column("ListName")]
        [StringLength(32)]
        public required string ListName { get; set; }
    }
}
