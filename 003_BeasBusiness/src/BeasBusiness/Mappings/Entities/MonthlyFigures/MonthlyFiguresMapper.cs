/*
 * Converts monthly figures between three shapes. A DB row plus five separately supplied strings
 * becomes a DTO; a DTO becomes a domain object; and a domain object's values are written back onto
 * an existing row. Optional text goes through Trimmed, which turns blank text into null. Unlike
 * the other mappers in this folder, these are ordinary methods, not expression trees, so they run
 * as .NET code on values the caller already holds.
 */
using BeasBusiness.Models.MonthlyFigures;

namespace BeasBusiness.Mappings.Entities.MonthlyFigures;

internal static partial class MonthlyFiguresMapper
{
    /// <summary>
    /// Returns null for null, empty or whitespace-only input and the trimmed text otherwise; for
    /// example "  x " becomes "x" and "   " becomes null.
    /// </summary>
    private static string? Trimmed(string? value)
        => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>
    /// Name1 to Name3, PersgrpId and KststId come from the parameters rather than the row and are
    /// passed through Trimmed. UrlGesamt is computed, not read: UrlRest and UrlZuschlag are added
    /// with null counted as zero, so 2.5 and null give 2.5, and both null give 0. Info and
    /// LockedFrom are normalised the same way as the parameters.
    /// </summary>
    public static MonthlyFiguresDto ToDto(MonthlyFiguresDB db, string? name1, string? name2, string? name3, string? persgrpId, string? kststId)
        => new()
        {
            PersId = db.PersId.Trim(),
            Jahr = db.Jahr,
            Monat = db.Monat,
            Name1 = Trimmed(name1),
            Name2 = Trimmed(name2),
            Name3 = Trimmed(name3),
            PersgrpId = Trimmed(persgrpId),
            KststId = Trimmed(kststId),
            UrlTg = db.UrlTg,
            UrlStd = db.UrlStd,
            UrlRest = db.UrlRest,
            UrlZuschlag = db.UrlZuschlag,
            UrlGesamt = (db.UrlRest ?? 0m) + (db.UrlZuschlag ?? 0m),
            KrTg = db.KrTg,
            KrStd = db.KrStd,
            SchuleTg = db.SchuleTg,
            SchuleStd = db.SchuleStd,
            SollTg = db.SollTg,
            SollStd = db.SollStd,
            IstTg = db.IstTg,
            IstStd = db.IstStd,
            IstDiff = db.IstDiff,
            KontoNeu = db.KontoNeu,
            KontoRest = db.KontoRest,
            KontoUeber = db.KontoUeber,
            KontoAuszahlung = db.KontoAuszahlung,
            Konto2Neu = db.Konto2Neu,
            Konto2Rest = db.Konto2Rest,
            Konto2Ueber = db.Konto2Ueber,
            SchichtStd = db.SchichtStd,
            NormalStd = db.NormalStd,
            HalbStd = db.HalbStd,
            FeiertagStd = db.FeiertagStd,
            FeiertagTag = db.FeiertagTag,
            SamstagStd = db.SamstagStd,
            SonntagStd = db.SonntagStd,
            SpaetzuschlagStd = db.SpaetzuschlagStd,
            NachtarbeitStd = db.NachtarbeitStd,
            Nachtarbeit2Std = db.Nachtarbeit2Std,
            Uberstd1Ab = db.Uberstd1Ab,
            Uberstd2Ab = db.Uberstd2Ab,
            Uberstd3Ab = db.Uberstd3Ab,
            SaUberstd1Ab = db.SaUberstd1Ab,
            SaUberstd2Ab = db.SaUberstd2Ab,
            SaUberstd3Ab = db.SaUberstd3Ab,
            SoUberstd1Ab = db.SoUberstd1Ab,
            SoUberstd2Ab = db.SoUberstd2Ab,
            SoUberstd3Ab = db.SoUberstd3Ab,
            Info = Trimmed(db.Info),
            Locked = db.Locked,
            LockedFrom = Trimmed(db.LockedFrom),
            LockedDate = db.LockedDate,
        };

