/*
 * Turns trace nodes into a result DTO. Item rows are loaded once for all nodes, and nodes are
 * split into serial and batch by the item's ManageSerialNumbers flag. Master rows for each group
 * come from separate queries and are merged into one lookup by item and distribution number, and
 * each node is then mapped through those lookups. Deliveries are found last from the mapped nodes'
 * SysNumber values. All queries are untracked and awaited one after another on the injected
 * context.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BatchTracing;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.BatchTracing;

/// <summary>
/// Item columns the node mapping needs; ManageSerialNumbers decides serial versus batch handling.
/// </summary>
internal sealed class NodeItemRow

{

	public string? ItemCode { get; set; }

	public string? ItemName { get; set; }

	public string? InventoryUoM { get; set; }

	public string? ManageSerialNumbers { get; set; }
}

/// <summary>
/// One batch or serial master row; AbsEntry breaks ties when rows share an item and distribution
/// number.
/// </summary>
internal sealed class NodeMasterRow
{

	public string? ItemCode { get; set; }

	public string? DistNumber { get; set; }

	public int AbsEntry { get; set; }

	public int? SysNumber { get; set; }

	public string? MnfSerial { get; set; }

	public string? Version { get; set; }

	public string? Status { get; set; }
}

internal sealed partial class BatchTraceNodeDetails(BeasDbContext beasContext)
{

	private const int DeliveryDocType = 15;

	public async Task<BatchTraceResultDto> BuildAsync(
		IReadOnlyList<TraceNode> nodes,
		bool truncated,
		BatchTraceSettings settings,
		CancellationToken ct)
	{
		List<string> itemCodes = nodes.DistinctValues(node => node.ItemCode);
		List<NodeItemRow> itemRows = await ItemsQuery(beasContext, itemCodes).ToListAsync(ct);
		// Grouping before ToDictionary keeps the first row per code, so duplicate item rows do not
		// make ToDictionary throw.
		Dictionary<string, NodeItemRow> items = itemRows
			.GroupBy(item => item.ItemCode ?? "")
			.ToDictionary(group => group.Key, group => group.First());
		// A node whose item row is missing counts as batch, because IsSerial returns false for it.
		List<TraceNode> serialNodes = nodes.Where(node => IsSerial(items, node.ItemCode)).ToList();
		List<TraceNode> batchNodes = nodes.Except(serialNodes).ToList();
		List<NodeMasterRow> batchMasters = await MastersAsync(
			batchNodes, BatchMastersQuery, ct);
		List<NodeMasterRow> serialMasters = await MastersAsync(
			serialNodes, SerialMastersQuery, ct);
		Dictionary<(string Item, string Dist), NodeMasterRow> masters =
			ByNumber(batchMasters, serialMasters);
		List<BatchTraceNodeDto> dtos = nodes
			.Select(node => ToDto(node, items, masters))
			.ToList();
		// Deliveries run after mapping because they read the SysNumber that ToDto takes from the
		// master row, falling back to the node's own.
		return new BatchTraceResultDto
		{
			Nodes = dtos,
			Deliveries = await DeliveriesAsync(dtos, ct),
			Truncated = truncated,
			MaxLevel = settings.MaxLevel,
			MaxRows = settings.MaxRows,
		};
	}

	internal static IQueryable<NodeItemRow> ItemsQuery(BeasDbContext context, List<string> itemCodes)
	{
		return context.Items
			.AsNoTracking()
			.Where(item => itemCodes.Contains(item.ItemCode))
			.Select(item => new NodeItemRow
			{
				ItemCode = item.ItemCode,
				ItemName = item.ItemName,
				InventoryUoM = item.InventoryUoMCode,
				ManageSerialNumbers = item.ManageSerialNumbers,
			});
	}

	/// <summary>
	/// Status is left unset here; ToDto drops Status for serial items anyway.
	/// </summary>
	internal static IQueryable<NodeMasterRow> SerialMastersQuery(
		BeasDbContext context, List<string> itemCodes, List<string> distNumbers)
	{
		return context.SerialNumbers
			.AsNoTracking()
			.Where(serial => itemCodes.Contains(serial.ItemCode)
				&& distNumbers.Contains(serial.DistNumber))
			.Select(serial => new NodeMasterRow
			{
				ItemCode = serial.ItemCode,
				DistNumber = serial.DistNumber,
				AbsEntry = serial.AbsEntry,
				SysNumber = serial.SysNumber,
				MnfSerial = serial.MnfSerial,
				Version = serial.Version,
			});
	}

	/// <summary>
	/// Keys nodes by item code and SysNumber, keeping the first node per key, and returns an empty
	/// list without querying when no node has a SysNumber. The query matches codes and numbers
	/// independently, so rows are filtered back to exact keys. Quantities are then summed per
	/// document line, item and SysNumber, and zero sums are dropped: rows of -5 and +2 give -3,
	/// reported as 3, while -4 and +4 vanish. Ordinal ordering keeps the list independent of
	/// culture.
	/// </summary>
	private async Task<IReadOnlyList<BatchTraceDeliveryDto>> DeliveriesAsync(
		IReadOnlyList<BatchTraceNodeDto> nodes, CancellationToken ct)
	{
		var bySysNumber = nodes
			.Where(node => node.SysNumber != null)
			.GroupBy(node => (node.ItemCode, node.SysNumber!.Value))
			.ToDictionary(group => group.Key, group => group.First());
		if (bySysNumber.Count == 0)
		{
			return Array.Empty<BatchTraceDeliveryDto>();
		}
		List<string> itemCodes = bySysNumber.Keys.DistinctValues(key => key.ItemCode);
		List<int> sysNumbers = bySysNumber.Keys.DistinctValues(key => key.Item2);
		List<NodeDeliveryRow> rows = await DeliveriesQuery(beasContext, itemCodes, sysNumbers)
			.ToListAsync(ct);
		return rows
			.Where(row => bySysNumber.ContainsKey(
				(row.ItemCode ?? "", row.SysNumber.GetValueOrDefault())))
			.GroupBy(row => (row.DocEntry, row.LineNum, row.ItemCode ?? "",
				row.SysNumber.GetValueOrDefault()))
			.Select(group => ToDelivery(
				group.First(),
				group.Sum(row => row.Quantity.GetValueOrDefault()),
				bySysNumber[(group.Key.Item3, group.Key.Item4)]))
			.Where(delivery => delivery.Quantity != 0M)
			.OrderBy(delivery => delivery.DocEntry)
			.ThenBy(delivery => delivery.Line)
			.ThenBy(delivery => delivery.ItemCode, StringComparer.Ordinal)
			.ThenBy(delivery => delivery.DistNumber, StringComparer.Ordinal)
			.ToList();
	}

	/// <summary>
	/// Document fields come from the group's first row, and item fields come from the matched node.
	/// Line is one-based from VisOrder, or from LineNum when VisOrder is null: VisOrder 0 gives 1.
	/// A missing DocNum becomes 0.
	/// </summary>
	private static BatchTraceDeliveryDto ToDelivery(
		NodeDeliveryRow row, decimal quantity, BatchTraceNodeDto node)
	{
		return new BatchTraceDeliveryDto
		{
			DocEntry = row.DocEntry,
			DocNum = row.DocNum ?? 0,
			Line = (row.VisOrder ?? row.LineNum) + 1,
			DocDate = row.DocDate,
			CardCode = row.CardCode,
			CardName = row.CardName,
			Address = row.Address,
			Address2 = row.Address2,
			ItemCode = node.ItemCode,
			DistNumber = node.DistNumber,
			AbsEntry = node.AbsEntry,
			IsSerial = node.IsSerial,
			Quantity = Math.Abs(quantity),
			InventoryUoM = node.InventoryUoM,
		};
	}

	/// <summary>
	/// A node without an item row gets a null name and unit and IsSerial false. A node without a
	/// master keeps its own SysNumber and has null AbsEntry, MnfSerial and Version.
	/// </summary>
	private static BatchTraceNodeDto ToDto(
		TraceNode node,
		Dictionary<string, NodeItemRow> items,
		Dictionary<(string Item, string Dist), NodeMasterRow> masters)
	{
		NodeItemRow? item = items.GetValueOrDefault(node.ItemCode);
		bool serial = IsSerial(items, node.ItemCode);
		NodeMasterRow? master = masters.GetValueOrDefault((node.ItemCode, node.DistNumber));
		return new BatchTraceNodeDto
		{
			NodeId = node.NodeId,
			ParentNodeId = node.Parent?.NodeId,
			Level = node.Level,
			ItemCode = node.ItemCode,
			ItemName = item?.ItemName,
			DistNumber = node.DistNumber,
			SysNumber = master?.SysNumber ?? node.SysNumber,
			AbsEntry = master?.AbsEntry,
			IsSerial = serial,
			MnfSerial = master?.MnfSerial,
			Quantity = node.Quantity,
			InventoryUoM = item?.InventoryUoM,
			Version = master?.Version,
			Status = serial ? null : master?.Status,
			LinkType = node.LinkType,
			NotExpanded = node.NotExpanded,
		};
	}

	/// <summary>
	/// Only the exact value "Y" counts; a missing item or any other value gives false.
	/// </summary>
	private static bool IsSerial(Dictionary<string, NodeItemRow> items, string itemCode)
	{
		return items.GetValueOrDefault(itemCode)?.ManageSerialNumbers == "Y";
	}

	/// <summary>
	/// Across both lists, the master with the smallest AbsEntry wins per item and distribution
	/// number: entries 12 and 7 keep 7. Null codes and numbers are keyed as empty strings.
	/// </summary>
	private static Dictionary<(string Item, string Dist), NodeMasterRow> ByNumber(
		List<NodeMasterRow> batches, List<NodeMasterRow> serials)
	{
		return batches.Concat(serials)
			.GroupBy(master => (master.ItemCode ?? "", master.DistNumber ?? ""))
			.ToDictionary(group => group.Key, group => group.OrderBy(master => master.AbsEntry).First());
	}

	/// <summary>
	/// An empty node list skips the query. Codes and numbers go as separate lists, so pairs no node
	/// holds can come back; they are never read because lookups use exact pairs.
	/// </summary>
	private async Task<List<NodeMasterRow>> MastersAsync(
		IReadOnlyList<TraceNode> nodes,
		Func<BeasDbContext, List<string>, List<string>, IQueryable<NodeMasterRow>> query,
		CancellationToken ct)
	{
		if (nodes.Count == 0)
		{
			return [];
		}
		List<string> itemCodes = nodes.DistinctValues(node => node.ItemCode);
		List<string> distNumbers = nodes.DistinctValues(node => node.DistNumber);
		return await query(beasContext, itemCodes, distNumbers).ToListAsync(ct);
	}
}
