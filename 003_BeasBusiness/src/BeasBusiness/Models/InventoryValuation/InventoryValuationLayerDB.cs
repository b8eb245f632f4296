using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.InventoryValuation;

/// <summary>
/// SAP inventory-valuation layer (OIVK). Read-only lookup behind the BEAS bin booking —
/// BEAS never writes this entity.
/// </summary>
[Audit.NotAuditable("SAP journal — read-only.")]
[Table("OIVK")]
[PrimaryKey(nameof(TransSeq), nameof(LayerId))]
[NoPermissionResource("Read-only lookup behind the BEAS bin booking; carries no data of its own")]
internal class InventoryValuationLayerDB
{
    /// <summary>
    /// Composite key with LayerId; one transaction sequence can hold several layers.
    /// </summary>
    [Key]
    [Column("TransSeq")]
    public int TransSeq { get; set; }

    [Key]
    [Column("LayerID")]
    public int LayerId { get; set; }

    /// <summary>
    /// Nullable linking fields; rows without them still load.
    /// </summary>
    [Column("TransNum")]
    public int? TransNum { get; set; }

    [Column("Instance")]
    public int? Instance { get; set; }
}
