/*
 * EF Core entity for BEAS_OITM_PARAMETER that holds named values per item; the key ItemCode plus
 * Parameter allows one row per parameter name for each item.
 */
namespace BeasBusiness.Models.Item.ItemParameter;

using global::System.ComponentModel.DataAnnotations;
using global::System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

/// <summary>
/// EF Core entity for BEAS_OITM_PARAMETER table - stores key-value parameters for items
/// </summary>
[Table("BEAS_OITM_PARAMETER")]
[PrimaryKey(nameof(ItemCode), nameof(Parameter))]
[Auditable("OitmParameter", Category = "Inventory")]
[NoPermissionResource("Covered by 'items'")]
internal class ItemParameterDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }

    [Column("Parameter")]
    [StringLength(30)]
    public required string Parameter { get; set; }

    /// <summary>
    /// Has no length limit, so the value may be as large as the column allows; SortId is optional.
    /// </summary>
    [Column("INHALT")]
    public string? Contents { get; set; }
    [Column("SortId")]
    public int? SortId { get; set; }
}
