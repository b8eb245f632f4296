/*
 * Outward shape of a configuration-variable entry, with attribute limits matching the column
 * lengths and the Validate rules of WorkOrderConfigVarEntryDomain.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;

public class WorkOrderConfigVarEntryDto
{
    [Range(1, int.MaxValue)]
    public required int DocEntry { get; set; }
    [Range(0, int.MaxValue)]
    public required int LineNumber { get; set; }
    [Required]
    [StringLength(50)]
    public required string VariableId { get; set; }
    [StringLength(50)]
    public string? Entry { get; set; }
}
