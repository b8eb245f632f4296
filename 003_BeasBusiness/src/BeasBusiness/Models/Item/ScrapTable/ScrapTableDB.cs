/*
 * Maps table BEAS_VERSCHNITT to an EF Core entity keyed by Code in column VERSCHN, the same column
 * that leads the composite key of ScrapTableValueDB rows.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.ScrapTable
{
    [Table("BEAS_VERSCHNITT")]
    [Microsoft.EntityFrameworkCore.PrimaryKey(nameof(Code))]
    [Auditable("ScrapTable", Category = "MasterData")]
    [PermissionResource("scrap-tables", Category = "Master Data", Module = "Materials")]
    internal class ScrapTableDB
    {
        [Key]
        [Column("VERSCHN")]
        [StringLength(20)]
        public required string Code { get; set; }

        /// <summary>
        /// Description is optional here, unlike RawMaterialDB's required one.
        /// </summary>
        [Column("BEZ")]
        [StringLength(100)]
        public string? Description { get; set; }

        /// <summary>
        /// Audit stamps are nullable; user names are capped at 25 characters.
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
