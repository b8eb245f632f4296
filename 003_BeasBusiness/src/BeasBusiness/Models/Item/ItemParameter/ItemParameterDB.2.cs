/*
 * Maps the BEAS_OITM_PARAMETER table for EF Core, where each row holds the contents of one named
 * parameter of one item. The composite key (ItemCode, Parameter) allows at most one row per
 * parameter name per item.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item.ItemParameter;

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
    /// Contents declares no length limit.
    /// </summary>
    [Column("INHALT")]
    public string? Contents { get; set; }
}
