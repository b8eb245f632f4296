/*
 * Assembles the MRP origin tree as a flat row list for a DTO: BuildAsync loads the start line,
 * then AddStartAsync adds its ancestors, the start row, its covering entries and its descendants.
 * Rows are appended to the shared rows list depth-first, so list position is tree order and Level
 * gives the indentation. Admit checks the shared limit before every row except the start row, and
 * once it refuses, the truncated flag stops further expansion. Sets of ids passed down the
 * recursion keep a line already on the current branch from being expanded again below itself.
 */
using System.Globalization;
using BeasBusiness.Models.Views.MrpOrigin;

namespace BeasBusiness.Others.Mrp;

// Builds the origin tree for one MRP origin as a flat, exploded list in
//   tree order. Ancestors are walked by following the cross reference from the
//   start row up to the top; the start row appears once; descendants and the
//   entries of each covering text are expanded below the row they belong to.
//
//   The start row is always present, even when the result is truncated, so
//   the user never loses context. A budget bounds the total rows; a node that
//   would exceed it is skipped and the result is flagged truncated.
internal sealed class MrpOriginTree
{
	/// <summary>
	/// Caps the total row count, start row included.
	/// </summary>
	public const int MaxRows = 500;
	/// <summary>
	/// Bounds how many cross-reference hops AddAncestorsAsync follows upward; at this generation
	/// the line is still added but nothing above it is fetched.
	/// </summary>
	public const int MaxGenerations = 15;
	private const string SalesLine = "A";

	private readonly IMrpOriginSource source;
	private readonly int startId;
	private readonly CancellationToken cancellationToken;
	private readonly List<MrpOriginRowDto> rows = [];
	/// <summary>
	/// Starts one below MaxRows so the ancestor walk always leaves room for the start row;
	/// AddStartAsync raises it to MaxRows after the ancestors are added.
	/// </summary>
	private int limit = MaxRows - 1;
	/// <summary>
	/// Once set it stays set: ancestor, descendant and covering expansion stop, and Admit keeps
	/// refusing.
	/// </summary>
	private bool truncated;

	private MrpOriginTree(IMrpOriginSource source, int startId, CancellationToken cancellationToken)
	{
		this.source = source;
		this.startId = startId;
		this.cancellationToken = cancellationToken;
	}

	public static async Task<MrpOriginTreeDto?> BuildAsync(IMrpOriginSource source, int startId, CancellationToken cancellationToken)
	{
		var start = await source.LineAsync(startId, cancellationToken);
		if (start is null)
			return null;

		var tree = new MrpOriginTree(source, startId, cancellationToken);
		await tree.AddStartAsync(start);
		return new()
		{
			Rows = tree.rows,
			Truncated = tree.truncated,
		};
	}

	/// <summary>
	/// Called before each row except the start row; a refusal also marks the result truncated.
	/// </summary>
	private bool Admit()
	{
		if (rows.Count < limit)
			return true;

		truncated = true;
		return false;
	}

	private async Task AddStartAsync(MrpOriginLine start)
	{
		var level = await AddAncestorsAsync(start.CrossReference, 1) ?? 0;
		limit = MaxRows;
		var startRow = AddLine(start, level);
		startRow.IsStart = true;
		// Holds the ids on the current branch; a descendant or producing line already in it is
		// skipped, which stops cycles.
		var path = new HashSet<int> { startId };
		await AddCoveringAsync(start, startRow, path);
		await AddDescendantsAsync(startId, level + 1, path);
	}

