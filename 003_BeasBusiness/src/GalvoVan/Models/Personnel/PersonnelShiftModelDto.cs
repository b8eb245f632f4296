/*
 * Public transfer shape for a personnel shift model, with the same property names as
 * PersonnelRuleWorkingTimeDB, audit fields included, while that entity and
 * PersonnelShiftModelDomain stay internal. It has no behavior; validation for these types sits in
 * PersonnelShiftModelDomain.Validate.
 */
namespace BeasBusiness.Models.Personnel;

public class PersonnelShiftModelDto
{
    /// <summary>
    /// required only forces an initializer to assign PersId; emptiness and length are not checked
    /// on this type.
    /// </summary>
    public required string PersId { get; set; }

    /// <summary>
    /// Left unset it is DateTime.MinValue, the value the domain check reports as a missing
    /// valid-from date.
    /// </summary>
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
    /// These four audit properties are absent from PersonnelShiftModelDomain; the entity maps them
    /// to ERFTSTAMP, ERFUSER, ANDTSTAMP and ANDUSER.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
