/*
 * Maps one row of the BEAS_PERS_MONAT table for Entity Framework Core, holding per-person monthly
 * figures as nullable decimals plus a lock marker and creation and modification stamps. The class
 * has no logic. The attributes on the class decide how rows are keyed, audited and covered by
 * permissions, and each property is tied to its database column through its Column attribute.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.MonthlyFigures
{
    /// <summary>
    /// The composite key on PersId, Jahr and Monat allows at most one row per person per year and
    /// month, so inserting a second row with the same three values fails on the key. Auditable
    /// files changes under the Attendance category, and NoPermissionResource records that this
    /// table has no separate permission resource.
    /// </summary>
    [Table("BEAS_PERS_MONAT")]
    [PrimaryKey(nameof(PersId), nameof(Jahr), nameof(Monat))]
    [Auditable("MonthlyFigures", Category = "Attendance")]
    [NoPermissionResource("Covered by 'personnel'")]
    internal class MonthlyFiguresDB
    {
        /// <summary>
        /// Key column, capped at 20 characters, the same width as LockedFrom.
        /// </summary>
        [Column("PERS_ID"), StringLength(20)] public string? PersId { get; set; }
        [Column("JAHR")] public int Jahr { get; set; }
        /// <summary>
        /// Nothing in this class limits Jahr or Monat to a range of values.
        /// </summary>
        [Column("MONAT")] public int Monat { get; set; }

        /// <summary>
        /// Every figure from here on is a nullable decimal, so a missing value stays null and is
        /// distinct from a stored zero; code that adds these up must decide how to treat null.
        /// </summary>
        [Column("URL_TG")] public decimal? UrlTg { get; set; }
        [Column("URL_STD")] public decimal? UrlStd { get; set; }
        [Column("URL_REST")] public decimal? UrlRest { get; set; }
        [Column("URL_ZUSCHLAG")] public decimal? UrlZuschlag { get; set; }

        [Column("KR_TG")] public decimal? KrTg { get; set; }
        [Column("KR_STD")] public decimal? KrStd { get; set; }

        [Column("SCHULE_TG")] public decimal? SchuleTg { get; set; }
        [Column("SCHULE_STD")] public decimal? SchuleStd { get; set; }

        [Column("SOLL_TG")] public decimal? SollTg { get; set; }
        [Column("SOLL_STD")] public decimal? SollStd { get; set; }

        [Column("IST_TG")] public decimal? IstTg { get; set; }
        [Column("IST_STD")] public decimal? IstStd { get; set; }
        [Column("IST_DIFF")] public decimal? IstDiff { get; set; }

        [Column("KONTO_NEU")] public decimal? KontoNeu { get; set; }
        [Column("KONTO_REST")] public decimal? KontoRest { get; set; }
        [Column("KONTO_UEBER")] public decimal? KontoUeber { get; set; }
        [Column("KONTO_AUSZAHLUNG")] public decimal? KontoAuszahlung { get; set; }

        [Column("KONTO2_NEU")] public decimal? Konto2Neu { get; set; }
        [Column("KONTO2_REST")] public decimal? Konto2Rest { get; set; }
        [Column("KONTO2_UEBER")] public decimal? Konto2Ueber { get; set; }

        [Column("SCHICHT_STD")] public decimal? SchichtStd { get; set; }
        [Column("NORMAL_STD")] public decimal? NormalStd { get; set; }
        [Column("HALB_STD")] public decimal? HalbStd { get; set; }
        [Column("FEIERTAG_STD")] public decimal? FeiertagStd { get; set; }
        [Column("FEIERTAG_TAG")] public decimal? FeiertagTag { get; set; }
        [Column("SAMSTAG_STD")] public decimal? SamstagStd { get; set; }
        [Column("SONNTAG_STD")] public decimal? SonntagStd { get; set; }
        [Column("SPAETZUSCHLAG_STD")] public decimal? SpaetzuschlagStd { get; set; }
        [Column("NACHTARBEIT_STD")] public decimal? NachtarbeitStd { get; set; }
        [Column("NACHTARBEIT2_STD")] public decimal? Nachtarbeit2Std { get; set; }

        [Column("UBERSTD1_AB")] public decimal? Uberstd1Ab { get; set; }
        [Column("UBERSTD2_AB")] public decimal? Uberstd2Ab { get; set; }
        [Column("UBERSTD3_AB")] public decimal? Uberstd3Ab { get; set; }

        [Column("SA_UBERSTD1_AB")] public decimal? SaUberstd1Ab { get; set; }
        [Column("SA_UBERSTD2_AB")] public decimal? SaUberstd2Ab { get; set; }
        [Column("SA_UBERSTD3_AB")] public decimal? SaUberstd3Ab { get; set; }

        [Column("SO_UBERSTD1_AB")] public decimal? SoUberstd1Ab { get; set; }
        [Column("SO_UBERSTD2_AB")] public decimal? SoUberstd2Ab { get; set; }
        [Column("SO_UBERSTD3_AB")] public decimal? SoUberstd3Ab { get; set; }

        [Column("INFO"), StringLength(255)] public string? Info { get; set; }

        /// <summary>
        /// Locked is stored as a nullable int rather than a bool, and its column name keeps this
        /// exact casing; LockedFrom and LockedDate sit beside it in the same row.
        /// </summary>
        [Column("Locked")] public int? Locked { get; set; }
        [Column("LOCKED_FROM"), StringLength(20)] public string? LockedFrom { get; set; }
        [Column("LOCKED_DATE")] public DateTime? LockedDate { get; set; }

        /// <summary>
        /// The stamp columns ERFTSTAMP, ERFUSER, ANDTSTAMP and ANDUSER are exposed under English
        /// property names, and the user columns take up to 25 characters, wider than PersId.
        /// </summary>
        [Column("ERFTSTAMP")] public DateTime? CreatedTimestamp { get; set; }
        [Column("ERFUSER"), StringLength(25)] public string? CreatedUser { get; set; }
        [Column("ANDTSTAMP")] public DateTime? ModifiedTimestamp { get; set; }
        [Column("ANDUSER"), StringLength(25)] public string? ModifiedUser { get; set; }
    }
}
