using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.GoodsIssue;
using BeasBusiness.Models.GoodsReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderAllocation;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

// Discovery of the wo-links: the work-order allocation relations and the
// work-order receipts/issues of the batch's own documents.
internal sealed partial class BatchTraceLinks
{
	internal const int ReceiptDocType = 59;

	internal const int IssueDocType = 60;

	internal const string SerialManaged = "Y";

	private const string ExternalBaseType = "E";

	private readonly BeasDbContext beasContext;

	private readonly bool madeFrom;

	private readonly string area;

	public BatchTraceLinks(BeasDbContext beasContext, string direction, string area)
	{
		this.beasContext = beasContext;
		// Any direction other than "usedIn", including null, traces made-from.
		this.madeFrom = direction != "usedIn";
		this.area = area;
	}

	// All wo-links of the batch's materials that reach the requested area:
	// 'direct' keeps only the directly linked materials, 'all' resolves every
	// node, and the default resolves the rest via the WO positions.
	public async Task<Dictionary<(string,string),List<TraceLink>>> FindAsync(IReadOnlyList<TraceNode> nodes, CancellationToken ct)
	{
		// Direct links are always resolved first, since the other modes depend on them.
		Dictionary<(string,string),List<TraceLink>> dictionary = await DirectAsync(nodes, ct);
		Dictionary<(string,string),List<TraceLink>> direct = dictionary;
		if (area == "direct")
		{
			return direct;
		}
		// In the default mode only nodes without a direct link go to the indirect layer, so a node
		// has either kind of link, never both. With "all" every node is also resolved indirectly,
		// and Merge combines the two.
		List<TraceNode> list = ((!(area == "all")) ? nodes.Where((TraceNode node) => !direct.ContainsKey(node.Key)).ToList() : nodes.ToList());
		Dictionary<(string,string),List<TraceLink>> indirect = await IndirectAsync(list, ct);
		return Merge(direct, indirect);
	}

	private static IQueryable<AllocationSide> AllocationSides(BeasDbContext context, bool madeFrom)
	{
		IQueryable<WorkOrderAllocationDB> source = context.WorkOrderAllocations.AsNoTracking();
		// made-from: the parent is the allocation's target, the child its source;
		// used-in: the other way round.
		if (madeFrom)
		{
			// For made-from the allocation's target is the parent and its source the child.
			return source.Select((WorkOrderAllocationDB z) => new AllocationSide
			{
				RunningNumber = z.RunningNumber,
				ParentItemCode = z.ToItemCode,
				ParentDistNumber = z.ToItem,
				ChildItemCode = z.FromItemCode,
				ChildDistNumber = z.FromItem,
				LinkedDocEntry = z.BaseDocEntry,
				LinkedLine = z.BaseLine,
				WoDocEntry = z.DocEntry,
				WoLine = z.LineNumber,
				BomPosition = z.BomPositionId
			});
		}
		// For used-in the linked document is the work order line itself, not the allocation's base
		// document.
		return source.Select((WorkOrderAllocationDB z) => new AllocationSide
		{
			RunningNumber = z.RunningNumber,
			ParentItemCode = z.FromItemCode,
			ParentDistNumber = z.FromItem,
			ChildItemCode = z.ToItemCode,
			ChildDistNumber = z.ToItem,
			LinkedDocEntry = z.DocEntry,
			LinkedLine = z.LineNumber,
			WoDocEntry = z.DocEntry,
			WoLine = z.LineNumber,
			BomPosition = z.BomPositionId
		});
	}

