/*
 * Checks one attendance-report line before it is stored: its type must be one of five known ids
 * and no cell text may exceed 200 characters. Validate collects every failure first, then throws
 * one ValidationException whose message joins them with spaces.
 */
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Models.AttendanceReport
{
    #region Domain Model

    internal class AttendanceReportLineDomain
    {
        public int TypId { get; set; }
        /// <summary>
        /// No length is fixed here; Validate checks as many texts as the list holds.
        /// </summary>
        public List<string?> Texts { get; set; } = new();

        // Known report line types; anything else fails validation.
        private static readonly int[] ValidTypIds = [1, 2, 4, 10, 100];

        public void Validate()
        {
            var errors = new List<string>();

            if (!ValidTypIds.Contains(TypId))
            {
                errors.Add($"Line type '{TypId}' is not a valid report line type.");
            }

            foreach (var text in Texts)
            {
                // Null texts pass. Each over-long text adds its own error, so two 201-character
                // texts repeat the same sentence.
                if (text != null && text.Length > 200)
                {
                    errors.Add("Cell text must not exceed 200 characters.");
                }
            }

            if (errors.Count > 0)
            {
                throw new ValidationException(string.Join(" ", errors));
            }
        }
    }

    #endregion
}
