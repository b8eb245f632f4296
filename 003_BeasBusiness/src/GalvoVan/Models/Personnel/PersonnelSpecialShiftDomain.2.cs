/*
 * Carries the editable fields of a personnel special shift and validates them in one pass.
 * Validate collects each failure in order and throws a single ValidationException with the
 * messages joined by spaces.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

internal class PersonnelSpecialShiftDomain
{
    public required string PersId { get; set; }

    public DateTime DatumId { get; set; }

    public DateTime? DateTo { get; set; }

    public required string SchichtId { get; set; }

    public string? Information { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");

        if (PersId != null && PersId.Length > 20)
            errors.Add("Personnel ID must not exceed 20 characters.");

        if (DatumId == default)
            errors.Add("Date from is required.");

        // A null DateTo fails here and then skips the ordering check below, so it adds exactly one
        // message.
        if (DateTo == null)
            errors.Add("Date to is required.");

        if (string.IsNullOrWhiteSpace(SchichtId))
            errors.Add("Shift is required.");

        if (SchichtId != null && SchichtId.Length > 20)
            errors.Add("Shift ID must not exceed 20 characters.");

        // Equal dates pass; DateTo one day before DatumId adds "Date to must not be earlier than
        // date from."
        if (DateTo.HasValue && DateTo.Value < DatumId)
            errors.Add("Date to must not be earlier than date from.");

        if (Information != null && Information.Length > 100)
            errors.Add("Information must not exceed 100 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
