/*
 * Maps rows of BEAS_OITM_PARAMETER, which attach named parameters to items, for Entity Framework
 * Core.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Item;

/// <summary>
/// The composite key lets one item hold many parameters, but each parameter code only once.
/// </summary>
[NoPermissionResource("Covered by 'items'")]
[Table("BEAS_OITM_PARAMETER")]
[PrimaryKey(nameof(ItemCode), nameof(Parameter))]
[Auditable("OitmParameter", Category = "MasterData")]
internal class OitmParameterDB
{
    [Column("ItemCode")]
    [StringLength(50)]
    public required string ItemCode { get; set; }
    
    [Column("Parameter")]
    [StringLength(30)]
    public required string Parameter { get; set; }
}
