/*
 * Maps table BEAS_AG_WKZ with a composite key made of a 20-character operation code and an integer
 * position; Column Order 0 and 1 put the operation code first and the position second in that key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.Operation.OperationTool
{
    [Table("BEAS_AG_WKZ")]
    [PrimaryKey(nameof(OperationCode), nameof(PositionId))]
    internal class OperationToolDB
    {
        [Key]
        [Column("AG_ID", Order = 0)]
        [StringLength(20)]
        public required string OperationCode { get; set; }

        [Key]
        [Column("WKZPOS_ID", Order = 1)]
        public required int PositionId { get; set; }
    }
}
