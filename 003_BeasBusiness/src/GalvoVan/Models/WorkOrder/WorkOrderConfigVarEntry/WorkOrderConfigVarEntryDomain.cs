/*
 * Holds a config variable entry and checks it with Validate. Validate collects every broken rule
 * in one list and then throws a single ValidationException whose message joins them with spaces,
 * so all problems are reported at once.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.WorkOrder.WorkOrderConfigVarEntry;

internal class WorkOrderConfigVarEntryDomain
{
    public int DocEntry { get; set; }
    public int LineNumber { get; set; }
    public required string VariableId { get; set; }
    public string? Entry { get; set; }

    /// <summary>
    /// Validate the domain and throw a <see cref="ValidationException"/> if it’s invalid.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        // DocEntry must be positive, but zero is a valid LineNumber.
        if (this.DocEntry <= 0)
        {
            errors.Add("DocEntry is required.");
        }

        if (this.LineNumber < 0)
        {
            errors.Add("LineNumber must not be negative.");
        }

        if (string.IsNullOrWhiteSpace(this.VariableId))
        {
            errors.Add("Variable is required.");
        }

        // A null or blank VariableId is already reported above; the null guard keeps Length from
        // being read on null.
        if (this.VariableId != null && this.VariableId.Length > 50)
        {
            errors.Add("Variable must not exceed 50 characters.");
        }

        if (this.Entry != null && this.Entry.Length > 50)
        {
            errors.Add("Input must not exceed 50 characters.");
        }

        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