	// Walks up the chain of cross references. Returns the level for the node
	// that links to them, or null when none of them was added.
	private async Task<int?> AddAncestorsAsync(string? linked, int generation)
	{
		int? childLevel = null;
		foreach (var id in LinkedIds(linked))
		{
			if (truncated)
				break;

			if (id == startId)
				continue;

			var line = await source.LineAsync(id, cancellationToken);
			if (line is null)
				continue;

			// Recursing before adding puts the topmost ancestor first at level 0, and each step
			// down adds one, handed back through childLevel.
			var above = generation < MaxGenerations
				? await AddAncestorsAsync(line.CrossReference, generation + 1) ?? 0
				: 0;
			var level = above;
			if (!Admit())
				break;

			var ancestorRow = AddLine(line, level);
			// Covering expansion of an ancestor excludes the start line and the ancestor itself.
			await AddCoveringAsync(line, ancestorRow, [startId, id]);
			childLevel = level + 1;
		}

		return childLevel;
	}

	private async Task AddDescendantsAsync(int id, int level, HashSet<int> path)
	{
		if (truncated)
			return;

		foreach (var child in await source.DescendantsAsync(id, cancellationToken))
		{
			// Children without an id are skipped, as are ids already on this branch.
			if (child.Id is not int childId || path.Contains(childId))
				continue;

			if (!Admit())
				return;

			var row = AddLine(child, level);
			// Each child gets its own copy of the path, so siblings and their subtrees do not
			// block each other.
			var childPath = new HashSet<int>(path) { childId };
			await AddCoveringAsync(child, row, childPath);
			await AddDescendantsAsync(childId, level + 1, childPath);
		}
	}

	private async Task AddCoveringAsync(MrpOriginLine covered, MrpOriginRowDto coveredRow, HashSet<int> path)
	{
		// Entries sit one level below the line they cover; types other than WO, PO, ST and OM are
		// ignored.
		var level = coveredRow.Level + 1;
		foreach (var entry in MrpCoveringEntries.Parse(covered.Coverage))
		{
			if (truncated)
				return;

			switch (entry.Type)
			{
				case "WO":
				case "PO":
					await AddDocumentEntryAsync(entry, level, path);
					break;

				case "ST":
					AddStockEntry(entry, covered, coveredRow, level);
					break;

				case "OM":
					await AddOrderMultipleEntryAsync(entry, covered, level);
					break;
			}
		}
	}

	private async Task AddDocumentEntryAsync(MrpCoveringEntry entry, int level, HashSet<int> path)
	{
		var isWorkOrder = entry.Type == "WO";
		// A positive Uid names the producing line directly; otherwise it is looked up by document
		// and line, with 0 meaning none was found.
		var producingId = entry.Uid > 0
			? entry.Uid
			: (isWorkOrder
				? await source.WorkOrderLineIdAsync(entry.DocEntry, entry.LineNum, cancellationToken)
				: await source.PurchaseLineIdAsync(entry.DocEntry, entry.LineNum, cancellationToken)) ?? 0;

		if (producingId > 0 && path.Contains(producingId))
			return;

		if (!Admit())
			return;

		var producingLine = producingId > 0
			? await source.LineAsync(producingId, cancellationToken)
			: null;
		// A found producing line is shown as a normal line with its own subtree; otherwise a
		// document row is added, and if the document lookup returns null it carries only DocEntry
		// and LineNum.
		if (producingLine is not null)
		{
			var line = AddLine(producingLine, level);
			line.Reservation = entry.Reservation;
			line.CoveringQty = entry.Quantity;
			await AddDescendantsAsync(producingId, level + 1, [.. path, producingId]);
			return;
		}

		var document = isWorkOrder
			? await source.WorkOrderAsync(entry.DocEntry, entry.LineNum, cancellationToken)
			: await source.PurchaseOrderAsync(entry.DocEntry, entry.LineNum, cancellationToken);
		rows.Add(new()
		{
			Level = level,
			Kind = isWorkOrder ? "WorkOrder" : "PurchaseOrder",
			DocEntry = entry.DocEntry,
			LineNum = entry.LineNum,
			ItemCode = document?.ItemCode,
			ItemName = document?.ItemName,
			DrawingNumber = document?.DrawingNumber,
			Quantity = document?.Quantity,
			InventoryUom = document?.InventoryUom,
			OrderNumber = document?.OrderNumber,
			DocNum = document?.DocNum,
			CardName = document?.CardName,
		});
	}

