/*
 * Maps one named parameter of a work order position to the BEAS_FTPOS_PARAMETER table. A position
 * can hold many parameters, but each name only once, because the name completes the three-part
 * key. Unlike the scheduling tables, changes to this entity are audited under the Production
 * category. The name is limited to 30 characters, while Contents has no length set here.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter
{

    /// <summary>
    /// The PrimaryKey attribute fixes the composite key order as DocEntry, LineNumber, Parameter;
    /// the Key markers on the properties alone would not give EF Core an order.
    /// </summary>
    [Table("BEAS_FTPOS_PARAMETER")]
    [PrimaryKey("DocEntry", "LineNumber", "Parameter")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    [Auditable("WorkOrderPositionParameter", Category = "Production")]
    internal class WorkOrderPositionParameterDB
    {
        /// <summary>
        /// Work order key (BELNR_ID)
        /// </summary>
        [Key]
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        /// <summary>
        /// Position key (BELPOS_ID)
        /// </summary>
        [Key]
        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        /// <summary>
        /// Parameter name
        /// </summary>
        [Key]
        [Column("Parameter")]
        [StringLength(30)]
        public required string Parameter { get; set; }

        /// <summary>
        /// Parameter value
        /// </summary>
        [Column("INHALT")]
        public string? Contents { get; set; }

        /// <summary>
        /// Nullable, so parameters without a SortId have no defined place in a sorted listing.
        /// </summary>
        [Column("SortId")]
        public int? SortId { get; set; }

        /// <summary>
        /// Created timestamp
        /// </summary>
        [Column("ERFTSTAMP")]
        public DateTime? CreatedTimestamp { get; set; }

        /// <summary>
        /// Created user
        /// </summary>
        [Column("ERFUSER")]
        [StringLength(25)]
        public string? CreatedUser { get; set; }

        /// <summary>
        /// Modified timestamp
        /// </summary>
        [Column("ANDTSTAMP")]
        public DateTime? ModifiedTimestamp { get; set; }

        /// <summary>
        /// Modified user
        /// </summary>
        [Column("ANDUSER")]
        [StringLength(25)]
        public string? ModifiedUser { get; set; }
    }
}
