/*
 * Configuration-variable entries per work order document line. The database class keys each entry
 * by document, line and variable id. The domain class carries the same values, and its Validate
 * collects every failed rule before throwing a single ValidationException whose messages are
 * joined by spaces.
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

internal class WorkOrderConfigVarEntryDomain
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public required string VariableId { get; set; }
    public string? Entry { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (DocEntry <= 0)
            errors.Add("DocEntry is required.");
        if (LineNumber < 0)
            errors.Add("LineNumber must not be negative.");
        if (string.IsNullOrWhiteSpace(VariableId))
            errors.Add("Variable is required.");
        // This check is separate from the blank check above, and its null guard prevents a crash
        // when VariableId is null at runtime. A 51-character id fails here; if Entry is also 60
        // characters long, the message reads "Variable must not exceed 50 characters. Input must
        // not exceed 50 characters."
        if (VariableId is not null && VariableId.Length > 50)
            errors.Add("Variable must not exceed 50 characters.");
        if (Entry is not null && Entry.Length > 50)
            errors.Add("Input must not exceed 50 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
