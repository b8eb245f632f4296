/*
 * Holds a period rule between the database entity and the DTO, with the same field names but the
 * four flag fields as bool and no audit fields. Validate is its one method. It checks the id and
 * description, gathers every failure before throwing, and changes nothing, so callers run it after
 * setting the fields and before saving.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.PeriodRule;

internal class PeriodRuleDomain
{
    /// <summary>
    /// required forces object initializers to set the id, but it can still be empty or whitespace,
    /// which Validate rejects.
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
    /// Non-nullable bools default to false, so an unset flag and a stored false look the same here.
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
    /// Checks only StdRglId and Bez; the numeric, time-string and wage type fields are not checked.
    /// For example, an id of "   " with a 31-character Bez gives two messages, joined as "Period
    /// rule is required. Description must not exceed 30 characters."
    /// </summary>
    public void Validate()
    {
        var errors = new List<string>();

        if (string.IsNullOrWhiteSpace(StdRglId))
        {
            errors.Add("Period rule is required.");
        }

        // required does not stop null from being assigned, so this guard keeps the length check
        // from throwing on a null id, which the previous check has already recorded. Length counts
        // the untrimmed string, so 21 characters that include spaces still fail.
        if (StdRglId != null && StdRglId.Length > 20)
        {
            errors.Add("Period rule must not exceed 20 characters.");
        }

        if (Bez != null && Bez.Length > 30)
        {
            errors.Add("Description must not exceed 30 characters.");
        }

        // Throwing once with all messages joined by spaces reports every problem together. An
        // object with no errors returns normally.
        if (errors.Count > 0)
        {
            throw new ValidationException(string.Join(" ", errors));
        }
    }
}
