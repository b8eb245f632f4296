using System.Globalization;

namespace BeasBusiness.Others.Mrp;

/// <summary>
/// One element covering part of a shortage, decoded from a <c>COVERAGE</c> cell.
/// </summary>
/// <param name="Type"><see cref="MrpCoveringEntries.WorkOrder"/>, <see cref="MrpCoveringEntries.PurchaseOrder"/>, <see cref="MrpCoveringEntries.Stock"/> or <see cref="MrpCoveringEntries.OrderMultiple"/>.</param>
/// <param name="DocEntry">The document entry — work or purchase order; 0 otherwise.</param>
/// <param name="LineNum">The document line — work or purchase order; 0 when none is given.</param>
/// <param name="ItemCode">The item code — order multiple coverage.</param>
/// <param name="Quantity">The quantity given by the entry; 0 when not given.</param>
/// <param name="Uid">The entry's UID; 0 when not given.</param>
/// <param name="Reservation">The reservation given by the entry; 0 when none.</param>
internal sealed record MrpCoveringEntry(
	string Type,
	int DocEntry,
	int LineNum,
	string? ItemCode,
	decimal Quantity,
	int Uid,
	decimal Reservation);

/// <summary>
/// Parser for the <c>COVERAGE</c> column — the list of elements covering a shortage:
/// work orders, purchase orders, stock and order multiples.
/// </summary>
/// <remarks>
/// Numbers are parsed culture-invariant; a comma is read as the decimal separator.
/// </remarks>
internal static class MrpCoveringEntries
{
	/// <summary>Label of a work order covering a shortage.</summary>
	public const string WorkOrder = "WO";

	/// <summary>Label of a purchase order covering a shortage.</summary>
	public const string PurchaseOrder = "PO";

	/// <summary>Label of stock covering a shortage.</summary>
	public const string Stock = "ST";

	/// <summary>Label of an order multiple record covering a shortage.</summary>
	public const string OrderMultiple = "OM";

	/// <summary>
	/// Entry separator of a cell that lists its entries on separate lines.
	/// </summary>
	private const string LineEntryEnd = ")\r\n";

	/// <summary>The closing parenthesis every coverage entry ends with.</summary>
	private const string EntryEnd = ")";

	/// <summary>
	/// Splits a cell into its covering entries; parts without a known type label are dropped.
	/// </summary>
	public static IReadOnlyList<MrpCoveringEntry> Parse(string? coverage)
	{
		// Null, empty and whitespace-only cells give an empty list.
		if (string.IsNullOrWhiteSpace(coverage))
		{
			return [];
		}

		// When any entry ends with ")\r\n", only that separator splits, so ")" inside a line does
		// not end an entry; otherwise every ")" ends one.
		string lineSeparator = coverage.Contains(LineEntryEnd, StringComparison.Ordinal) ? LineEntryEnd : EntryEnd;

		// Split pieces that are empty or carry no type label turn into null and are dropped by
		// OfType.
		return coverage.Split(lineSeparator)
			.Select(ParseEntry)
			.OfType<MrpCoveringEntry>()
			.ToList();
	}

	/// <summary>
	/// One entry: tab-separated <c>label:value</c> fields. The labels <c>WO</c>, <c>PO</c>,
	/// <c>OM</c>, <c>ST</c> (or <c>S</c>) set the type; <c>QTY</c>, <c>UID</c> and <c>RES</c>
	/// add details. An entry without a type label yields <see langword="null"/>.
	/// </summary>
	private static MrpCoveringEntry? ParseEntry(string entry)
	{
		// Separators are removed by Split, so stray parentheses and whitespace are trimmed here;
		// "(WO:12/3" and "WO:12/3)" read the same.
		string e = entry.Trim().TrimStart('(').TrimEnd(')');
		string? type = null;
		int documentEntry = 0, documentLine = 0, uid = 0;
		string? itemCode = null;
		decimal quantity = 0, reservation = 0;

		// Tab-separated fields, each a label and its value.
		foreach (string part in e.Split('\t'))
		{
			int colon = part.IndexOf(':');
			// Labels are matched case-insensitively; a part without a colon is a label with an
			// empty value.
			string label = (colon < 0 ? part : part[..colon]).Trim().ToUpperInvariant();
			string detail = colon < 0 ? "" : part[(colon + 1)..];

			switch (label)
			{
				// If an entry has several type labels, the last one sets the type, and values from
				// earlier ones remain.
				case WorkOrder or PurchaseOrder:
					type = label;
					(documentEntry, documentLine) = DocumentLine(detail);
					break;
				case OrderMultiple:
					type = label;
					itemCode = detail.Trim();
					break;
				// "S" is an alias stored as ST; its value is the quantity, which a later QTY field
				// overrides.
				case Stock or "S":
					type = Stock;
					quantity = Quantity(detail);
					break;
				case "QTY":
					quantity = Quantity(detail);
					break;
				case "UID":
					// The UID's fraction is dropped by the int cast, so "7.9" gives 7.
					uid = (int)Number(detail);
					break;
				case "RES":
					reservation = Quantity(detail);
					break;
			}
		}

		return type is null
			? null
			: new MrpCoveringEntry(type, documentEntry, documentLine, itemCode, quantity, uid, reservation);
	}

	/// <summary>The document entry and line of a work or purchase order part, given as
	/// <c>document/line</c>; a bare document number has no line.</summary>
	private static (int Document, int Line) DocumentLine(string value)
	{
		// Only the first slash splits: "12/3" gives document 12 and line 3; "12" gives line 0.
		string[] parts = value.Split('/', 2);
		return ((int)Number(parts[0]), parts.Length > 1 ? (int)Number(parts[1]) : 0);
	}

	/// <summary>
	/// A quantity whose decimal separator may be a dot or a comma, parsed culture-invariant.
	/// </summary>
	private static decimal Quantity(string value) => Number(value.Replace(',', '.'));

	/// <summary>Culture-invariant number (0 when the value is not one at all).</summary>
	private static decimal Number(string value) =>
		decimal.TryParse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal number)
			? number
			: 0;
}
