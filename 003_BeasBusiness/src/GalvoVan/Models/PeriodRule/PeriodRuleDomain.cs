/*
 * Holds a period rule in its business form and checks it before use. Validate gathers every broken
 * rule on the identifier, the description length and the six band times, then throws one
 * ValidationException listing them all. The fields mirror PeriodRuleDB and PeriodRuleDto, except
 * that the four flags are bool and the audit fields are absent. Setting properties checks nothing;
 * only an explicit call to Validate does.
 */
using System.Text.RegularExpressions;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Models.Validation;

namespace BeasBusiness.Models.PeriodRule;

internal class PeriodRuleDomain
{
    /// <summary>
    /// Accepts only two-digit 24-hour times from 00:00 to 23:59. 07:30 and 23:59 match, while 7:30,
    /// 24:00 and 12:60 do not. Being static readonly, one compiled instance is shared by every call
    /// to Validate.
    /// </summary>
    private static readonly Regex BandTimePattern = new(@"^([01]\d|2[0-3]):[0-5]\d$");
    /// <summary>
    /// The required modifier only forces an object initializer to set this property; an empty or
    /// blank string still gets through until Validate.
    /// </summary>
    public required string StdRglId { get; set; }
    public string? Bez { get; set; }
    public int? Color { get; set; }
    public string? BitmapId { get; set; }
    public short? BegVorKernzt { get; set; }
    public short? BegWaehKernzt { get; set; }
    public short? BegNachRundung { get; set; }
    public short? EndWaehKernzt { get; set; }
    public short? EndNachKernzt { get; set; }
    public short? EndNachGltzt { get; set; }
    public short? TolztBeg { get; set; }
    public decimal? TolztEnde { get; set; }
    public decimal? Urlstd { get; set; }
    /// <summary>
    /// These four flags default to false, so a rule built without setting them has Sperren,
    /// PauseStmp, HolidayWorkDay and Locked all off.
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
    /// Runs every check before throwing, so the caller sees all problems at once rather than only
    /// the first. With no errors it returns without effect.
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(StdRglId)) errors.Add("Period rule is required.");
        // For a null id, ?.Length gives null and null > 20 is false, so this check adds nothing in
        // that case; the blank check above already reports it.
        if (StdRglId?.Length > 20) errors.Add("Period rule must not exceed 20 characters.");
        // The message text comes from BeasIdentifier, with a full stop appended to match the other
        // messages.
        if (!BeasIdentifier.IsValid(StdRglId)) errors.Add($"{BeasIdentifier.ErrorMessageFor("Period rule")}.");
        if (Bez?.Length > 30) errors.Add("Description must not exceed 30 characters.");
        // Blank band times are skipped, so a band may be left unset; every filled one must match
        // BandTimePattern. One message covers all six fields, so Zuschl1Von 6:00 together with
        // Zuschl2Bis 7:00 still yields a single error. Only the format is checked, so a band from
        // 22:00 to 06:00 passes.
        if (new[] { Zuschl1Von, Zuschl1Bis, Zuschl1bVon, Zuschl1bBis, Zuschl2Von, Zuschl2Bis }.Any(time => !string.IsNullOrWhiteSpace(time) && !BandTimePattern.IsMatch(time!))) errors.Add("Band times must be hh:mm.");

        // Messages are joined with single spaces. A valid id with a 31-character Bez and
        // Zuschl1Von 6:00 gives "Description must not exceed 30 characters. Band times must be
        // hh:mm."
        if (errors.Count > 0) throw new ValidationException(string.Join(" ", errors));
    }
}
