namespace BeasBusiness.Others.Configurator;

/// <summary>
/// The ABAP enumeration <c>m_type_beas_brsobjs</c> — the value types a characteristic
/// answer can take (see <c>m3_beas_dynamic_attributes.cls.abap</c>).
/// </summary>
internal enum CaftValueKind
{
    /// <summary><c>CHAR</c>/<c>CLNT</c> — compared as text.</summary>
    Text = 0,

    /// <summary><c>DEC</c>/<c>ACCP</c>/<c>QUAN</c>/<c>TIME</c>/<c>DATS</c> — compared as a number.</summary>
    Number = 1,

    /// <summary>Compared as a boolean.</summary>
    Boolean = 2,
}

/// <summary>
/// Reads the values a characteristic answer is evaluated against.
/// </summary>
internal interface ICaftDataSource
{
    /// <summary>A column of the item master for <paramref name="itemCode"/>.</summary>
    string? ReadItemColumn(string itemCode, string column);

    /// <summary>A parameter of the work order position.</summary>
    string? ReadPositionParameter(int docEntry, int lineNumber, string parameter);

    /// <summary>A parameter of the item <paramref name="itemCode"/>.</summary>
    string? ReadItemParameter(string itemCode, string parameter);

    /// <summary>A previously remembered answer for <paramref name="variableId"/>.</summary>
    string? ReadRememberedAnswer(int docEntry, int lineNumber, string variableId);
}
