/*
 * Maps the OPLN price list table by ListNum and exposes only the number and name through
 * PriceListDto, so IsGrossPrc stays on the entity. Unlike the other entities beside it, it carries
 * no Auditable attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.PriceList
{
    [Table("OPLN")]
    [PrimaryKey("ListNum")]
    [PermissionResource("price-lists", Category = "Master Data", Module = "SAP Lookups", ReadOnly = true)]
    internal class PriceListDB
    {
        [Key, Column("ListNum")] public short ListNum { get; set; }
        [Column("ListName"), StringLength(32)] public required string ListName { get; set; }
        [Column("IsGrossPrc"), StringLength(1)] public string? IsGrossPrc { get; set; }
    }

    public class PriceListDto
    {
        /// <summary>
        /// An int widens the entity's short, so every ListNum fits.
        /// </summary>
        public int ListNum { get; set; }
        public required string ListName { get; set; }
    }
}
