/*
 * Maps one row of the BEAS_STUNDENREGEL table to a flat entity through data annotations. Table
 * names the table, Column names each column, Key marks the primary key and StringLength caps text
 * widths. Every property is nullable, so a row with empty columns loads as nulls rather than
 * failing. PeriodRuleDomain and PeriodRuleDto reuse the same property names. Four flag columns are
 * stored here as short or int, while those two types hold them as bool. The class has no behaviour
 * of its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;

namespace BeasBusiness.Models.PeriodRule;

/// <summary>
/// The arguments of PermissionResource and Auditable are literal strings passed as written. Table
/// fixes the physical name used for every query on this entity.
/// </summary>
[PermissionResource("period-rules", Category = "Master Data", Module = "Attendance")]
[Table("BEAS_STUNDENREGEL")]
[Auditable("PeriodRule", Category = "Attendance")]
internal class PeriodRuleDB
{
    /// <summary>
    /// StringLength(20) on the key matches the 20-character limit that PeriodRuleDomain.Validate
    /// checks, so an id accepted there fits this column.
    /// </summary>
    [Key, Column("STDRGL_ID"), StringLength(20)]
    public string? StdRglId { get; set; }

    [Column("BEZ"), StringLength(30)]
    public string? Bez { get; set; }

    /// <summary>
    /// Color, HolidayWorkDay and Locked use mixed-case column names while most others are upper
    /// case. The Column text is used as written, so keep its spelling and case when editing.
    /// </summary>
    [Column("Color")]
    public int? Color { get; set; }

    [Column("BITMAP_ID"), StringLength(50)]
    public string? BitmapId { get; set; }

    /// <summary>
    /// The Beg/End columns and TolztBeg are short, so each holds -32768 to 32767. TolztEnde is
    /// decimal, so the two tolerance columns differ in type and range.
    /// </summary>
    [Column("BEGVORKERNZT")]
    public short? BegVorKernzt { get; set; }

    [Column("BEGWAEHKERNZT")]
    public short? BegWaehKernzt { get; set; }

    [Column("BEGNACHRUNDUNG")]
    public short? BegNachRundung { get; set; }

    [Column("ENDWAEHKERNZT")]
    public short? EndWaehKernzt { get; set; }

    [Column("ENDNACHKERNZT")]
    public short? EndNachKernzt { get; set; }

    [Column("ENDNACHGLTZT")]
    public short? EndNachGltzt { get; set; }

    [Column("TOLZTBEG")]
    public short? TolztBeg { get; set; }

    [Column("TOLZTENDE")]
    public decimal? TolztEnde { get; set; }

    [Column("URLSTD")]
    public decimal? Urlstd { get; set; }

    /// <summary>
    /// Sperren and PauseStmp are short here and HolidayWorkDay and Locked are int, yet all four are
    /// bool in the domain and DTO. When mapping, a null or any stored number has to be turned into
    /// true or false, and back again on save.
    /// </summary>
    [Column("SPERREN")]
    public short? Sperren { get; set; }

    [Column("PAUSE_STMP")]
    public short? PauseStmp { get; set; }

    [Column("HolidayWorkDay")]
    public int? HolidayWorkDay { get; set; }

    /// <summary>
    /// The Gleitzeit columns come in two sets, each a decimal value with a short Pc column and a
    /// Wagetype column of up to 20 characters. An Overloud Wagetype and Pc pair follows them.
    /// </summary>
    [Column("GLEITZEITGRENZE")]
    public decimal? GleitzeitGrenze { get; set; }

    [Column("GLEITZEITGRENZE2")]
    public decimal? GleitzeitGrenze2 { get; set; }

    [Column("GLEITZEITGRENZE_PC")]
    public short? GleitzeitGrenzePc { get; set; }

    [Column("GLEITZEITGRENZE2_PC")]
    public short? GleitzeitGrenze2Pc { get; set; }

    [Column("GLEITZEITGRENZE_WAGETYPE"), StringLength(20)]
    public string? GleitzeitGrenzeWagetype { get; set; }

    [Column("GLEITZEITGRENZE2_WAGETYPE"), StringLength(20)]
    public string? GleitzeitGrenze2Wagetype { get; set; }

    [Column("OVERLOUD_WAGETYPE"), StringLength(20)]
    public string? OverloudWagetype { get; set; }

    [Column("OVERLOUD_PC")]
    public short? OverloudPc { get; set; }

    /// <summary>
    /// From here the same three columns repeat: Ab (decimal), Zuschlag (short) and Wagetype (up to
    /// 20 characters). They repeat for levels 1 to 3 under four prefixes (none, Sa, So and Week),
    /// giving 36 properties on one naming pattern. Each level has all three columns.
    /// </summary>
    [Column("UBERSTD1_AB")]
    public decimal? Uberstd1Ab { get; set; }

    [Column("UBERSTD1_ZUSCHLAG")]
    public short? Uberstd1Zuschlag { get; set; }

    [Column("UBERSTD1_WAGETYPE"), StringLength(20)]
    public string? Uberstd1Wagetype { get; set; }

    [Column("UBERSTD2_AB")]
    public decimal? Uberstd2Ab { get; set; }

    [Column("UBERSTD2_ZUSCHLAG")]
    public short? Uberstd2Zuschlag { get; set; }

    [Column("UBERSTD2_WAGETYPE"), StringLength(20)]
    public string? Uberstd2Wagetype { get; set; }

    [Column("UBERSTD3_AB")]
    public decimal? Uberstd3Ab { get; set; }

    [Column("UBERSTD3_ZUSCHLAG")]
    public short? Uberstd3Zuschlag { get; set; }

    [Column("UBERSTD3_WAGETYPE"), StringLength(20)]
    public string? Uberstd3Wagetype { get; set; }

    [Column("SA_UBERSTD1_AB")]
    public decimal? SaUberstd1Ab { get; set; }

    [Column("SA_UBERSTD1_ZUSCHLAG")]
    public short? SaUberstd1Zuschlag { get; set; }

    [Column("SA_UBERSTD1_WAGETYPE"), StringLength(20)]
    public string? SaUberstd1Wagetype { get; set; }

    [Column("SA_UBERSTD2_AB")]
    public decimal? SaUberstd2Ab { get; set; }

    [Column("SA_UBERSTD2_ZUSCHLAG")]
    public short? SaUberstd2Zuschlag { get; set; }

    [Column("SA_UBERSTD2_WAGETYPE"), StringLength(20)]
    public string? SaUberstd2Wagetype { get; set; }

    [Column("SA_UBERSTD3_AB")]
    public decimal? SaUberstd3Ab { get; set; }

    [Column("SA_UBERSTD3_ZUSCHLAG")]
    public short? SaUberstd3Zuschlag { get; set; }

    [Column("SA_UBERSTD3_WAGETYPE"), StringLength(20)]
    public string? SaUberstd3Wagetype { get; set; }

    [Column("SO_UBERSTD1_AB")]
    public decimal? SoUberstd1Ab { get; set; }

    [Column("SO_UBERSTD1_ZUSCHLAG")]
    public short? SoUberstd1Zuschlag { get; set; }

    [Column("SO_UBERSTD1_WAGETYPE"), StringLength(20)]
    public string? SoUberstd1Wagetype { get; set; }

    [Column("SO_UBERSTD2_AB")]
    public decimal? SoUberstd2Ab { get; set; }

    [Column("SO_UBERSTD2_ZUSCHLAG")]
    public short? SoUberstd2Zuschlag { get; set; }

    [Column("SO_UBERSTD2_WAGETYPE"), StringLength(20)]
    public string? SoUberstd2Wagetype { get; set; }

    [Column("SO_UBERSTD3_AB")]
    public decimal? SoUberstd3Ab { get; set; }

    [Column("SO_UBERSTD3_ZUSCHLAG")]
    public short? SoUberstd3Zuschlag { get; set; }

    [Column("SO_UBERSTD3_WAGETYPE"), StringLength(20)]
    public string? SoUberstd3Wagetype { get; set; }

    [Column("WEEK_UBER1_AB")]
    public decimal? WeekUber1Ab { get; set; }

    [Column("WEEK_UBER1_ZUSCHLAG")]
    public short? WeekUber1Zuschlag { get; set; }

    [Column("WEEK_UBER1_WAGETYPE"), StringLength(20)]
    public string? WeekUber1Wagetype { get; set; }

    [Column("WEEK_UBER2_AB")]
    public decimal? WeekUber2Ab { get; set; }

    [Column("WEEK_UBER2_ZUSCHLAG")]
    public short? WeekUber2Zuschlag { get; set; }

    [Column("WEEK_UBER2_WAGETYPE"), StringLength(20)]
    public string? WeekUber2Wagetype { get; set; }

    [Column("WEEK_UBER3_AB")]
    public decimal? WeekUber3Ab { get; set; }

    [Column("WEEK_UBER3_ZUSCHLAG")]
    public short? WeekUber3Zuschlag { get; set; }

    [Column("WEEK_UBER3_WAGETYPE"), StringLength(20)]
    public string? WeekUber3Wagetype { get; set; }

    /// <summary>
    /// The Von/Bis columns are strings of at most 5 characters, not time types, so this entity
    /// accepts any text of that length.
    /// </summary>
    [Column("ZUSCHL1_VON"), StringLength(5)]
    public string? Zuschl1Von { get; set; }

    [Column("ZUSCHL1_BIS"), StringLength(5)]
    public string? Zuschl1Bis { get; set; }

    [Column("ZUSCHL1B_VON"), StringLength(5)]
    public string? Zuschl1bVon { get; set; }

    [Column("ZUSCHL1B_BIS"), StringLength(5)]
    public string? Zuschl1bBis { get; set; }

    [Column("ZUSCHL2_VON"), StringLength(5)]
    public string? Zuschl2Von { get; set; }

    [Column("ZUSCHL2_BIS"), StringLength(5)]
    public string? Zuschl2Bis { get; set; }

    /// <summary>
    /// Pz values are int, unlike the short Zuschlag columns above. Each Zuschl group (1, 1b and 2)
    /// has its own Pz and Wagetype pair.
    /// </summary>
    [Column("ZUSCHL1_PZ")]
    public int? Zuschl1Pz { get; set; }

    /// <summary>
    /// This column name ends in lower-case wagetype, unlike the ZUSCHL1B and ZUSCHL2 columns. The
    /// Column text is passed exactly as written.
    /// </summary>
    [Column("ZUSCHL1_wagetype"), StringLength(20)]
    public string? Zuschl1Wagetype { get; set; }

    [Column("ZUSCHL1B_PZ")]
    public int? Zuschl1bPz { get; set; }

    [Column("ZUSCHL1B_WAGETYPE"), StringLength(20)]
    public string? Zuschl1bWagetype { get; set; }

    [Column("ZUSCHL2_PZ")]
    public int? Zuschl2Pz { get; set; }

    [Column("ZUSCHL2_WAGETYPE"), StringLength(20)]
    public string? Zuschl2Wagetype { get; set; }

    [Column("Locked")]
    public int? Locked { get; set; }

    /// <summary>
    /// The four audit columns hold the creation and last-change timestamp and user; ERF maps to
    /// Created and AND to Modified. User names are capped at 25 characters, and nothing in this
    /// class sets these values.
    /// </summary>
    [Column("ERFTSTAMP")]
    public DateTime? CreatedTimestamp { get; set; }

    [Column("ERFUSER"), StringLength(25)]
    public string? CreatedUser { get; set; }

    [Column("ANDTSTAMP")]
    public DateTime? ModifiedTimestamp { get; set; }

    [Column("ANDUSER"), StringLength(25)]
    public string? ModifiedUser { get; set; }
}
