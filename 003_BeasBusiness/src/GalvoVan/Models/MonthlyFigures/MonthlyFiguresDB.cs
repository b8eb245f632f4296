/*
 * Maps one row of BEAS_PERS_MONAT per PersId, Jahr and Monat to an EF Core entity of figures. It
 * is flagged as not audited and carries no permission resource of its own. Apart from the three
 * key columns and the lock fields, every figure is a nullable decimal. A database null therefore
 * arrives as null rather than 0, and callers must decide how to treat it.
 */
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace BeasBusiness.Models.MonthlyFigures;

[Table("BEAS_PERS_MONAT")]
[PrimaryKey(nameof(PersId), nameof(Jahr), nameof(Monat))]
[NotAuditable("Read-only projection — monthly quota figures, no web CUD")]
[NoPermissionResource("Covered by 'personnel'")]
internal class MonthlyFiguresDB
{
    /// <summary>
    /// Initialised with null! only to satisfy nullable checks; EF Core assigns the real value when
    /// it loads a row, and the column accepts up to 20 characters.
    /// </summary>
    [Column("PERS_ID")]
    [StringLength(20)]
    public string PersId { get; set; } = null!;

    /// <summary>
    /// Jahr and Monat are plain ints, so together with PersId they must be unique per row; an unset
    /// instance holds 0 for both.
    /// </summary>
    [Column("JAHR")]
    public int Jahr { get; set; }

    [Column("MONAT")]
    public int Monat { get; set; }

    /// <summary>
    /// The figure columns from here down to SoUberstd3Ab carry no precision or range attribute in
    /// this class.
    /// </summary>
    [Column("URL_TG")]
    public decimal? UrlTg { get; set; }

    [Column("URL_STD")]
    public decimal? UrlStd { get; set; }

    [Column("URL_REST")]
    public decimal? UrlRest { get; set; }

    [Column("URL_ZUSCHLAG")]
    public decimal? UrlZuschlag { get; set; }

    [Column("KR_TG")]
    public decimal? KrTg { get; set; }

    [Column("KR_STD")]
    public decimal? KrStd { get; set; }

    [Column("SCHULE_TG")]
    public decimal? SchuleTg { get; set; }

    [Column("SCHULE_STD")]
    public decimal? SchuleStd { get; set; }

    [Column("SOLL_TG")]
    public decimal? SollTg { get; set; }

    [Column("SOLL_STD")]
    public decimal? SollStd { get; set; }

    [Column("IST_TG")]
    public decimal? IstTg { get; set; }

    [Column("IST_STD")]
    public decimal? IstStd { get; set; }

    [Column("IST_DIFF")]
    public decimal? IstDiff { get; set; }

    [Column("KONTO_NEU")]
    public decimal? KontoNeu { get; set; }

    [Column("KONTO_REST")]
    public decimal? KontoRest { get; set; }

    [Column("KONTO_UEBER")]
    public decimal? KontoUeber { get; set; }

    [Column("KONTO_AUSZAHLUNG")]
    public decimal? KontoAuszahlung { get; set; }

    [Column("KONTO2_NEU")]
    public decimal? Konto2Neu { get; set; }

    [Column("KONTO2_REST")]
    public decimal? Konto2Rest { get; set; }

    [Column("KONTO2_UEBER")]
    public decimal? Konto2Ueber { get; set; }

    [Column("SCHICHT_STD")]
    public decimal? SchichtStd { get; set; }

    [Column("NORMAL_STD")]
    public decimal? NormalStd { get; set; }

    [Column("HALB_STD")]
    public decimal? HalbStd { get; set; }

    [Column("FEIERTAG_STD")]
    public decimal? FeiertagStd { get; set; }

    [Column("FEIERTAG_TAG")]
    public decimal? FeiertagTag { get; set; }

    [Column("SAMSTAG_STD")]
    public decimal? SamstagStd { get; set; }

    [Column("SONNTAG_STD")]
    public decimal? SonntagStd { get; set; }

    [Column("SPAETZUSCHLAG_STD")]
    public decimal? SpaetzuschlagStd { get; set; }

    [Column("NACHTARBEIT_STD")]
    public decimal? NachtarbeitStd { get; set; }

    [Column("NACHTARBEIT2_STD")]
    public decimal? Nachtarbeit2Std { get; set; }

    [Column("UBERSTD1_AB")]
    public decimal? Uberstd1Ab { get; set; }

    [Column("UBERSTD2_AB")]
    public decimal? Uberstd2Ab { get; set; }

    [Column("UBERSTD3_AB")]
    public decimal? Uberstd3Ab { get; set; }

    [Column("SA_UBERSTD1_AB")]
    public decimal? SaUberstd1Ab { get; set; }

    [Column("SA_UBERSTD2_AB")]
    public decimal? SaUberstd2Ab { get; set; }

    [Column("SA_UBERSTD3_AB")]
    public decimal? SaUberstd3Ab { get; set; }

    [Column("SO_UBERSTD1_AB")]
    public decimal? SoUberstd1Ab { get; set; }

    [Column("SO_UBERSTD2_AB")]
    public decimal? SoUberstd2Ab { get; set; }

    [Column("SO_UBERSTD3_AB")]
    public decimal? SoUberstd3Ab { get; set; }

    [Column("INFO")]
    [StringLength(255)]
    public string? Info { get; set; }

    /// <summary>
    /// The lock state is spread over three nullable columns: an integer flag, a LockedFrom text of
    /// up to 20 characters, and a LockedDate. Nothing in this class ties them together, so each may
    /// be null independently.
    /// </summary>
    [Column("Locked")]
    public int? Locked { get; set; }

    [Column("LOCKED_FROM")]
    [StringLength(20)]
    public string? LockedFrom { get; set; }

    [Column("LOCKED_DATE")]
    public DateTime? LockedDate { get; set; }
}