	// The WO movements of one document type; lines with BaseType E are left out.
	private static IQueryable<MovementLine> WorkOrderLines(BeasDbContext context, int docType)
	{
		IQueryable<MovementLine> source = ((docType != ReceiptDocType) ? context.GoodsIssueLines.AsNoTracking().Select((GoodsIssueLineDB l) => new MovementLine
		{
			DocEntry = l.DocEntry,
			LineNum = l.LineNum,
			ItemCode = l.ItemCode,
			WoDocEntry = l.WoId,
			WoLine = l.WoPosId,
			BomPosition = l.WoOperationId,
			BaseType = l.BeasBaseType
		}) : context.GoodsReceiptLines.AsNoTracking().Select((GoodsReceiptLineDB l) => new MovementLine
		{
			DocEntry = l.DocEntry,
			LineNum = l.LineNum,
			ItemCode = l.ItemCode,
			WoDocEntry = l.WoId,
			WoLine = l.WoPosId,
			BomPosition = l.WoOperationId,
			BaseType = l.BeasBaseType
		}));
		// Both WO keys must be positive, so unset or zero references drop out. A null BaseType
		// counts as not "E", so those lines stay in.
		return source.Where((MovementLine l) => l.WoDocEntry > 0 && l.WoLine > 0 && (l.BaseType ?? "") != "E");
	}

	// Part A — the direct wo-links of the wanted nodes.
	private async Task<Dictionary<(string,string),List<TraceLink>>> DirectAsync(IReadOnlyList<TraceNode> nodes, CancellationToken ct)
	{
		List<string> items = nodes.DistinctValues((TraceNode node) => node.ItemCode);
		List<string> distNumbers = nodes.DistinctValues((TraceNode node) => node.DistNumber);
		// With no item codes there is nothing to match, and the query is skipped.
		if (items.Count == 0)
		{
			return new Dictionary<(string, string), List<TraceLink>>();
		}
		HashSet<(string,string)> wanted = nodes.Select((TraceNode node) => node.Key).ToHashSet();
		// Item codes and batch numbers are filtered as separate lists, so the query can return
		// mixed pairs of a wanted item with another item's batch number. The wanted set keeps only
		// exact (item, batch) pairs; a null code compares as "".
		List<DirectLinkRow> rows = (await DirectLinksQuery(beasContext, madeFrom, items, distNumbers).ToListAsync(ct)).Where((DirectLinkRow row) => wanted.Contains((row.ParentItemCode ?? "", row.ParentDistNumber ?? ""))).ToList();
		Dictionary<(int,int,string,int),decimal> moved = await LinkedQuantitiesAsync(rows, ct);
		return rows.GroupBy((DirectLinkRow row) => (Item1: row.ParentItemCode ?? "", Item2: row.ParentDistNumber ?? "")).ToDictionary((IGrouping<(string,string),DirectLinkRow> group) => group.Key, (IGrouping<(string,string),DirectLinkRow> group) => DirectChildren(group, moved));
	}

	private async Task<Dictionary<(int,int,string,int),decimal>> LinkedQuantitiesAsync(List<DirectLinkRow> rows, CancellationToken ct)
	{
		// Only rows with a document, a line and a child system number can be looked up. The others
		// later make LinkedQuantity return null, or DirectLink give no quantity.
		List<DirectLinkRow> linked = rows.Where((DirectLinkRow row) => row.LinkedDocEntry.HasValue && row.LinkedLine.HasValue && row.ChildSysNumber.HasValue).ToList();
		if (linked.Count == 0)
		{
			return new Dictionary<(int, int, string, int), decimal>();
		}
		// Movements are keyed by (document, line, item, system number), with nulls read as 0 or
		// "". Repeated movements on one key are summed, and a null quantity adds nothing.
		return (await LinkedQuantitiesQuery(beasContext, madeFrom, linked.DistinctValues((DirectLinkRow row) => row.LinkedDocEntry.Value), linked.DistinctValues((DirectLinkRow row) => row.LinkedLine.Value), linked.DistinctValues((DirectLinkRow row) => row.ChildItemCode), linked.DistinctValues((DirectLinkRow row) => row.ChildSysNumber.Value)).ToListAsync(ct)).GroupBy((LinkedQuantityRow movement) => (movement.DocEntry ?? 0, movement.Line ?? 0, movement.ItemCode ?? "", movement.SysNumber ?? 0)).ToDictionary((IGrouping<(int,int,string,int),LinkedQuantityRow> group) => group.Key, (IGrouping<(int,int,string,int),LinkedQuantityRow> group) => group.Sum((LinkedQuantityRow movement) => movement.Quantity ?? 0m));
	}

