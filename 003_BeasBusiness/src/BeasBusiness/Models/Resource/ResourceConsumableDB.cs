/*
 * Maps each row of table BEAS_APLATZ_STL, which pairs an AplatzId with an ItemCode plus optional
 * info text and creation and modification stamps, onto an Entity Framework Core entity. The key is
 * composite, so the pair identifies a row and neither column does alone. The class is internal and
 * carries no permission resource of its own; its NoPermissionResource text points to 'resources'.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Resource;

/// <summary>
/// The key is (AplatzId, ItemCode): one item may appear under several AplatzId values, but only
/// once under each.
/// </summary>
[Table("BEAS_APLATZ_STL")]
[PrimaryKey(nameof(AplatzId), nameof(ItemCode))]
[Auditable("ResourceConsumable", Category = "MasterData")]
[NoPermissionResource("Covered by 'resources'")]
internal class ResourceConsumableDB
{
    /// <summary>
    /// Both key columns are `required`, so any object initializer must set them; the limits of 20
    /// and 50 characters match the column widths.
    /// </summary>
    [Column("APLATZ_ID"), StringLength(20)]
    public required string AplatzId { get; set; }
    [Column("ItemCode"), StringLength(50)]
    public required string ItemCode { get; set; }
    [Column("INFO"), StringLength(100)]
    public string? Info { get; set; }
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }
    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }
    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }
    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
