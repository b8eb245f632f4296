using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ProductionOrder;

/// <summary>
/// Minimal view of OWOR. Covered by the work-orders resource, so it carries no own
/// permission attribute.
/// </summary>
[Table("OWOR")]
[NoPermissionResource("Covered by 'work-orders'")]
internal class ProductionOrderDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    [Column("DocNum")]
    public int? DocNum { get; set; }
}
