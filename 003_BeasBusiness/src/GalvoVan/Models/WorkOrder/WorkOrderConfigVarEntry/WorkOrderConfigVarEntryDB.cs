/*
 * Maps one row of BEAS_FTCAFT_VARENTRY for Entity Framework Core: a text Entry for one VariableId
 * on one DocEntry and LineNumber, with VariableId and Entry capped at 50 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;

[Table("BEAS_FTCAFT_VARENTRY")]
[PrimaryKey(nameof(DocEntry), nameof(LineNumber), nameof(VariableId))]
[NoPermissionResource("Covered by 'work-order-positions'")]
[Auditable("WorkOrderConfigVarEntry", Category = "Production")]
internal class WorkOrderConfigVarEntryDB
{
    [Key]
    [Column("BELNR_ID")]
    public int DocEntry { get; set; }

    [Key]
    [Column("BELPOS_ID")]
    public int LineNumber { get; set; }

    [Key]
    [Column("VARIABLE_ID")]
    [StringLength(50)]
    public required string VariableId { get; set; }

    [Column("Entry")]
    [StringLength(50)]
    public string? Entry { get; set; }
}
