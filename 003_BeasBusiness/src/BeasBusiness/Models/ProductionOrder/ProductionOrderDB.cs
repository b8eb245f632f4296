using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.ProductionOrder
{
    /// <summary>
    /// Database entity for the OWOR (Production Order) table.
    /// Permission is covered by the work orders resource.
    /// </summary>
    [Table("OWOR")]
    [NoPermissionResource("Covered by 'work-orders'")]
    internal class ProductionOrderDB
    {
        /// <summary>
        /// DocEntry is the key; DocNum is a separate, display-facing number and may be null.
        /// </summary>
        [Key]
        [Column("DocEntry")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Only the number is mapped, enough to resolve an order reference to its document number.
        /// </summary>
        [Column("DocNum")]
        public int? DocNum { get; set; }
    }
}
