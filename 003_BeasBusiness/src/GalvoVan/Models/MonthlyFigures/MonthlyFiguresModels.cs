/*
 * Holds one person's monthly time figures for a given year and month: vacation, sickness, school,
 * target and actual hours, two hour accounts, shift and surcharge hours, and overtime thresholds.
 * The internal domain class carries the stored figures and two helpers. Validate collects every
 * rule failure and throws a single ValidationException. DefaultBlankFiguresToZero replaces each
 * unset figure with 0. The public MonthlyFiguresDto repeats the same figures and adds personnel
 * name and group fields, a vacation total and lock details. MonthlyFiguresKeyDto carries only the
 * three identifying fields: PersId, Jahr and Monat.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.MonthlyFigures
{
    /// <summary>
    /// Domain object for MonthlyFigures.
    /// Provides validation and helper logic for monthly figures.
    /// </summary>
    internal class MonthlyFiguresDomain
    {
        /// <summary>
        /// The compiler requires PersId at construction, but it can still be empty or whitespace,
        /// and Validate rejects that.
        /// </summary>
        public required string PersId { get; set; }
        public int Jahr { get; set; }
        /// <summary>
        /// Jahr and Monat default to 0, which fails both range checks in Validate unless they are
        /// set.
        /// </summary>
        public int Monat { get; set; }

        // Urlaub
        public decimal? UrlTg { get; set; }
        public decimal? UrlStd { get; set; }
        public decimal? UrlRest { get; set; }
        public decimal? UrlZuschlag { get; set; }

        // Krankheit
        public decimal? KrTg { get; set; }
        public decimal? KrStd { get; set; }

        // Schule
        public decimal? SchuleTg { get; set; }
        public decimal? SchuleStd { get; set; }

        // Soll
        public decimal? SollTg { get; set; }
        public decimal? SollStd { get; set; }

        // Ist
        public decimal? IstTg { get; set; }
        public decimal? IstStd { get; set; }
        public decimal? IstDiff { get; set; }

        // Konto 1
        public decimal? KontoNeu { get; set; }
        public decimal? KontoRest { get; set; }
        public decimal? KontoUeber { get; set; }
        public decimal? KontoAuszahlung { get; set; }

        // Konto 2
        public decimal? Konto2Neu { get; set; }
        public decimal? Konto2Rest { get; set; }
        public decimal? Konto2Ueber { get; set; }

        // Schichtstunden
        public decimal? SchichtStd { get; set; }

        // Zeiten
        public decimal? NormalStd { get; set; }
        public decimal? HalbStd { get; set; }
        public decimal? FeiertagStd { get; set; }
        public decimal? FeiertagTag { get; set; }
        public decimal? SamstagStd { get; set; }
        public decimal? SonntagStd { get; set; }
        public decimal? SpaetzuschlagStd { get; set; }
        public decimal? NachtarbeitStd { get; set; }
        public decimal? Nachtarbeit2Std { get; set; }

        // Überstunden
        public decimal? Uberstd1Ab { get; set; }
        public decimal? Uberstd2Ab { get; set; }
        public decimal? Uberstd3Ab { get; set; }
        public decimal? SaUberstd1Ab { get; set; }
        public decimal? SaUberstd2Ab { get; set; }
        public decimal? SaUberstd3Ab { get; set; }
        public decimal? SoUberstd1Ab { get; set; }
        public decimal? SoUberstd2Ab { get; set; }
        public decimal? SoUberstd3Ab { get; set; }
        /// <summary>
        /// Info is the only text field besides PersId, and its length is checked after trimming.
        /// </summary>
        public string? Info { get; set; }

        /// <summary>
        /// Errors are gathered in order before anything is thrown, so the caller sees every problem
        /// at once. Example: PersId "  ", Monat 13 and Jahr 2024 give "Personnel is required. Month
        /// must be between 1 and 12."
        /// </summary>
        public void Validate()
        {
            var errors = new List<string>();

            // Required fields from database schema
            if (string.IsNullOrWhiteSpace(PersId))
            {
                errors.Add("Personnel is required.");
            }

            // Field length constraints
            if (PersId != null && PersId.Trim().Length > 20)
            {
                errors.Add("Personnel ID must not exceed 20 characters.");
            }

            // The bounds are inclusive: 1 and 12 pass, while 0 (the default) and 13 fail.
            if (Monat < 1 || Monat > 12)
            {
                errors.Add("Month must be between 1 and 12.");
            }

            // The bounds are inclusive, 1900 through 2100.
            if (Jahr < 1900 || Jahr > 2100)
            {
                errors.Add("Year must be between 1900 and 2100.");
            }

            // A null Info is allowed; only text longer than 255 characters after trimming fails.
            if (Info != null && Info.Trim().Length > 255)
            {
                errors.Add("Information must not exceed 255 characters.");
            }

            // Nothing is thrown when every rule passes; otherwise all messages are joined with
            // single spaces into one ValidationException.
            if (errors.Count > 0)
            {
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", errors));
            }
        }

        /// <summary>
        /// Replaces only null figures with 0 and leaves set values, including negative ones,
        /// unchanged. PersId, Jahr, Monat and Info are not touched, and calling it again changes
        /// nothing.
        /// </summary>
        public void DefaultBlankFiguresToZero()
        {
            UrlTg ??= 0;
            UrlStd ??= 0;
            UrlRest ??= 0;
            UrlZuschlag ??= 0;
            KrTg ??= 0;
            KrStd ??= 0;
            SchuleTg ??= 0;
            SchuleStd ??= 0;
            SollTg ??= 0;
            SollStd ??= 0;
            IstTg ??= 0;
            IstStd ??= 0;
            IstDiff ??= 0;
            KontoNeu ??= 0;
            KontoRest ??= 0;
            KontoUeber ??= 0;
            KontoAuszahlung ??= 0;
            Konto2Neu ??= 0;
            Konto2Rest ??= 0;
            Konto2Ueber ??= 0;
            SchichtStd ??= 0;
            NormalStd ??= 0;
            HalbStd ??= 0;
            FeiertagStd ??= 0;
            FeiertagTag ??= 0;
            SamstagStd ??= 0;
            SonntagStd ??= 0;
            SpaetzuschlagStd ??= 0;
            NachtarbeitStd ??= 0;
            Nachtarbeit2Std ??= 0;
            Uberstd1Ab ??= 0;
            Uberstd2Ab ??= 0;
            Uberstd3Ab ??= 0;
            SaUberstd1Ab ??= 0;
            SaUberstd2Ab ??= 0;
            SaUberstd3Ab ??= 0;
            SoUberstd1Ab ??= 0;
            SoUberstd2Ab ??= 0;
            SoUberstd3Ab ??= 0;
        }
    }    
    public class MonthlyFiguresDto
    {
        public required string PersId { get; set; }
        public int Jahr { get; set; }
        public int Monat { get; set; }
        
        // Personnel information
        public string? Name1 { get; set; }
        public string? Name2 { get; set; }
        public string? Name3 { get; set; }
        public string? PersgrpId { get; set; }
        public string? KststId { get; set; }
        
        // Urlaub
        public decimal? UrlTg { get; set; }
        public decimal? UrlStd { get; set; }
        public decimal? UrlRest { get; set; }
        public decimal? UrlZuschlag { get; set; }
        /// <summary>
        /// UrlGesamt exists only on the DTO, so the domain class neither stores nor zero-defaults
        /// it.
        /// </summary>
        public decimal? UrlGesamt { get; set; }
        
        // Krankheit
        public decimal? KrTg { get; set; }
        public decimal? KrStd { get; set; }
        
        // Schule
        public decimal? SchuleTg { get; set; }
        public decimal? SchuleStd { get; set; }
        
        // Soll
        public decimal? SollTg { get; set; }
        public decimal? SollStd { get; set; }
        
        // Ist
        public decimal? IstTg { get; set; }
        public decimal? IstStd { get; set; }
        public decimal? IstDiff { get; set; }
        
        // Konto 1
        public decimal? KontoNeu { get; set; }
        public decimal? KontoRest { get; set; }
        public decimal? KontoUeber { get; set; }
        public decimal? KontoAuszahlung { get; set; }
        
        // Konto 2
        public decimal? Konto2Neu { get; set; }
        public decimal? Konto2Rest { get; set; }
        public decimal? Konto2Ueber { get; set; }
        
        // Schichtstunden
        public decimal? SchichtStd { get; set; }
        
        // Zeiten
        public decimal? NormalStd { get; set; }
        public decimal? HalbStd { get; set; }
        public decimal? FeiertagStd { get; set; }
        public decimal? FeiertagTag { get; set; }
        public decimal? SamstagStd { get; set; }
        public decimal? SonntagStd { get; set; }
        public decimal? SpaetzuschlagStd { get; set; }
        public decimal? NachtarbeitStd { get; set; }
        public decimal? Nachtarbeit2Std { get; set; }
        
        // Überstunden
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

        // Lock information
        public int? Locked { get; set; }
        public string? LockedFrom { get; set; }
        public DateTime? LockedDate { get; set; }
    }


    /// <summary>
    /// A summarised key object for MonthlyFigures records.
    /// </summary>
    public class MonthlyFiguresKeyDto
    {
        /// <summary>
        /// These are the same three identifying fields that both the domain class and the full DTO
        /// carry first.
        /// </summary>
        public required string PersId { get; set; }
        public int Jahr { get; set; }
        public int Monat { get; set; }
    }
}
