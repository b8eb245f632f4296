/*
 * Business model of a personnel record, used to check its rules before it is saved. Validate does
 * not stop at the first problem: it collects every violated rule and throws one
 * ValidationException whose message joins all of them with spaces. The required members make
 * callers set the id, both names, the default shift and the period rule when building the object.
 * A required member can still hold an empty string, which Validate catches. An exit date with year
 * 1900 or earlier counts as no exit date.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Linq;
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.Personnel;

internal class PersonnelDomain
{
    /// <summary>Maximum length of <see cref="DisplayName"/> (DB column DISPLAYNAME is NVARCHAR(100)).</summary>
    public const int MaxDisplayNameLength = 100;

    /// <summary>SAP uses 1900-01-01 as a placeholder when no entry/exit date is set.</summary>
    private const int NoDateYear = 1900;

    /// <summary>
    /// The required modifier only forces an object initializer to assign the value. A blank or
    /// whitespace value still gets through and is rejected in Validate.
    /// </summary>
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
    public string? ZeitEditierung { get; set; }
    public DateTime? EntryDate { get; set; }
    public DateTime? ExitDate { get; set; }
    /// <summary>
    /// True only for a non-null date whose year is above 1900. For example, 1900-01-01 gives false,
    /// as does null.
    /// </summary>
    private bool HasExitDate => ExitDate is { Year: > NoDateYear };
    public decimal? Vacation { get; set; }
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
    public int? BplId { get; set; }
    public string? BplName { get; set; }
    public string? BplIds { get; set; }
    public string? AplatzId { get; set; }

    // FDC resources 2–6; resource 1 (AplatzId) is the leading one.
    public string? AplatzId2 { get; set; }
    public string? AplatzId3 { get; set; }
    public string? AplatzId4 { get; set; }
    public string? AplatzId5 { get; set; }
    public string? AplatzId6 { get; set; }

    /// <summary>
    /// Builds a new five-element list on every read, in the order resource 2 to 6. Null and blank
    /// entries are kept in their positions.
    /// </summary>
    public IReadOnlyList<string?> FurtherFdcResources =>
        [AplatzId2, AplatzId3, AplatzId4, AplatzId5, AplatzId6];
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
    public string? Info { get; set; }
    public string? WebUser { get; set; }
    public string? WebPwd { get; set; }
    public DateTime? WebPwdDateTo { get; set; }
    public string? UDF1 { get; set; }
    public string? UDF2 { get; set; }
    public string? UDF3 { get; set; }
    public string? UDF4 { get; set; }

    public void Validate()
    {
        var errors = new List<string>();

        // The length check only runs when the id is not blank, so a missing id gets only the
        // "required" message from this pair.
        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Employee number is required.");
        else if (PersId.Length > 20)
            errors.Add("Employee number must not exceed 20 characters.");

        // Has no else branch and runs whatever the checks above found, so its message is added
        // alongside any earlier id error.
        if (!BeasIdentifier.IsValid(PersId))
            errors.Add(BeasIdentifier.ErrorMessageFor("Employee number") + ".");

        if (string.IsNullOrWhiteSpace(Name1))
            errors.Add("First name is required.");
        else if (Name1.Length > 50)
            errors.Add("First name must not exceed 50 characters.");

        if (string.IsNullOrWhiteSpace(Name2))
            errors.Add("Last name is required.");
        else if (Name2.Length > 50)
            errors.Add("Last name must not exceed 50 characters.");

        // A null display name is allowed. An empty or whitespace one also passes, since only the
        // length is checked.
        if (DisplayName is not null && DisplayName.Length > MaxDisplayNameLength)
            errors.Add($"Display name must not exceed {MaxDisplayNameLength} characters.");

        if (string.IsNullOrWhiteSpace(Shift1Id))
            errors.Add("Default shift is required.");

        if (string.IsNullOrWhiteSpace(StdRglId))
            errors.Add("Period rule is required.");

        // Skipped when either date is missing or the exit date is a 1900 placeholder. ExitDate! is
        // non-null here because HasExitDate is true. For example, entry 2024-03-01 with exit
        // 2023-12-31 fails, while the same entry with exit 1900-01-01 passes.
        if (EntryDate.HasValue && HasExitDate && EntryDate.Value > ExitDate!.Value)
            errors.Add("Date of hire must not be later than the exit date.");

        // Resources 2–6 only make sense with resource 1 set.
        if (string.IsNullOrWhiteSpace(AplatzId))
        {
            // Returns the first non-blank resource among 2 to 6, or null when all five are blank.
            // For example, AplatzId empty and AplatzId4 = "M1" produce the error.
            string? firstFilled = FurtherFdcResources
                .FirstOrDefault(r => !string.IsNullOrWhiteSpace(r));
            if (firstFilled is not null)
                errors.Add("Fill FDC resource 1 before resources 2 to 6.");
        }

        // The branch name and the branch selection reuse the display-name limit of 100 characters.
        if (BplName is not null && BplName.Length > MaxDisplayNameLength)
            errors.Add($"Branch must not exceed {MaxDisplayNameLength} characters.");

        if (BplIds is not null && BplIds.Length > MaxDisplayNameLength)
            errors.Add($"Branches selection must not exceed {MaxDisplayNameLength} characters.");
        // A blank selection skips the format check. "'1','3'" matches, while "1,3", "'1', '3'"
        // with a space and "''" are all rejected.
        if (!string.IsNullOrWhiteSpace(BplIds) && !BranchIdsFormat.IsMatch(BplIds))
            errors.Add("Branches selection must be a list of branch ids like '1','3'.");

        // One exception carries every message, for example "First name is required. Default shift
        // is required."
        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }

    /// <summary>
    /// The format of the branches selection, e.g. '1','3'.
    /// </summary>
    private static readonly Regex BranchIdsFormat = new(@"^'\d+'(,'\d+')*$", RegexOptions.Compiled);
}
