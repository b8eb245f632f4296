/*
 * Carries one person's figures for one Jahr and Monat and repeats every figure of the table
 * entity. It adds Name1 to Name3, PersgrpId, KststId and UrlGesamt, which have no column in that
 * entity, so they stay null unless whatever builds the DTO sets them.
 */
namespace BeasBusiness.Models.MonthlyFigures;

public class MonthlyFiguresDto
{
    /// <summary>
    /// Required, so an object initializer must set PersId, while Jahr and Monat fall back to 0 when
    /// left out.
    /// </summary>
    public required string PersId { get; set; }
    public int Jahr { get; set; }
    public int Monat { get; set; }

    public string? Name1 { get; set; }
    public string? Name2 { get; set; }
    public string? Name3 { get; set; }
    public string? PersgrpId { get; set; }
    public string? KststId { get; set; }

    public decimal? UrlTg { get; set; }
    public decimal? UrlStd { get; set; }
    public decimal? UrlRest { get; set; }
    public decimal? UrlZuschlag { get; set; }
    public decimal? UrlGesamt { get; set; }
    public decimal? KrTg { get; set; }
    public decimal? KrStd { get; set; }
    public decimal? SchuleTg { get; set; }
    public decimal? SchuleStd { get; set; }
    public decimal? SollTg { get; set; }
    public decimal? SollStd { get; set; }
    public decimal? IstTg { get; set; }
    public decimal? IstStd { get; set; }
    public decimal? IstDiff { get; set; }
    public decimal? KontoNeu { get; set; }
    public decimal? KontoRest { get; set; }
    public decimal? KontoUeber { get; set; }
    public decimal? KontoAuszahlung { get; set; }
    public decimal? Konto2Neu { get; set; }
    public decimal? Konto2Rest { get; set; }
    public decimal? Konto2Ueber { get; set; }

    public decimal? SchichtStd { get; set; }
    public decimal? NormalStd { get; set; }
    public decimal? HalbStd { get; set; }
    public decimal? FeiertagStd { get; set; }
    public decimal? FeiertagTag { get; set; }
    public decimal? SamstagStd { get; set; }
    public decimal? SonntagStd { get; set; }
    public decimal? SpaetzuschlagStd { get; set; }
    public decimal? NachtarbeitStd { get; set; }
    public decimal? Nachtarbeit2Std { get; set; }

    /// <summary>
    /// The three overtime groups mirror the entity's columns one to one. As with every figure here,
    /// null means no value was supplied rather than zero.
    /// </summary>
    public decimal? Uberstd1Ab { get; set; }
    public decimal? Uberstd2Ab { get; set; }
    public decimal? Uberstd3Ab { get; set; }

    public decimal? SaUberstd1Ab { get; set; }
    public decimal? SaUberstd2Ab { get; set; }
    public decimal? SaUberstd3Ab { get; set; }

    public decimal? SoUberstd1Ab { get; set; }
    public decimal? SoUberstd2Ab { get; set; }
    public decimal? SoUberstd3Ab { get; set; }

    public string? Info { get; set; }
    /// <summary>
    /// The lock fields are copied as plain values; the DTO enforces no link between Locked,
    /// LockedFrom and LockedDate.
    /// </summary>
    public int? Locked { get; set; }
    public string? LockedFrom { get; set; }
    public DateTime? LockedDate { get; set; }
}
