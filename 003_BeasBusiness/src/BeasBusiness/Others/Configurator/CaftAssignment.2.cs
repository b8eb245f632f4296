namespace BeasBusiness.Others.Configurator;

// One assignment on a formula variable, read from A187_Z_BEAS_C_FT_SAP_ZUWEISUNG.
// The field is a position column the evaluated value is written into; the source says where the value comes from.
internal record CaftAssignment
{
    /// <summary>
    /// The position column written into; CaftColumnWriter looks it up without regard to case.
    /// </summary>
    public required string Field { get; init; }
    public required string SourceType { get; init; }
    public required string SourceName { get; init; }
    public string Label { get; init; }
    public string ColumnType { get; init; }
    /// <summary>
    /// Zero when the assignment gives no length.
    /// </summary>
    public int ColumnLength { get; init; }
    public bool AlwaysAsk { get; init; }
    public string Unit { get; init; }
    public string Choices { get; init; }
    public string InlineExpression { get; init; }
}
