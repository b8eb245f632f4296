/*
 * The public shape of a period rule, mirroring the domain fields and adding the four audit fields.
 * The Range attributes on the Beg/End and tolerance fields are checked only when DataAnnotations
 * validation runs on the object. No length limits are declared here; the 20- and 30-character
 * limits on id and description are checked by PeriodRuleDomain.Validate.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PeriodRule;

public class PeriodRuleDto
{
    /// <summary>
    /// required makes initializers set the id, but no attribute here rejects an empty or over-long
    /// value.
    /// </summary>
    public required string StdRglId { get; set; }

    public string? Bez { get; set; }

    public int? Color { get; set; }

    public string? BitmapId { get; set; }

    /// <summary>
    /// For a short property the upper bound int.MaxValue can never be reached, because short tops
    /// out at 32767, so this rule only rejects negatives. For example, -1 fails while 0 and 32767
    /// pass. A null value passes, since RangeAttribute treats null as valid.
    /// </summary>
    [Range(0, int.MaxValue)]
    public short? BegVorKernzt { get; set; }

    [Range(0, int.MaxValue)]
    public short? BegWaehKernzt { get; set; }

    [Range(0, int.MaxValue)]
    public short? BegNachRundung { get; set; }

    [Range(0, int.MaxValue)]
    public short? EndWaehKernzt { get; set; }

    [Range(0, int.MaxValue)]
    public short? EndNachKernzt { get; set; }

    [Range(0, int.MaxValue)]
    public short? EndNachGltzt { get; set; }

    [Range(0, int.MaxValue)]
    public short? TolztBeg { get; set; }

    [Range(0, int.MaxValue)]
    public decimal? TolztEnde { get; set; }

    /// <summary>
    /// Urlstd has no Range attribute, unlike TolztEnde above, so a negative value reaches the
    /// domain, whose Validate does not check it either.
    /// </summary>
    public decimal? Urlstd { get; set; }

    /// <summary>
    /// Flags are plain bool, so a value that is never set reads as false.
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
    /// Audit fields exist on the DTO and the entity but not on PeriodRuleDomain, so they cannot
    /// pass through the domain type. They are nullable and carry no validation.
    /// </summary>
    public DateTime? CreatedTimestamp { get; set; }

    public string? CreatedUser { get; set; }

    public DateTime? ModifiedTimestamp { get; set; }

    public string? ModifiedUser { get; set; }
}