	private void AddStockEntry(MrpCoveringEntry entry, MrpOriginLine covered, MrpOriginRowDto coveredRow, int level)
	{
		// Written before Admit, so the covered row keeps these values even when the warehouse row
		// is dropped. Example: covered Quantity -10 and stock 4 give DemandQty 6.
		coveredRow.CoveredQty = entry.Quantity;
		coveredRow.DemandQty = Math.Abs(coveredRow.Quantity ?? 0) - entry.Quantity;
		if (!Admit())
			return;

		var line = ItemRow(covered, "Warehouse", level);
		line.Quantity = entry.Quantity;
		rows.Add(line);
	}

	private async Task AddOrderMultipleEntryAsync(MrpCoveringEntry entry, MrpOriginLine covered, int level)
	{
		if (!Admit())
			return;

		var line = entry.Uid > 0
			? await source.LineAsync(entry.Uid, cancellationToken)
			: null;

		// Without a resolvable line, a row carrying the covered item's fields is added instead.
		if (line is null)
		{
			rows.Add(ItemRow(covered, "OrderMultiple", level));
			return;
		}

		var row = AddLine(line, level);
		row.Kind = "OrderMultiple";
		row.Reservation = null;
	}

	private MrpOriginRowDto AddLine(MrpOriginLine line, int level)
	{
		// AddLine does not call Admit; its callers check the limit first.
		var sales = string.Equals(line.Art?.Trim(), SalesLine, StringComparison.OrdinalIgnoreCase);
		// Quantity is the inflows minus the outflows with nulls as 0, so sales demand 10 alone
		// gives -10. Demand and covered quantities are kept only when Art, trimmed, matches
		// SalesLine ignoring case, and zero becomes null.
		var row = new MrpOriginRowDto
		{
			Level = level,
			Kind = "Line",
			Id = line.Id,
			Art = line.Art,
			Icon = line.Icon,
			ItemCode = line.ItemCode,
			ItemName = line.ItemName,
			InventoryUom = line.InventoryUom,
			DrawingNumber = line.DrawingNumber,
			Name = line.Name,
			Info = line.Info,
			Info2 = line.Info2,
			Info3 = line.Info3,
			Quantity = (line.ProductionInflow ?? 0) + (line.PurchaseInflow ?? 0) - (line.SalesDemand ?? 0) - (line.ProductionOutflow ?? 0),
			Reservation = line.Reservation,
			DemandQty = sales ? NonZero(line.DemandQty) : null,
			CoveredQty = sales ? NonZero(line.CoveredQty) : null,
			Date = line.Date,
			RequirementDate = line.RequirementDate,
			Project = line.Project,
			Coverage = line.Coverage,
		};
		rows.Add(row);
		return row;
	}

	private static MrpOriginRowDto ItemRow(MrpOriginLine covered, string kind, int level) => new()
	{
		Level = level,
		Kind = kind,
		ItemCode = covered.ItemCode,
		ItemName = covered.ItemName,
		InventoryUom = covered.InventoryUom,
		DrawingNumber = covered.DrawingNumber,
	};

	private static decimal? NonZero(decimal? value) => value is null or 0 ? null : value;

	private static IEnumerable<int> LinkedIds(string? linked)
	{
		// Splitting on ')' and dropping the last piece keeps only closed groups, so "(12) (34)"
		// yields 12 and 34. NumberStyles.None rejects signs and other text, which become 0 and are
		// filtered out; null or empty input yields nothing.
		var parts = (linked ?? "").Split(')');
		return parts
			.Take(parts.Length - 1)
			.Select(part => part.Trim().TrimStart('('))
			.Select(part => int.TryParse(part, NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : 0)
			.Where(id => id > 0);
	}
}
