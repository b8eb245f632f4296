/*
 * Maps BEAS_FTPOS_PARAMETER for Entity Framework Core. Each row stores one named parameter value
 * from the INHALT column for a work-order position, together with create and modify stamps. The
 * composite key DocEntry, LineNumber, Parameter lets a position hold many parameters, but each
 * name only once.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter
{
    /// <summary>
    /// PrimaryKey sets the composite key and its column order; EF Core does not build a composite
    /// key from several [Key] attributes alone.
    /// </summary>
    [Table("BEAS_FTPOS_PARAMETER")]
    [PrimaryKey("DocEntry", "LineNumber", "Parameter")]
    [NoPermissionResource("Covered by 'work-order-positions'")]
    [Auditable("WorkOrderPositionParameter", Category = "Production")]
    class WorkOrderPositionParameterDB
    {
        [Key]
        [Column("BELNR_ID")]
        public int DocEntry { get; set; }

        [Key]
        [Column("BELPOS_ID")]
        public int LineNumber { get; set; }

        /// <summary>
        /// Limited to 30 characters, the same limit the parameter DTO checks.
        /// </summary>
        [Key]
        [Column("Parameter")]
        [StringLength(30)]
        public required string Parameter { get; set; }

        [Column("SortId")]
        public int? SortId { get; set; }

        [Column("INHALT")]
        public string? Contents { get; set; }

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
}
