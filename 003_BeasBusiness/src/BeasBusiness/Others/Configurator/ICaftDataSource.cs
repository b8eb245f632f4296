namespace BeasBusiness.Others.Configurator
{
    /// <summary>
    /// Source of the values the configurator reads.
    /// </summary>
    internal interface ICaftDataSource
    {
        /// <summary>
        /// Each read returns null when no value is found.
        /// </summary>
        string? ReadItemColumn(string itemCode, string column);

        /// <summary>
        /// A position is addressed by document entry and line number.
        /// </summary>
        string? ReadPositionParameter(int docEntry, int lineNumber, string parameter);

        string? ReadItemParameter(string itemCode, string parameter);

        /// <summary>
        /// Returns the answer stored earlier for this variable on the position, if any.
        /// </summary>
        string? ReadRememberedAnswer(int docEntry, int lineNumber, string variableId);
    }
}
