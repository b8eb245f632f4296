/*
 * Holds the editable fields of a personnel shift model and checks them before use. Validate runs a
 * fixed series of checks and gathers every failure in order. It then throws one DataAnnotations
 * ValidationException whose message joins the failures with spaces, so a caller sees all problems
 * at once. Its 20-character limits match the column lengths of PersonnelRuleWorkingTimeDB, whose
 * business properties it shares.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.Personnel;

internal class PersonnelShiftModelDomain
{
    /// <summary>
    /// required forces an object initializer to assign PersId, but null or whitespace can still be
    /// assigned, and Validate catches both.
    /// </summary>
    public required string PersId { get; set; }

    public DateTime VonDatum { get; set; }

    public DateTime? BisDatum { get; set; }

    public string? StdRglId { get; set; }

    public string? ReportName { get; set; }

    public string? RglMo { get; set; }

    public string? RglDi { get; set; }

    public string? RglMi { get; set; }

    public string? RglDo { get; set; }

    public string? RglFr { get; set; }

    public string? RglSa { get; set; }

    public string? RglSo { get; set; }

    public string? AbwMo { get; set; }

    public string? AbwDi { get; set; }

    public string? AbwMi { get; set; }

    public string? AbwDo { get; set; }

    public string? AbwFr { get; set; }

    public string? AbwSa { get; set; }

    public string? AbwSo { get; set; }

    public short? RglArt { get; set; }

    public string? RglRotier1 { get; set; }

    public string? RglRotier2 { get; set; }

    public string? RglRotier3 { get; set; }

    public string? RglRotier4 { get; set; }

    public DateTime? RglRotierDatum { get; set; }

    public string? RglAusw1 { get; set; }

    public string? RglAusw2 { get; set; }

    public string? RglAusw3 { get; set; }

    public string? RglAusw4 { get; set; }

    public string? RglAusw5 { get; set; }

    public string? RglAusw6 { get; set; }

    public string? Ueber1Zeit { get; set; }

    public decimal? Ueber1BisStd { get; set; }

    public decimal? Ueber1BisProzent { get; set; }

    public decimal? Ueber2BisStd { get; set; }

    public decimal? Ueber2BisProzent { get; set; }

    public decimal? Ueber3BisStd { get; set; }

    public decimal? Ueber3BisProzent { get; set; }

    public decimal? Ueber4BisStd { get; set; }

    public decimal? Ueber4BisProzent { get; set; }

    public decimal? Sollstunden { get; set; }

    public decimal? Maxkonto { get; set; }

    public decimal? Solltgstunden1 { get; set; }

    public decimal? Solltgstunden2 { get; set; }

    public decimal? Solltgstunden3 { get; set; }

    /// <summary>
    /// Returns normally when nothing fails. Example: PersId "", VonDatum set, RglArt null and
    /// BisDatum one day before VonDatum gives "Personnel is required. Mode is required. Valid-to
    /// date must not be earlier than the valid-from date."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(PersId))
            errors.Add("Personnel is required.");

        // The null guard keeps a null PersId from throwing here. A whitespace-only PersId of up to
        // 20 characters fails only the check above.
        if (PersId != null && PersId.Length > 20)
            errors.Add("Personnel ID must not exceed 20 characters.");

        // default is DateTime.MinValue; any other value passes, however early.
        if (VonDatum == default)
            errors.Add("Valid-from date is required.");

        if (StdRglId != null && StdRglId.Length > 20)
            errors.Add("Period rule ID must not exceed 20 characters.");

        if (RglArt == null)
            errors.Add("Mode is required.");

        // Strict comparison: equal dates pass, and a null BisDatum is an open range that skips
        // this check.
        if (BisDatum.HasValue && BisDatum.Value < VonDatum)
            errors.Add("Valid-to date must not be earlier than the valid-from date.");

        if (ReportName != null && ReportName.Length > 20)
            errors.Add("Report name must not exceed 20 characters.");

        if (errors.Count > 0)
            throw new ValidationException(string.Join(" ", errors));
    }
}
