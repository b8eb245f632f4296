/*
 * Business form of a report line, which holds a type id and the cell texts as one list. Validate
 * gathers every failure and throws them as a single ValidationException.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AttendanceReport;

internal class AttendanceReportLineDomain
{
    /// <summary>
    /// Only these five type ids pass validation.
    /// </summary>
    private static readonly int[] ValidTypIds = [1, 2, 4, 10, 100];

    public int TypId { get; set; }

    public List<string?> Texts { get; set; } = [];

    public void Validate()
    {
        var errors = new List<string>();

        if (!ValidTypIds.Contains(TypId))
            errors.Add($"Line type '{TypId}' is not a valid report line type.");

        // Each over-long text adds its own message, so two long cells give the same message twice.
        foreach (var text in Texts)
        {
            if (text is { Length: > 200 })
                errors.Add("Cell text must not exceed 200 characters.");
        }

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
