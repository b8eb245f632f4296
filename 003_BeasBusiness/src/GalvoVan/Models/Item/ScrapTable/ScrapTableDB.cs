/*
 * Maps the header row of a scrap table in BEAS_VERSCHNITT for EF Core, keyed by a code of at most
 * 20 characters, with an optional description and audit stamps. ScrapTableValueDB stores its rows
 * under the same VERSCHN column and defers its permission to the 'scrap-tables' resource declared
 * here.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ScrapTable;

[PermissionResource("scrap-tables", Category = "Master Data", Module = "Materials")]
[Table("BEAS_VERSCHNITT")]
[PrimaryKey(nameof(Code))]
[Auditable("ScrapTable", Category = "MasterData")]
internal class ScrapTableDB
{
    [Key]
    [Column("VERSCHN")]
    [StringLength(20)]
    public required string Code { get; set; }

    [Column("BEZ")]
    [StringLength(100)]
    public string? Description { get; set; }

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
