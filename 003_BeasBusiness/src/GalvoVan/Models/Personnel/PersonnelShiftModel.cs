/*
 * Holds a personnel shift model in two shapes: a domain model that checks itself and a DTO that
 * only carries values. Validate on the domain model runs every check in turn and collects the
 * messages in a list. It then throws a single ValidationException that joins them with spaces, or
 * returns quietly when the list is empty. ShiftCodes and AbsenceCodes enumerate the per-day and
 * other code properties as labelled pairs. CodeFields merges the two lists and adds the overtime
 * code, so one loop can apply the length rule to all of them. The DTO repeats every domain field
 * and adds four audit fields.
 */
namespace BeasBusiness.Models.Personnel
{
    using BeasBusiness.Models.Audit;
    using BeasBusiness.Models.Permission;
    using Microsoft.EntityFrameworkCore;
    using System;
    using global::System.Collections.Generic;
    using global::System.ComponentModel.DataAnnotations;
    using global::System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Carries no audit fields. PersId is required at construction, but it is not checked for
    /// content until Validate runs.
    /// </summary>
    internal class PersonnelShiftModelDomain
    {
        /// <summary>
        /// The RglArt values that Validate accepts. Order does not affect membership, but the error
        /// text lists the same numbers in this order, so change both together.
        /// </summary>
        internal static readonly IReadOnlySet<short> EditorModes =
            new HashSet<short> { 7, 3, 4, 5, 10, 8, 6, 9 };

        /// <summary>
        /// Shared code-length limit. The PersId check uses it, but every error text spells out 20
        /// literally, so changing it alone leaves the messages out of step.
        /// </summary>
        private const int CodeMaxLength = 20;

        public required string PersId { get; set; }

        public DateTime VonDatum { get; set; }

        public DateTime? BisDatum { get; set; }

        public string? StdRglId { get; set; }

        public string? ReportName { get; set; }

        public string? RglMo { get; set; }

        public string? RglDi { get; set; }

        public string? RglMi { get; set; }

        public string? RglDo { get; set; }

        public string? RglFr { get; set; }

        public string? RglSa { get; set; }

        public string? RglSo { get; set; }

        public string? AbwMo { get; set; }

        public string? AbwDi { get; set; }

        public string? AbwMi { get; set; }

        public string? AbwDo { get; set; }

        public string? AbwFr { get; set; }

        public string? AbwSa { get; set; }

        public string? AbwSo { get; set; }

        public short? RglArt { get; set; }

        public string? RglRotier1 { get; set; }

        public string? RglRotier2 { get; set; }

        public string? RglRotier3 { get; set; }

        public string? RglRotier4 { get; set; }

        public DateTime? RglRotierDatum { get; set; }

        public string? RglAusw1 { get; set; }

        public string? RglAusw2 { get; set; }

        public string? RglAusw3 { get; set; }

        public string? RglAusw4 { get; set; }

        public string? RglAusw5 { get; set; }

        public string? RglAusw6 { get; set; }

        public string? Ueber1Zeit { get; set; }

        public decimal? Ueber1BisStd { get; set; }

        public decimal? Ueber1BisProzent { get; set; }

        public decimal? Ueber2BisStd { get; set; }

        public decimal? Ueber2BisProzent { get; set; }

        public decimal? Ueber3BisStd { get; set; }

        public decimal? Ueber3BisProzent { get; set; }

        public decimal? Ueber4BisStd { get; set; }

        public decimal? Ueber4BisProzent { get; set; }

        public decimal? Sollstunden { get; set; }

        public decimal? Maxkonto { get; set; }

        public decimal? Solltgstunden1 { get; set; }

        public decimal? Solltgstunden2 { get; set; }

        public decimal? Solltgstunden3 { get; set; }

        public void Validate()
        {
            List<string> errors = new();

            // Null, empty or whitespace-only PersId adds this message. The length check below
            // still runs independently.
            if (string.IsNullOrWhiteSpace(this.PersId))
            {
                errors.Add("Personnel is required.");
            }

            // Unlike IsTooLong, this counts the untrimmed length. For example, 19 characters plus
            // 2 trailing spaces (21 in total) fail here.
            if (this.PersId != null && this.PersId.Length > CodeMaxLength)
            {
                errors.Add("Personnel ID must not exceed 20 characters.");
            }

            // DateTime's default is 0001-01-01 00:00, which is the value VonDatum keeps when it
            // was never assigned.
            if (this.VonDatum == default)
            {
                errors.Add("Valid-from date is required.");
            }

            if (IsTooLong(this.StdRglId))
            {
                errors.Add("Period rule ID must not exceed 20 characters.");
            }

            // The property pattern binds mode only when RglArt has a value. Null yields "Mode is
            // required.", while a value such as 2 fails the set lookup and yields the second
            // message.
            if (this.RglArt is not { } mode)
            {
                errors.Add("Mode is required.");
            }
            else if (!EditorModes.Contains(mode))
            {
                errors.Add($"Mode {this.RglArt} is not a shift model mode (use 7, 3, 4, 5, 10, 8, 6 or 9).");
            }

            // A null BisDatum means open-ended and skips this check. Equal dates pass, because
            // only a strictly earlier end is rejected.
            if (this.BisDatum != null && this.BisDatum < this.VonDatum)
            {
                errors.Add("Valid-to date must not be earlier than the valid-from date.");
            }

            if (IsTooLong(this.ReportName))
            {
                errors.Add("Report name must not exceed 20 characters.");
            }

            // Checks 25 codes: 17 from ShiftCodes, 7 from AbsenceCodes and the overtime code. Each
            // gets its own labelled message, so several can fail at once.
            foreach ((string label, string? value) in this.CodeFields())
            {
                if (IsTooLong(value))
                {
                    errors.Add($"{label} must not exceed 20 characters.");
                }
            }

            // Throws only after all checks have run. Messages are joined in check order with
            // single spaces.
            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }

