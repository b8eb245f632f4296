/*
 * Maps the OMRV header rows for reading through Entity Framework, keyed by DocEntry, and registers
 * 'inventory-revaluations' as a read-only permission resource.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.InventoryRevaluation;

// OMRV - Inventory Revaluation. Read-only.
[Table("OMRV")]
[PermissionResource("inventory-revaluations", Category = "Documents", Module = "Inventory", ReadOnly = true)]
internal class InventoryRevaluationDB
{
    [Key]
    [Column("DocEntry")]
    public int DocEntry { get; set; }

    /// <summary>
    /// Nullable, so a row without a document number still loads.
    /// </summary>
    [Column("DocNum")]
    public int? DocNum { get; set; }
}