	// A child batch may repeat in several allocation rows; its links collapse
	// into one, in a fixed order: by the first matching running number, then by
	// item code and batch number.
	private static List<TraceLink> DirectChildren(IEnumerable<DirectLinkRow> rows, Dictionary<(int,int,string,int),decimal> moved)
	{
		// Rows without a child item code or batch number are dropped before grouping.
		return (from @group in rows.Where((DirectLinkRow row) => !string.IsNullOrEmpty(row.ChildItemCode) && !string.IsNullOrEmpty(row.ChildDistNumber)).GroupBy((DirectLinkRow row) => (Item1: row.ChildItemCode, Item2: row.ChildDistNumber)).OrderBy((IGrouping<(string,string),DirectLinkRow> @group) => @group.Min((DirectLinkRow row) => row.RunningNumber)).ThenBy((IGrouping<(string,string),DirectLinkRow> @group) => @group.Key.Item1, StringComparer.Ordinal)
			.ThenBy((IGrouping<(string,string),DirectLinkRow> @group) => @group.Key.Item2, StringComparer.Ordinal)
			select DirectLink(@group.Key.Item1, @group.Key.Item2, @group.ToList(), moved)).ToList();
	}

	private static TraceLink DirectLink(string itemCode, string distNumber, List<DirectLinkRow> rows, Dictionary<(int,int,string,int),decimal> moved)
	{
		// The first non-null system number among the repeated rows stands for the batch. With
		// none, the link carries no quantity.
		int? num = rows.Select((DirectLinkRow row) => row.ChildSysNumber).FirstOrDefault((int? number) => number.HasValue);
		return new TraceLink
		{
			ItemCode = itemCode,
			DistNumber = distNumber,
			SysNumber = num,
			Quantity = ((!num.HasValue) ? null : LinkedQuantity(itemCode, num.Value, rows, moved)),
			LinkType = "direct"
		};
	}

	// The quantity actually moved between the linked documents: the movements'
	// signed deltas are summed and shown as a positive magnitude. Without a
	// resolvable document the link carries no quantity.
	private static decimal? LinkedQuantity(string itemCode, int sysNumber, List<DirectLinkRow> rows, Dictionary<(int,int,string,int),decimal> moved)
	{
		decimal num = 0m;
		foreach (var item in rows.Select((DirectLinkRow row) => (Document: row.LinkedDocEntry, Line: row.LinkedLine)).Distinct())
		{
			int? document = item.Document;
			int? line = item.Line;
			// One link without a resolvable document line, or without recorded movements, voids
			// the whole quantity instead of giving a partial sum. For example, lines with -5 and
			// -3 give 8, but if either line is missing the result is null.
			if (!document.HasValue || !line.HasValue || !moved.TryGetValue((document.Value, line.Value, itemCode, sysNumber), out var value))
			{
				return null;
			}
			num += value;
		}
		// Issues and receipts carry opposite signs, so the result is the magnitude. A sum of -8 is
		// shown as 8.
		return Math.Abs(num);
	}

