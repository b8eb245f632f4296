/*
 * Public transfer shape of a period rule, the only public class among the three period-rule
 * classes. It carries the same fields as PeriodRuleDomain plus the four audit fields from
 * PeriodRuleDB. Its own checks are light: an identifier attribute on StdRglId and non-negative
 * ranges on eight timing fields. The length and band-time checks are in PeriodRuleDomain.Validate.
 */
using BeasBusiness.Models.Validation;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PeriodRule;

public class PeriodRuleDto
{
    /// <summary>
    /// required only forces a value in the initializer; the identifier attribute is what constrains
    /// its content when data annotations are validated.
    /// </summary>
    [BeasIdentifier]
    public required string StdRglId { get; set; }
    public string? Bez { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
    /// <summary>
    /// A short can never exceed int.MaxValue, so these ranges in effect only reject negatives. Null
    /// passes because RangeAttribute treats null as valid. TolztEnde below is decimal but gets the
    /// same int bounds.
    /// </summary>
    [Range(0, int.MaxValue)] public short? BegVorKernzt { get; set; }
    [Range(0, int.MaxValue)] public short? BegWaehKernzt { get; set; }
    [Range(0, int.MaxValue)] public short? BegNachRundung { get; set; }
    [Range(0, int.MaxValue)] public short? EndWaehKernzt { get; set; }
    [Range(0, int.MaxValue)] public short? EndNachKernzt { get; set; }
    [Range(0, int.MaxValue)] public short? EndNachGltzt { get; set; }
    [Range(0, int.MaxValue)] public short? TolztBeg { get; set; }
    [Range(0, int.MaxValue)] public decimal? TolztEnde { get; set; }
    /// <summary>
    /// Urlstd and the fields after it carry no attributes, so their sizes and signs are unchecked
    /// here. A 31-character Bez passes this class and is only caught by PeriodRuleDomain.Validate.
    /// </summary>
    public decimal? Urlstd { get; set; }
    /// <summary>
    /// These are non-nullable bools, so an unset flag is false and the DTO cannot express
    /// "unknown", while PeriodRuleDB stores these as nullable numbers.
    /// </summary>
    public bool Sperren { get; set; }
    public bool PauseStmp { get; set; }
    public bool HolidayWorkDay { get; set; }
    public bool Locked { get; set; }
    public decimal? GleitzeitGrenze { get; set; }
    public decimal? GleitzeitGrenze2 { get; set; }
    public short? GleitzeitGrenzePc { get; set; }
    public short? GleitzeitGrenze2Pc { get; set; }
    public string? GleitzeitGrenzeWagetype { get; set; }
    public string? GleitzeitGrenze2Wagetype { get; set; }
    public string? OverloudWagetype { get; set; }
    public short? OverloudPc { get; set; }
    public decimal? Uberstd1Ab { get; set; }
    public short? Uberstd1Zuschlag { get; set; }
    public string? Uberstd1Wagetype { get; set; }
    public decimal? Uberstd2Ab { get; set; }
    public short? Uberstd2Zuschlag { get; set; }
    public string? Uberstd2Wagetype { get; set; }
    public decimal? Uberstd3Ab { get; set; }
    public short? Uberstd3Zuschlag { get; set; }
    public string? Uberstd3Wagetype { get; set; }
    public decimal? SaUberstd1Ab { get; set; }
    public short? SaUberstd1Zuschlag { get; set; }
    public string? SaUberstd1Wagetype { get; set; }
    public decimal? SaUberstd2Ab { get; set; }
    public short? SaUberstd2Zuschlag { get; set; }
    public string? SaUberstd2Wagetype { get; set; }
    public decimal? SaUberstd3Ab { get; set; }
    public short? SaUberstd3Zuschlag { get; set; }
    public string? SaUberstd3Wagetype { get; set; }
    public decimal? SoUberstd1Ab { get; set; }
    public short? SoUberstd1Zuschlag { get; set; }
    public string? SoUberstd1Wagetype { get; set; }
    public decimal? SoUberstd2Ab { get; set; }
    public short? SoUberstd2Zuschlag { get; set; }
    public string? SoUberstd2Wagetype { get; set; }
    public decimal? SoUberstd3Ab { get; set; }
    public short? SoUberstd3Zuschlag { get; set; }
    public string? SoUberstd3Wagetype { get; set; }
    public decimal? WeekUber1Ab { get; set; }
    public short? WeekUber1Zuschlag { get; set; }
    public string? WeekUber1Wagetype { get; set; }
    public decimal? WeekUber2Ab { get; set; }
    public short? WeekUber2Zuschlag { get; set; }
    public string? WeekUber2Wagetype { get; set; }
    public decimal? WeekUber3Ab { get; set; }
    public short? WeekUber3Zuschlag { get; set; }
    public string? WeekUber3Wagetype { get; set; }
    /// <summary>
    /// Band times travel as free strings here. A value like 6:00 is accepted by this class and
    /// refused later by the hh:mm check in PeriodRuleDomain.
    /// </summary>
    public string? Zuschl1Von { get; set; }
    public string? Zuschl1Bis { get; set; }
    public string? Zuschl1bVon { get; set; }
    public string? Zuschl1bBis { get; set; }
    public string? Zuschl2Von { get; set; }
    public string? Zuschl2Bis { get; set; }
    public int? Zuschl1Pz { get; set; }
    public string? Zuschl1Wagetype { get; set; }
    public int? Zuschl1bPz { get; set; }
    public string? Zuschl1bWagetype { get; set; }
    public int? Zuschl2Pz { get; set; }
    public string? Zuschl2Wagetype { get; set; }
    /// <summary>
    /// Audit fields exist here and on PeriodRuleDB but not on PeriodRuleDomain, so whatever a
    /// caller sends in them is not checked by domain validation.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }
    public string? CreatedUser { get; set; }
    public DateTime? ModifiedTimestamp { get; set; }
    public string? ModifiedUser { get; set; }
}
