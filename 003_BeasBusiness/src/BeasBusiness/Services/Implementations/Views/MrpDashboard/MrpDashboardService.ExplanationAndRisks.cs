using System.Linq.Expressions;
using System.Text.RegularExpressions;

using BeasBusiness.Models.Views.MrpDashboard;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

using Sap.Data.Hana;

namespace BeasBusiness.Services.Implementations.Views.MrpDashboard;

public partial class MrpDashboardService : IMrpDashboardRepository
{
	/// <summary>
	/// Extracts the work order document entry and position from the name of a work-order-scoped demand line.
	/// </summary>
	internal static (int DocEntry, int Position)? ParseWorkOrder(string? name)
	{
		if (string.IsNullOrEmpty(name))
		{
			return null;
		}

		var match = WorkOrderName.Match(name);
		if (!match.Success)
		{
			return null;
		}

		// The regex is expected to capture two digit groups. int.Parse throws if a group does not
		// fit in an int.
		return (int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
	}

	private static string WorkOrderKey(int docEntry, int lineNumber) => $"{docEntry}-{lineNumber}";

	private static string ItemKey(string? itemCode, string? itemVersion) => itemCode + "|" + itemVersion;

	private static bool IsYes(string? flag) => flag == "J" || flag == "Y";

	/// <summary>
	/// Replenishment-health state, worst first.
	/// </summary>
	private static string HealthState(ResultRow row)
	{
		// The checks run in order, so a negative balance always reports as shortage, even when it
		// is also below the minimum. A level of zero or less counts as unset and skips its check.
		if (row.Balance < 0) return "shortage";
		if (row.MinLevel > 0 && row.Balance < row.MinLevel) return "belowMinimum";
		if (row.MaxLevel > 0 && row.Balance > row.MaxLevel) return "overMaximum";
		return "healthy";
	}

	/// <summary>
	/// Unit price: the item's price when positive, with its average price as the fallback.
	/// </summary>
	private static decimal UnitPrice(ResultRow row) => row.Price > 0 ? row.Price!.Value : row.AvgPrice ?? 0;

	/// <summary>
	/// The line-level lead time takes precedence over the item's lead time. When both are missing,
	/// the lead time is 0 days.
	/// </summary>
	private static int EffectiveLeadTime(ResultRow row) => row.LeadTime ?? row.ItemLeadTime ?? 0;

	private static DateTime MondayOf(DateTime date)
	{
		// DayOfWeek counts Sunday as 0. Shifting by 6 mod 7 makes Monday 0, so a Sunday moves back
		// 6 days to the Monday before it.
		var offset = ((int)date.DayOfWeek + 6) % 7;
		return date.Date.AddDays(-offset);
	}

	public async Task<MrpDashboardExplanationDto?> GetExplanationAsync(int scenarioId, string? itemCode, string? itemVersion, CancellationToken cancellationToken)
	{
		// The null-forgiving operators assume both arguments are supplied. A null here throws
		// before any query runs.
		var code = itemCode!.Trim();
		var version = itemVersion!.Trim();

		// The same item code may live under several versions; the selected one is explained, else the first.
		var rows = await LoadResultsAsync(scenarioId, [code], cancellationToken);
		// Falls back to the first row when the requested version is absent. The header's own code
		// and version then drive every later query.
		var header = rows.FirstOrDefault(r => r.ItemVersion == version) ?? rows.FirstOrDefault();
		if (header is null)
		{
			return null;
		}

		var lines = await LoadDetailsAsync(scenarioId, header.ItemCode!, header.ItemVersion!, cancellationToken);

		var workOrderProducts = await LoadWorkOrderProductsAsync(lines.Where(l => l.HasWorkOrder).Select(l => l.WorkOrder), cancellationToken);

		// Parts naming another item are candidate parent codes; the first of them that is the item itself or resolves
		// to an item of this scenario is the parent, with the product behind a work order or the text after the last
		// comma as fallback.
		var candidates = lines.Select(line => PegCandidatesOf(line, workOrderProducts)).ToList();

		// The header item is excluded from the lookup because its own row is already loaded.
		// Fallbacks are looked up too, so their names and states can be shown.
		var pegItems = await LoadResultsByItemAsync(scenarioId, candidates.SelectMany(c => c.Fallback is null ? c.Codes : c.Codes.Append(c.Fallback)).Where(code => code != header.ItemCode), cancellationToken);
		// The item itself wins among the named codes even though it was left out of the lookup. It
		// is mapped to no peg later in ToExplanationLine. When no named code matches, the fallback
		// is used even if it is not an item of this scenario.
		var pegged = candidates.Select(c => new PeggedLine(c.Line, c.Codes.FirstOrDefault(code => code == header.ItemCode || pegItems.ContainsKey(code)) ?? c.Fallback)).ToList();

		return new MrpDashboardExplanationDto
		{
			ScenarioId = scenarioId,
			ItemCode = header.ItemCode,
			ItemVersion = header.ItemVersion,
			ItemName = header.ItemName,
			ProcurementMethod = header.ProcurementMethod,
			Uom = header.Uom,
			State = HealthState(header),
			OnHand = header.OnHand,
			Balance = header.Balance,
			MinLevel = header.MinLevel,
			MaxLevel = header.MaxLevel,
			Reservation = header.Reservation,
			LeadTime = EffectiveLeadTime(header),
			UnitPrice = UnitPrice(header),
			Lines = pegged.Select(p => ToExplanationLine(p, header.ItemCode!, pegItems)).ToList()
		};
	}

	/// <summary>
	/// The items a demand line could be pegged to. Only sales demand is pegged: a work-order component
	/// demand falls back to the product of its work order, any other demand offers the codes named after
	/// its commas, with the text after the last comma as the fallback.
	/// </summary>
	private static PegCandidates PegCandidatesOf(DetailRow line, Dictionary<string, string> workOrderProducts)
	{
		// Supply lines and non-sales demand get no candidates and no fallback, so they always end
		// up without a peg.
		if (!line.IsDemand || line.FlowType != "S")
		{
			return new PegCandidates(line, [], null);
		}

		// A work-order component row carries no parent reference on the line itself: its order is named on the row.
		if (line.IsWorkOrderComponentDemand)
		{
			// When the row has no work order, or the order's product is not in the map, the
			// fallback is null and the line stays unpegged.
			var product = line.HasWorkOrder ? workOrderProducts.GetValueOrDefault(WorkOrderKey(line.WorkOrder, line.WorkOrderPosition)) : null;
			return new PegCandidates(line, [], product);
		}

		return new PegCandidates(line, NamedParentCodes(line.Name), TextAfterLastComma(line.Name));
	}

	/// <summary>
	/// The item codes a demand line names after each comma, also without a trailing order reference. Codes are
	/// offered longest first, since an item code holding the same text as a longer one would otherwise shadow it.
	/// </summary>
	private static List<string> NamedParentCodes(string? name)
	{
		var codes = new List<string>();
		if (string.IsNullOrEmpty(name))
		{
			return codes;
		}

		// Each ", " starts a new part that runs to the end of the name. "Order, A, B" therefore
		// yields "A, B" and "B", and each of them is a candidate.
		for (var comma = name.IndexOf(", ", StringComparison.Ordinal); comma >= 0; comma = name.IndexOf(", ", comma + 1, StringComparison.Ordinal))
		{
			var part = name[(comma + 2)..].Trim();
			codes.Add(part);

			// A part carrying its order reference ("DV117 (DV/1/0003)") also names the bare item code.
			var openParen = part.EndsWith(')') ? part.LastIndexOf(" (", StringComparison.Ordinal) : -1;
			if (openParen > 0)
			{
				codes.Add(part[..openParen].TrimEnd());
			}
		}

		// Empty parts are dropped and duplicates collapse. Longer codes come first, so "DV117-A"
		// is tried before "DV117" when the name holds both.
		return [.. codes.Where(code => code.Length > 0).Distinct().OrderByDescending(code => code.Length)];
	}

	private static string? TextAfterLastComma(string? name)
	{
		// This splits on a bare ',', not on ", " as NamedParentCodes does. A name without any
		// comma, or with nothing after the last one, gives no fallback.
		var comma = name?.LastIndexOf(',') ?? -1;
		if (comma < 0)
		{
			return null;
		}

		var text = name![(comma + 1)..].Trim();
		return text.Length == 0 ? null : text;
	}

	private static MrpDashboardExplanationLineDto ToExplanationLine(PeggedLine pegged, string itemCode, Dictionary<string, ResultRow> pegItems)
	{
		var line = pegged.Line;
		// A line pegged to the item being explained shows no parent.
		var pegItemCode = pegged.PegItemCode == itemCode ? null : pegged.PegItemCode;
		var pegItem = pegItemCode is null ? null : pegItems.GetValueOrDefault(pegItemCode);

		return new MrpDashboardExplanationLineDto
		{
			Position = line.Position,
			FlowType = line.FlowType,
			TableRef = line.TableRef,
			Name = line.Name,
			Info = line.Info,
			Date = line.Date,
			RequirementDate = line.RequirementDate,
			Inflow = line.Inflow,
			Outflow = line.Outflow,
			BalanceBefore = line.BalanceBefore,
			BalanceAfter = line.BalanceAfter,
			Supplier = line.Supplier?.Trim(),
			WhsCode = line.WhsCode?.Trim(),
			Approved = IsYes(line.Approved),
			DocEntry = line.DocEntry,
			LineNum = line.LineNum,
			DemandQty = line.DemandQty,
			CoveredQty = line.CoveredQty,
			WorkOrderId = line.HasWorkOrder ? line.WorkOrder : null,
			WorkOrderPosition = line.HasWorkOrder ? line.WorkOrderPosition : null,
			PegItemCode = pegItemCode,
			PegItemName = pegItem?.ItemName,
			PegItemBalance = pegItem?.Balance,
			PegItemState = pegItem is null ? null : HealthState(pegItem)
		};
	}

	private async Task<List<MrpDashboardRiskItemDto>> LoadRiskItemsAsync(int scenarioId, Dictionary<int, string> groupNames, DateTime today, CancellationToken cancellationToken)
	{
		var rows = MostAtRisk(await LoadAtRiskResultsAsync(scenarioId, cancellationToken));
		if (rows.Count == 0)
		{
			return [];
		}

		var details = await LoadDetailsOfItemsAsync(scenarioId, rows.Select(r => r.ItemCode).Distinct().ToList(), cancellationToken);
		var detailsByItem = details
			.GroupBy(d => ItemKey(d.ItemCode, d.ItemVersion))
			.ToDictionary(g => g.Key, g => g.ToList());

		var supplierNames = await LoadSupplierNamesAsync(rows.Select(r => r.CardCode), cancellationToken);

		return [.. rows.Select(row => ToRiskItem(row, HealthState(row), detailsByItem.GetValueOrDefault(ItemKey(row.ItemCode, row.ItemVersion)) ?? [], groupNames, supplierNames, today))];
	}

	/// <summary>
	/// The most urgent items, ranked by state, then deviation value, then deviation quantity, then item
	/// code and version; at most <see cref="MaxRiskItems"/> of them.
	/// </summary>
	private static List<ResultRow> MostAtRisk(List<ResultRow> atRisk)
	{
		// The state rank puts the worst state first. Ties are broken by the value at risk, then by
		// quantity, and finally by an ordinal code and version sort, so the Take cut is
		// deterministic.
		return [.. atRisk
			.OrderBy(r => StateRank(HealthState(r)))
			.ThenByDescending(r => DeviationQuantity(r) * UnitPrice(r))
			.ThenByDescending(DeviationQuantity)
			.ThenBy(r => r.ItemCode, StringComparer.Ordinal)
			.ThenBy(r => r.ItemVersion, StringComparer.Ordinal)
			.Take(MaxRiskItems)];
	}

	private static MrpDashboardRiskItemDto ToRiskItem(ResultRow row, string state, List<DetailRow> lines, Dictionary<int, string> groupNames, Dictionary<string, string?> supplierNames, DateTime today)
	{
		// The details are expected in date order. The first line whose running balance turns
		// negative marks the shortage date.
		var firstShortageDate = lines.FirstOrDefault(l => l.BalanceAfter < 0)?.Date;
		var leadTime = EffectiveLeadTime(row);
		var unitPrice = UnitPrice(row);
		var deviation = DeviationQuantity(row);

		var (action, urgency, orderByDate) = Recommend(state, row.ProcurementMethod, firstShortageDate, leadTime, today);

		var cardCode = row.CardCode?.Trim();

		return new MrpDashboardRiskItemDto
		{
			ItemCode = row.ItemCode,
			ItemVersion = row.ItemVersion,
			ItemName = row.ItemName,
			GroupCode = row.GroupCode is null ? null : row.GroupCode.Value,
			GroupName = row.GroupCode is null ? null : groupNames.GetValueOrDefault(row.GroupCode.Value),
			ProcurementMethod = row.ProcurementMethod,
			Uom = row.Uom,
			State = state,
			Action = action,
			Urgency = urgency,
			OnHand = row.OnHand,
			Reservation = row.Reservation,
			PurchaseInflow = row.PurchaseInflow,
			ProductionInflow = row.ProductionInflow,
			ProductionOutflow = row.ProductionOutflow,
			SalesDemand = row.SalesDemand,
			Balance = row.Balance,
			MinLevel = row.MinLevel,
			MaxLevel = row.MaxLevel,
			OrderQuantity = row.OrderQuantity,
			ShortageQuantity = deviation,
			ShortageValue = deviation * unitPrice,
			UnitPrice = unitPrice,
			LeadTime = leadTime,
			Supplier = string.IsNullOrEmpty(cardCode) ? null : cardCode,
			SupplierName = string.IsNullOrEmpty(cardCode) ? null : supplierNames.GetValueOrDefault(cardCode),
			FirstDemand = row.FirstDemand,
			RequirementDate = row.RequirementDate,
			FirstShortageDate = firstShortageDate,
			DaysToShortage = firstShortageDate is null ? null : (firstShortageDate.Value.Date - today).Days,
			OrderByDate = orderByDate,
			DemandLines = lines.Count(l => l.IsDemand),
			SupplyLines = lines.Count(l => l.IsSupply),
			Priority = row.Priority,
			Causes = BuildCauses(lines),
			Weeks = row.WeekValues()
		};
	}

	private static List<MrpDashboardCauseShareDto> BuildCauses(List<DetailRow> lines)
	{
		// Percentages are taken against all outflow, while only demand lines are grouped. If
		// non-demand lines also carry outflow, the shares sum to less than 100.
		var totalDemand = lines.Sum(l => l.Outflow);
		if (totalDemand <= 0)
		{
			return [];
		}

		return [.. lines
			.Where(l => l.IsDemand)
			.GroupBy(l => l.FlowType ?? string.Empty)
			.Select(g => new MrpDashboardCauseShareDto
			{
				FlowType = g.Key,
				Quantity = g.Sum(l => l.Outflow),
				Percent = Math.Round(g.Sum(l => l.Outflow) * 100m / totalDemand, 1),
				Lines = g.Count()
			})
			.OrderByDescending(c => c.Quantity)];
	}

	/// <summary>
	/// Maps a state to the action the planner must take, the urgency of that action, and —
	/// where an order is needed — the latest date to place it by (the first shortage date minus
	/// the lead time for a shortage, today for an item below its minimum).
	/// </summary>
	private static (string Action, string Urgency, DateTime? OrderByDate) Recommend(string state, string? procurementMethod, DateTime? firstShortageDate, int leadTime, DateTime today)
	{
		if (state == "shortage")
		{
			var action = procurementMethod == MakeProcurement ? "produce" : "purchase";
			// Without a shortage date, today is the due date. Example: due on the 20th with a lead
			// time of 5 gives an order-by date of the 15th.
			var due = (firstShortageDate ?? today).Date;
			var orderBy = due.AddDays(-leadTime);
			return (action, UrgencyFor(due, orderBy, today), orderBy);
		}

		if (state == "belowMinimum")
		{
			// Below-minimum stock is always ordered by today. Its urgency reflects only whether
			// the lead time exceeds the soon window.
			return ("replenish", leadTime > SoonWindowDays ? "soon" : "planned", today);
		}

		// "overMaximum" and "healthy" both fall through to "reduce".
		return ("reduce", "planned", null);
	}

	/// <summary>
	/// Urgency of an order: <c>overdue</c> when the due date has passed, <c>now</c> when the order-by date
	/// is reached, <c>soon</c> when it falls within the soon window, and <c>planned</c> for everything later.
	/// </summary>
	private static string UrgencyFor(DateTime due, DateTime orderBy, DateTime today)
	{
		// Overdue is checked before now, so a passed due date outranks a passed order-by date.
		if (due < today) return "overdue";
		if (orderBy <= today) return "now";
		if (orderBy <= today.AddDays(SoonWindowDays)) return "soon";
		return "planned";
	}
}
