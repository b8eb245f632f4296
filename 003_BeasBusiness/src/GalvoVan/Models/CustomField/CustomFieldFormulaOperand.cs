namespace BeasBusiness.Models.CustomField
{
    /// <summary>
    /// Operand special supported by formula expressions.
    /// </summary>
    public sealed record CustomFieldFormulaOperand
    {
        /// <summary>Operand identifier used in the formula.</summary>
        public required string Name { get; init; }

        /// <summary>Catalogue data type resolved by the operand.</summary>
        public required string DataType { get; init; }

        /// <summary>Display label for the operand.</summary>
        public string? Label { get; init; }
    }
}
