namespace BeasBusiness.Models.CustomField;

/// <summary>
/// One materialized custom column, fully hinted for the whole pipeline.
/// </summary>
public sealed record ResolvedCustomColumn
{
	/// <summary>
	/// Name of the materialized UDT column holding this field's values, used with the Formula and
	/// Related sources as well as OwnColumn.
	/// </summary>
	public required string FieldName { get; init; }

	public required string Label { get; init; }

	/// <summary>OwnColumn | Related | Formula</summary>
	public required string SourceKind { get; init; }

	/// <summary>DATE | STRING | ALPHANUMERIC | NUMERIC | DECIMAL_INT | PRICE | QUANTITY | PERCENT | BOOLEAN</summary>
	public required string DataType { get; init; }

	/// <summary>
	/// Whether the column shows in the grid before the user picks columns.
	/// </summary>
	public bool DefaultVisible { get; init; }

	public bool VisibleInEditView { get; init; }

	/// <summary>
	/// CFG_ConfiguratorField.Id — 0 for the built-in virtuals (Supplier/
	/// Customer), which are resolver-derived with no persisted assignment.
	/// </summary>
	public int FieldId { get; init; }

	/// <summary>
	/// Persisted assignments carry a nonzero FieldId, while the built-in virtuals use 0.
	/// </summary>
	public bool Editable { get; init; }

	/// <summary>
	/// CLR type of the materialized NULLABLE UDT column (e.g.
	/// <c>decimal?</c>, <c>string?</c>, <c>DateTime?</c>).
	/// </summary>
	public required Type StorageClrType { get; init; }

	/// <summary>Validated owner-table column (OwnColumn/Related), else null.</summary>
	public string? SourceColumn { get; init; }

	/// <summary>Validated navigation name, Related only (else null).</summary>
	public string? RelatedNav { get; init; }

	/// <summary>COUNT | SUM | MAX | MIN | AVG (Related only, else null).</summary>
	public string? Aggregation { get; init; }

	/// <summary>Validated SQL expression (Formula only, else null).</summary>
	public string? Formula { get; init; }

	/// <summary>
	/// True for OwnColumn/Related/Formula, whose values live in the
	/// materialized <c>UDT_&lt;guid&gt;.&lt;FieldName&gt;</c> column and
	/// flow through the generic materialized projection path.
	/// </summary>
	public bool IsProjected => SourceKind is "OwnColumn" or "Related" or "Formula";
}