        /// <summary>Shift codes in Monday-first order; rotation weeks and selections trailing.</summary>
        internal IEnumerable<(string Label, string? Code)> ShiftCodes()
        {
            yield return ("Monday", this.RglMo);
            yield return ("Tuesday", this.RglDi);
            yield return ("Wednesday", this.RglMi);
            yield return ("Thursday", this.RglDo);
            yield return ("Friday", this.RglFr);
            yield return ("Saturday", this.RglSa);
            yield return ("Sunday", this.RglSo);
            // These labels appear in error messages through CodeFields, for example "Shift (1.
            // Week) must not exceed 20 characters."
            yield return ("1. Week", this.RglRotier1);
            yield return ("2. Week", this.RglRotier2);
            yield return ("3. Week", this.RglRotier3);
            yield return ("4. Week", this.RglRotier4);
            yield return ("Selection 1", this.RglAusw1);
            yield return ("Selection 2", this.RglAusw2);
            yield return ("Selection 3", this.RglAusw3);
            yield return ("Selection 4", this.RglAusw4);
            yield return ("Selection 5", this.RglAusw5);
            yield return ("Selection 6", this.RglAusw6);
        }

        /// <summary>
        /// Same Monday-first order as ShiftCodes, but covers only the seven per-day absence codes.
        /// </summary>
        internal IEnumerable<(string Label, string? Code)> AbsenceCodes()
        {
            yield return ("Monday", this.AbwMo);
            yield return ("Tuesday", this.AbwDi);
            yield return ("Wednesday", this.AbwMi);
            yield return ("Thursday", this.AbwDo);
            yield return ("Friday", this.AbwFr);
            yield return ("Saturday", this.AbwSa);
            yield return ("Sunday", this.AbwSo);
        }

        /// <summary>
        /// Wraps each label with its group, so Monday becomes "Shift (Monday)" or "Absence type
        /// (Monday)", and yields the overtime code last. Because it is lazy, the properties are
        /// read again on each enumeration.
        /// </summary>
        private IEnumerable<(string Label, string? Code)> CodeFields()
        {
            foreach ((string day, string? code) in this.ShiftCodes())
            {
                yield return ($"Shift ({day})", code);
            }

            foreach ((string day, string? code) in this.AbsenceCodes())
            {
                yield return ($"Absence type ({day})", code);
            }

            yield return ("Overtime time", this.Ueber1Zeit);
        }

        /// <summary>
        /// Null passes. Surrounding whitespace is trimmed before counting, so "  ABC  " counts as 3
        /// and a string of 25 spaces counts as 0.
        /// </summary>
        private static bool IsTooLong(string? value) => value != null && value.Trim().Length > CodeMaxLength;
    }

    /// <summary>
    /// Shape sent to and from callers. It has no checks of its own, so RglArt, dates and lengths
    /// are checked only by the domain model's Validate.
    /// </summary>
    public class PersonnelShiftModelDto
    {
        public required string PersId { get; set; }

        public DateTime VonDatum { get; set; }

        public DateTime? BisDatum { get; set; }

        public string? StdRglId { get; set; }

        public string? ReportName { get; set; }

        public string? RglMo { get; set; }

        public string? RglDi { get; set; }

        public string? RglMi { get; set; }

        public string? RglDo { get; set; }

        public string? RglFr { get; set; }

        public string? RglSa { get; set; }

        public string? RglSo { get; set; }

        public string? AbwMo { get; set; }

        public string? AbwDi { get; set; }

        public string? AbwMi { get; set; }

        public string? AbwDo { get; set; }

        public string? AbwFr { get; set; }

        public string? AbwSa { get; set; }

        public string? AbwSo { get; set; }

        public short? RglArt { get; set; }

        public string? RglRotier1 { get; set; }

        public string? RglRotier2 { get; set; }

        public string? RglRotier3 { get; set; }

        public string? RglRotier4 { get; set; }

        public DateTime? RglRotierDatum { get; set; }

        public string? RglAusw1 { get; set; }

        public string? RglAusw2 { get; set; }

        public string? RglAusw3 { get; set; }

        public string? RglAusw4 { get; set; }

        public string? RglAusw5 { get; set; }

        public string? RglAusw6 { get; set; }

        public string? Ueber1Zeit { get; set; }

        public decimal? Ueber1BisStd { get; set; }

        public decimal? Ueber1BisProzent { get; set; }

        public decimal? Ueber2BisStd { get; set; }

        public decimal? Ueber2BisProzent { get; set; }

        public decimal? Ueber3BisStd { get; set; }

        public decimal? Ueber3BisProzent { get; set; }

        public decimal? Ueber4BisStd { get; set; }

        public decimal? Ueber4BisProzent { get; set; }

        public decimal? Sollstunden { get; set; }

        public decimal? Maxkonto { get; set; }

        public decimal? Solltgstunden1 { get; set; }

        public decimal? Solltgstunden2 { get; set; }

        public decimal? Solltgstunden3 { get; set; }

        /// <summary>
        /// Audit fields with no counterpart in PersonnelShiftModelDomain, so they pass between the
        /// entity and callers unchecked.
        /// </summary>
        public DateTime? CreatedTimestamp { get; set; }

        public string? CreatedUser { get; set; }

        public DateTime? ModifiedTimestamp { get; set; }

        public string? ModifiedUser { get; set; }
    }
}