    /// <summary>
    /// Copies PersId, Jahr, Monat and the numeric fields plus Info. The five extra strings, the
    /// computed UrlGesamt and the Locked fields are not carried over, so the domain object holds no
    /// derived total or lock state. A null PersId becomes an empty string, and Info is copied
    /// untrimmed here.
    /// </summary>
    public static MonthlyFiguresDomain FromDtoToDomain(MonthlyFiguresDto dto)
        => new()
        {
            PersId = dto.PersId?.Trim() ?? string.Empty,
            Jahr = dto.Jahr,
            Monat = dto.Monat,
            UrlTg = dto.UrlTg,
            UrlStd = dto.UrlStd,
            UrlRest = dto.UrlRest,
            UrlZuschlag = dto.UrlZuschlag,
            KrTg = dto.KrTg,
            KrStd = dto.KrStd,
            SchuleTg = dto.SchuleTg,
            SchuleStd = dto.SchuleStd,
            SollTg = dto.SollTg,
            SollStd = dto.SollStd,
            IstTg = dto.IstTg,
            IstStd = dto.IstStd,
            IstDiff = dto.IstDiff,
            KontoNeu = dto.KontoNeu,
            KontoRest = dto.KontoRest,
            KontoUeber = dto.KontoUeber,
            KontoAuszahlung = dto.KontoAuszahlung,
            Konto2Neu = dto.Konto2Neu,
            Konto2Rest = dto.Konto2Rest,
            Konto2Ueber = dto.Konto2Ueber,
            SchichtStd = dto.SchichtStd,
            NormalStd = dto.NormalStd,
            HalbStd = dto.HalbStd,
            FeiertagStd = dto.FeiertagStd,
            FeiertagTag = dto.FeiertagTag,
            SamstagStd = dto.SamstagStd,
            SonntagStd = dto.SonntagStd,
            SpaetzuschlagStd = dto.SpaetzuschlagStd,
            NachtarbeitStd = dto.NachtarbeitStd,
            Nachtarbeit2Std = dto.Nachtarbeit2Std,
            Uberstd1Ab = dto.Uberstd1Ab,
            Uberstd2Ab = dto.Uberstd2Ab,
            Uberstd3Ab = dto.Uberstd3Ab,
            SaUberstd1Ab = dto.SaUberstd1Ab,
            SaUberstd2Ab = dto.SaUberstd2Ab,
            SaUberstd3Ab = dto.SaUberstd3Ab,
            SoUberstd1Ab = dto.SoUberstd1Ab,
            SoUberstd2Ab = dto.SoUberstd2Ab,
            SoUberstd3Ab = dto.SoUberstd3Ab,
            Info = dto.Info,
        };

    /// <summary>
    /// Copies the editable value fields from a domain object onto a DB entity.
    /// </summary>
    public static void ApplyFields(MonthlyFiguresDomain domain, MonthlyFiguresDB db)
    {
        // Only value fields are written. The row's PersId, Jahr, Monat and lock fields are left
        // untouched, so the target row keeps its own key and lock state.
        db.UrlTg = domain.UrlTg;
        db.UrlStd = domain.UrlStd;
        db.UrlRest = domain.UrlRest;
        db.UrlZuschlag = domain.UrlZuschlag;
        db.KrTg = domain.KrTg;
        db.KrStd = domain.KrStd;
        db.SchuleTg = domain.SchuleTg;
        db.SchuleStd = domain.SchuleStd;
        db.SollTg = domain.SollTg;
        db.SollStd = domain.SollStd;
        db.IstTg = domain.IstTg;
        db.IstStd = domain.IstStd;
        db.IstDiff = domain.IstDiff;
        // The Konto and Konto2 groups are copied field by field. A field added to the domain must
        // also be added here, or edits to it are not written to the row.
        db.KontoNeu = domain.KontoNeu;
        db.KontoRest = domain.KontoRest;
        db.KontoUeber = domain.KontoUeber;
        db.KontoAuszahlung = domain.KontoAuszahlung;
        db.Konto2Neu = domain.Konto2Neu;
        db.Konto2Rest = domain.Konto2Rest;
        db.Konto2Ueber = domain.Konto2Ueber;
        db.SchichtStd = domain.SchichtStd;
        db.NormalStd = domain.NormalStd;
        db.HalbStd = domain.HalbStd;
        db.FeiertagStd = domain.FeiertagStd;
        db.FeiertagTag = domain.FeiertagTag;
        db.SamstagStd = domain.SamstagStd;
        db.SonntagStd = domain.SonntagStd;
        db.SpaetzuschlagStd = domain.SpaetzuschlagStd;
        db.NachtarbeitStd = domain.NachtarbeitStd;
        db.Nachtarbeit2Std = domain.Nachtarbeit2Std;
        // The Uberstd, SaUberstd and SoUberstd groups each have three numbered fields, copied one
        // to one.
        db.Uberstd1Ab = domain.Uberstd1Ab;
        db.Uberstd2Ab = domain.Uberstd2Ab;
        db.Uberstd3Ab = domain.Uberstd3Ab;
        db.SaUberstd1Ab = domain.SaUberstd1Ab;
        db.SaUberstd2Ab = domain.SaUberstd2Ab;
        db.SaUberstd3Ab = domain.SaUberstd3Ab;
        db.SoUberstd1Ab = domain.SoUberstd1Ab;
        db.SoUberstd2Ab = domain.SoUberstd2Ab;
        db.SoUberstd3Ab = domain.SoUberstd3Ab;
        // Info is normalised here rather than in FromDtoToDomain. Blank text therefore clears the
        // column to null, and padded text is stored trimmed.
        db.Info = Trimmed(domain.Info);
    }
}
