/*
 * Maps one range row of a scrap table in BEAS_VERSCHNITT_WERTE for EF Core: From and To bounds, a
 * quantity, a percent and audit stamps.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ScrapTable;

[Table("BEAS_VERSCHNITT_WERTE")]
[PrimaryKey(nameof(ScrapTableCode), nameof(From))]
[Auditable("ScrapTableValue", Category = "MasterData")]
[NoPermissionResource("Covered by 'scrap-tables'")]
internal class ScrapTableValueDB
{


    [Key]
    [Column("VERSCHN")]
    [StringLength(20)]
    public required string ScrapTableCode { get; set; }

    [Key]
    [Column("VON")]
    public double From { get; set; }

    [Column("BIS")]
    public decimal To { get; set; }

    [Column("MENGE")]
    public decimal Quantity { get; set; }

    [Column("PROZENT")]
    public decimal Percent { get; set; }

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
