using System;

namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Exception thrown when a formula has invalid syntax.
    /// </summary>
    public class FormulaSyntaxException : FormatException
    {
        /// <summary>
        /// Position is the character offset of the syntax problem in the formula text, so callers
        /// can copy it into CustomFieldValidationResult.Position.
        /// </summary>
        public FormulaSyntaxException(string message, int position) : base(message)
        {
            Position = position;
        }

        /// <summary>Character offset of the formula problem.</summary>
        public int Position { get; }
    }

    /// <summary>
    /// Exception thrown when a formula is valid locally but invalid for the selected source.
    /// </summary>
    public class FormulaValidationException : global::System.ComponentModel.DataAnnotations.ValidationException
    {
        /// <summary>
        /// Deriving from ValidationException lets data-annotation handlers treat source-specific
        /// formula errors like other validation failures.
        /// </summary>
        public FormulaValidationException(string message, int position) : base(message)
        {
            Position = position;
        }

        /// <summary>Character offset of the formula problem.</summary>
        public int Position { get; }
    }
}
