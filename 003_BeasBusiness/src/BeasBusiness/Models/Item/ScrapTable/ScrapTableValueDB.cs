/*
 * Maps BEAS_VERSCHNITT_WERTE rows to an EF Core entity whose composite key is ScrapTableCode then
 * From, with To, Quantity and Percent as values. It has no permission resource of its own and
 * refers to scrap-tables instead.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.Item.ScrapTable
{
    [NoPermissionResource("Covered by 'scrap-tables'")]
    [Table("BEAS_VERSCHNITT_WERTE")]
    [Microsoft.EntityFrameworkCore.PrimaryKey(nameof(ScrapTableCode), "From")]
    [Auditable("ScrapTableValue", Category = "MasterData")]
    internal class ScrapTableValueDB
    {
        [global::System.ComponentModel.DataAnnotations.Key]
        [Column("VERSCHN")]
        [global::System.ComponentModel.DataAnnotations.StringLength(20)]
        public required string ScrapTableCode { get; set; }

        /// <summary>
        /// From is named by a string literal in the PrimaryKey attribute, so renaming the property
        /// breaks the key unless the literal changes too. As a double key it matches only the exact
        /// stored value.
        /// </summary>
        [global::System.ComponentModel.DataAnnotations.Key]
        [Column("VON")]
        public double From { get; set; }

        /// <summary>
        /// To, Quantity and Percent are non-nullable decimals, so an unset value is saved as 0.
        /// </summary>
        [Column("BIS")]
        public decimal To { get; set; }

        [Column("MENGE")]
        public decimal Quantity { get; set; }

        [Column("PROZENT")]
        public decimal Percent { get; set; }

        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        [Column("ERFUSER")]
        [global::System.ComponentModel.DataAnnotations.StringLength(25)]
        public string? CreatedUser { get; set; }

        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        [Column("ANDUSER")]
        [global::System.ComponentModel.DataAnnotations.StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
