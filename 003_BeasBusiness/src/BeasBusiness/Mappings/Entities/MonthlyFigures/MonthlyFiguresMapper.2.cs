/*
 * Builds a monthly figures DTO in memory from an already loaded row plus five strings the caller
 * supplies separately, so the names, PersgrpId and KststId come from outside the row. Unlike the
 * expression-based mappers it is an ordinary method, run as code rather than handed over as an
 * expression tree. Optional text goes through Trimmed, most numeric fields are copied unchanged,
 * and UrlGesamt is derived as UrlRest plus UrlZuschlag with a missing part counted as zero: rest
 * null and surcharge 2.5 gives 2.5.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.MonthlyFigures;

namespace BeasBusiness.Mappings.Entities.MonthlyFigures
{
    internal static partial class MonthlyFiguresMapper
    {
        /// <summary>
        /// Turns null, empty or whitespace-only text into null and trims everything else, e.g. "
        /// AB " becomes "AB", so blank optional columns show up as absent rather than as padding;
        /// PersId is trimmed directly instead.
        /// </summary>
        private static string Trimmed(string value) =>
            string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        // GET — Personalabrechnung 
        public static MonthlyFiguresDto ToDto(MonthlyFiguresDB db, string name1, string name2, string name3, string persgrpId, string kststId) =>
            new MonthlyFiguresDto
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
                UrlGesamt = db.UrlRest.GetValueOrDefault() + db.UrlZuschlag.GetValueOrDefault(),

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
                LockedDate = db.LockedDate
            };
    }
}