	// Part B — indirect children of posted (non-standing) nodes, only for the
	// wanted indirect nodes.
	private async Task<Dictionary<(string,string),List<TraceLink>>> IndirectAsync(IReadOnlyList<TraceNode> nodes, CancellationToken ct)
	{
		// Standing-order nodes are left out of the indirect layer.
		List<TraceNode> posted = nodes.Where((TraceNode node) => !node.StandingOrder).ToList();
		if (posted.Count == 0)
		{
			return new Dictionary<(string, string), List<TraceLink>>();
		}
		List<string> items = posted.DistinctValues((TraceNode node) => node.ItemCode);
		List<int> sysNumbers = posted.DistinctValues((TraceNode node) => node.SysNumber.Value);
		List<NodePositionRow> positions = await NodePositionsQuery(beasContext, madeFrom, items, sysNumbers).ToListAsync(ct);
		// Without WO positions there are no batches to look up, and the second query is skipped.
		if (positions.Count == 0)
		{
			return new Dictionary<(string, string), List<TraceLink>>();
		}
		// The indirect layer resolves the whole tree at once: the WO positions
		// of all nodes in one query, their batches in one more.
		List<int> documents = positions.DistinctValues((NodePositionRow position) => position.WoDocEntry.Value);
		List<int> lines = positions.DistinctValues((NodePositionRow position) => position.WoLine.Value);
		List<PositionBatchRow> batches = await PositionBatchesQuery(beasContext, madeFrom, documents, lines).ToListAsync(ct);
		var positionIndex = positions.ToLookup((NodePositionRow p) => (p.ItemCode, p.SysNumber), (NodePositionRow p) => (p.WoDocEntry, p.WoLine));
		var batchIndex = batches.ToLookup((PositionBatchRow b) => (b.WoDocEntry, b.WoLine));
		Dictionary<(string,string),List<TraceLink>> result = new Dictionary<(string, string), List<TraceLink>>();
		foreach (TraceNode post in posted)
		{
			// Distinct keeps a position reached through several rows from adding its batches
			// twice.
			List<TraceLink> list = IndirectChildren(positionIndex[(post.ItemCode, post.SysNumber)].Distinct(), batchIndex);
			if (list.Count > 0)
			{
				// Nodes with no indirect children get no entry, so ContainsKey can be used to test
				// for links.
				result[post.Key] = list;
			}
		}
		return result;
	}

	// Children of one post: the batches consumed or routed at its WO positions,
	// identified by item code and batch number.
	private static List<TraceLink> IndirectChildren(IEnumerable<(int? WoDocEntry,int? WoLine)> positions, ILookup<(int?,int?),PositionBatchRow> batchesByPosition)
	{
		// Batches are ordered by their earliest log entry, and a null entry sorts last. Ties are
		// broken ordinally by item and then by batch number, so the order is stable across runs.
		return (from @group in positions.SelectMany((ValueTuple<int?,int?> position) => batchesByPosition[position]).Where((PositionBatchRow row) => !string.IsNullOrEmpty(row.ItemCode) && !string.IsNullOrEmpty(row.DistNumber)).GroupBy((PositionBatchRow row) => (Item1: row.ItemCode, Item2: row.DistNumber)).OrderBy((IGrouping<(string,string),PositionBatchRow> @group) => @group.Min((PositionBatchRow row) => row.LogEntry ?? int.MaxValue)).ThenBy((IGrouping<(string,string),PositionBatchRow> @group) => @group.Key.Item1, StringComparer.Ordinal)
			.ThenBy((IGrouping<(string,string),PositionBatchRow> @group) => @group.Key.Item2, StringComparer.Ordinal)
			select new TraceLink
			{
				ItemCode = @group.Key.Item1,
				DistNumber = @group.Key.Item2,
				SysNumber = @group.First().SysNumber,
				Quantity = Math.Abs(@group.Sum((PositionBatchRow row) => row.Quantity ?? 0m)),
				LinkType = "indirect"
			}).ToList();
	}

	// Per node each child batch keeps one link; a direct link wins over an
	// indirect one.
	private static Dictionary<(string,string),List<TraceLink>> Merge(Dictionary<(string,string),List<TraceLink>> direct, Dictionary<(string,string),List<TraceLink>> indirect)
	{
		// The lists are copied so that adding indirect links never changes the direct dictionary
		// passed in.
		Dictionary<(string,string),List<TraceLink>> dictionary = direct.ToDictionary((KeyValuePair<(string,string),List<TraceLink>> entry) => entry.Key, (KeyValuePair<(string,string),List<TraceLink>> entry) => entry.Value.ToList());
		foreach (KeyValuePair<(string,string),List<TraceLink>> item in indirect)
		{
			if (!dictionary.TryGetValue(item.Key, out var value))
			{
				value = (dictionary[item.Key] = new List<TraceLink>());
			}
			// Keys are taken before adding, so direct links stay first and an indirect duplicate
			// of a direct child is dropped.
			HashSet<(string,string)> known = value.Select((TraceLink link) => link.Key).ToHashSet();
			value.AddRange(item.Value.Where((TraceLink link) => !known.Contains(link.Key)));
		}
		return dictionary;
	}
}
