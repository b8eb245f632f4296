/*
 * Holds one account-plan period and checks its fields. Validate tests every rule, collects each
 * failure message, and then throws one ValidationException with the messages joined by spaces.
 * This way a caller sees all the problems at once instead of only the first.
 */
namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Domain aggregate for the account-plan date range ordering
/// (BisDat &gt;= VonDat) and the NUMMER 1|2 rule.
/// </summary>
internal class PersonnelAccountPlanDomain
{
    public required string PersId { get; set; }

    public DateTime VonDat { get; set; }

    public DateTime BisDat { get; set; }

    public short Nummer { get; set; }

    public string? Info { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");
        // A date left at DateTime's default value, 1 January of year 1, counts as missing.
        if (VonDat == default)
            errors.Add("From date is required.");
        if (BisDat == default)
            errors.Add("To date is required.");
        // Order is checked only when both dates are set, so a missing date yields just its
        // "required" message. Equal dates pass.
        if (VonDat != default && BisDat != default && BisDat < VonDat)
            errors.Add("To date must be on or after the From date.");
        // An unset Nummer stays 0 and fails here, as does any value other than 1 or 2.
        if (Nummer is not (1 or 2))
            errors.Add("On Account must be 1 or 2.");
        if (Info != null && Info.Length > 50)
            errors.Add("Info must not exceed 50 characters.");

        if (errors.Count > 0)
            throw new System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
    }
}
