using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

/// <summary>
/// Domain form of an employee used for input checks; required members must be set at construction,
/// but Validate still rejects blank values.
/// </summary>
internal class PersonnelDomain
{
    public required string PersId { get; set; }
    public required string Name1 { get; set; }

    public required string Name2 { get; set; }

    public string? Name3 { get; set; }

    public string? DisplayName { get; set; }

    public string? SprId { get; set; }

    public short? Aktiv { get; set; }

    public int? InternalK { get; set; }

    public string? PersgrpId { get; set; }

    public string? KststId { get; set; }

    public short? AngestelltenStatus { get; set; }

    public string? Standort { get; set; }

    public DateTime? BirthDate { get; set; }

    public DateTime? EntryDate { get; set; }

    public DateTime? ExitDate { get; set; }

    public decimal? Vacation { get; set; }

    /// <summary>
    /// Required here though nullable in the database row, so records loaded with an empty shift
    /// must be filled before validation passes.
    /// </summary>
    public required string Shift1Id { get; set; }

    public required string StdRglId { get; set; }

    public short? Maart { get; set; }

    public string? ReportName { get; set; }

    public string? WageType { get; set; }

    public string? CardNumber { get; set; }

    public string? MenuGroup { get; set; }

    public string? MenuGroupWeb { get; set; }

    public decimal? Kostenfaktor { get; set; }

    public int? KostensatzVerwenden { get; set; }

    public decimal? Kostensatz { get; set; }

    public string? AsResource { get; set; }

    public string? AplatzId { get; set; }
    public string? AplatzId2 { get; set; }
    public string? AplatzId3 { get; set; }
    public string? AplatzId4 { get; set; }
    public string? AplatzId5 { get; set; }
    public string? AplatzId6 { get; set; }

    public int? MachineGrouping { get; set; }
    public int? WorkOrderGrouping { get; set; }
    public int? AllPoolsLoggable { get; set; }
    public int? ResourceSelectable { get; set; }
    public int? CostCenterSelectable { get; set; }
    public int? CostElementSelectable { get; set; }
    public int? QcMeasurementRelease { get; set; }
    public int? TimeTypeSetup { get; set; }
    public int? TimeTypeProcessing { get; set; }
    public int? TimeTypeQualityControl { get; set; }
    public int? TimeTypeRework { get; set; }

    // ERP additional columns
    public string? Info { get; set; }
    public string? WebUser { get; set; }
    public string? WebPwd { get; set; }
    public DateTime? WebPwdDateTo { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    /// <summary>
    /// Collects every failure before throwing, so callers get all messages in one
    /// ValidationException joined by spaces, for example "First name is required. Default shift is
    /// required.".
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        // Length limits match the VARCHAR sizes of the table: 20 for the key, 50 for names.
        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Employee number is required.");
        else if (PersId.Length > 20)
            errors.Add("Employee number must not exceed 20 characters.");

        if (string.IsNullOrWhiteSpace(Name1))
            errors.Add("First name is required.");
        else if (Name1.Length > 50)
            errors.Add("First name must not exceed 50 characters.");

        if (string.IsNullOrWhiteSpace(Name2))
            errors.Add("Last name is required.");
        else if (Name2.Length > 50)
            errors.Add("Last name must not exceed 50 characters.");

        // Shift and period rule are only checked for presence, not length, although their columns
        // allow at most 20 characters.
        if (string.IsNullOrWhiteSpace(Shift1Id))
            errors.Add("Default shift is required.");

        if (string.IsNullOrWhiteSpace(StdRglId))
            errors.Add("Period rule is required.");

        // Checked only when both dates are present; a missing exit date means still employed and
        // passes. Equal dates are allowed.
        if (EntryDate.HasValue && ExitDate.HasValue && EntryDate.Value > ExitDate.Value)
            errors.Add("Date of hire must not be later than the exit date.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
