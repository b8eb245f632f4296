namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Result of local or semantic formula validation.
    /// </summary>
    public sealed record CustomFieldValidationResult
    {
        /// <summary>True when the formula is valid.</summary>
        public bool Valid { get; init; }

        /// <summary>Validation message, available for developer feedback.</summary>
        public string? Message { get; init; }

        /// <summary>Character offset of the problem, when applicable.</summary>
        public int? Position { get; init; }
    }
}
