/*
 * Filters and enriches rows for the work-order status grid. ApplyRiskTagsFilter turns "riskTags"
 * entries of a JSON filter into query predicates over joined position, header and sales-order
 * rows, so that filtering runs in the database. ComputeGridDerivedFields sets a similar set of
 * tags in memory on the materialized DTOs. PopulateGridOperationProgress attaches routing progress
 * to each distinct position, opening a year-scoped context for each one. GetSalesOrderLinesAsync
 * lists the lines of a sales order together with stock data for each item.
 */
using System.Linq.Expressions;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models;
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.WoStatus;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Views.WoStatus;

public partial class WoStatusService : IWoStatusRepository
{
  /// <summary>
  /// Each array entry whose selector is "riskTags" adds its own Where clause, so several entries
  /// combine with AND. Entries with no value, an unknown tag or an unsupported strategy are
  /// skipped.
  /// </summary>
  private IQueryable<GridRow> ApplyRiskTagsFilter(IQueryable<GridRow> q, JsonElement? filterElement)
  {
    // A missing filter, or one that is not a JSON array, leaves the query unchanged.
    if (filterElement == null || !filterElement.HasValue
        || filterElement.Value.ValueKind != JsonValueKind.Array) return q;

    // Reading the date once gives every predicate the same day, even if the query spans midnight.
    var today = DateTime.Today;

    foreach (var entry in filterElement.Value.EnumerateArray())
    {
      if (!entry.TryGetProperty("selector", out var sel)) continue;
      if (sel.GetString()?.Trim() != "riskTags") continue;
      if (!entry.TryGetProperty("value", out var valElement)) continue;

      var tag = valElement.ToString();
      if (string.IsNullOrEmpty(tag)) continue;

      // The strategy defaults to "equalTo" when absent or null; any other strategy, such as
      // "contains", ignores the entry.
      var strategy = entry.TryGetProperty("strategy", out var s) ? s.GetString() ?? "equalTo" : "equalTo";
      if (strategy != "equalTo" && strategy != "is") continue;

      // When present, exclude must be a JSON boolean, because GetBoolean throws on any other kind.
      var exclude = entry.TryGetProperty("exclude", out var ex) && ex.GetBoolean();

      // The tag is lowercased before matching, and unmatched tags give null. DelayAlert uses a
      // correlated count of open routing rows with InWork 2, which becomes a subquery.
      Expression<Func<GridRow, bool>>? predicate = tag.ToLowerInvariant() switch
      {
        RiskTagDelayed => x =>
          !x.Pos.Closed
          && x.Pos.DeliveryDate.HasValue
          && x.Pos.DeliveryDate.Value.Date <= today,

        RiskTagDelayAlert => x =>
          !x.Pos.Closed
          && x.Pos.StartDate.HasValue
          && x.Pos.StartDate.Value.Date > today
          && _beasContext.WorkOrderRoutingStatus.Count(r =>
              r.PositionType == MasterPositionType
              && r.DocEntry == x.Pos.DocEntry
              && r.LineNumber == x.Pos.LineNumber
              && r.InWork == 2
              && r.Closed == 0) == 0,

        RiskTagQuantityRisk => x =>
          x.Pos.Closed
          && (x.Pos.QuantityMade ?? 0m) < (x.Pos.QuantityPlanned ?? 0m),

        RiskTagBlocked => x => x.Header.Locked,

        _ => null
      };

      if (predicate == null) continue;

      if (exclude)
      {
        // Negating the body under the original parameter keeps a single lambda that the provider
        // can still translate.
        var param = predicate.Parameters[0];
        predicate = Expression.Lambda<Func<GridRow, bool>>(
          Expression.Not(predicate.Body), param);
      }

      q = q.Where(predicate);
    }

    return q;
  }

  /// <summary>
  /// Each distinct (WoId, WoPosId) pair costs one context and one query. The context is scoped by
  /// WoId.
  /// </summary>
  private async Task PopulateGridOperationProgress(List<WoStatusGridRowDto> rows, CancellationToken cancellationToken)
  {
    var keys = rows
      .Select(r => new { r.WoId, r.WoPosId })
      .Distinct()
      .ToList();

    foreach (var k in keys)
    {
      await using var ctx = await _beasContext.CreateYearScopedContextAsync(k.WoId, cancellationToken);

      var linked = await ctx.WorkOrderRoutingStatus
        .Where(r => r.PositionType == MasterPositionType && r.DocEntry == k.WoId && r.LineNumber == k.WoPosId)
        .Select(r => new { r.DocEntry, r.LineNumber, r.LineNumber2, r.InWork, r.Closed })
        .ToListAsync(cancellationToken);

      // Every row here shares one key, so the dictionary holds at most one entry.
      var byPos = linked
        .GroupBy(x => (x.DocEntry, x.LineNumber))
        .ToDictionary(
          g => g.Key,
          g =>
          {
            var rows2 = g.ToList();
            var cnt = rows2.Count;
            // OrderCapacity counts all operations, but only the first 10 by LineNumber2 are
            // returned. For example, 14 operations give a capacity of 14 and 10 results.
            var slice = rows2.OrderBy(x => x.LineNumber2).Take(10).ToList();
            return new
            {
              OrderCapacity = cnt,
              Results = slice.Select(x =>
              {
                int stage;
                // Mapping: InWork 2 with Closed 1 gives 3; InWork 1 with Closed 0 gives 2; InWork
                // 2 with Closed 0 gives 1; anything else gives 0.
                if (x.InWork == 2 && x.Closed == 1)
                  stage = 3;
                else if (x.InWork == 1 && x.Closed == 0)
                  stage = 2;
                else if (x.InWork == 2 && x.Closed == 0)
                  stage = 1;
                else
                  stage = 0;

                var item = new WorkOrderProgressResultDto
                {
                  WoId = x.DocEntry,
                  WoPosId = x.LineNumber,
                  WoOperationId = x.LineNumber2,
                  ProgressionId = stage
                };
                return item;
              }).ToList()
            };
          });

      // Rows with the same key receive the same result list instance.
      foreach (var r in rows.Where(x => x.WoId == k.WoId && x.WoPosId == k.WoPosId))
      {
        if (byPos.TryGetValue((k.WoId, k.WoPosId), out var payload))
        {
          r.OrderCapacity = payload.OrderCapacity;
          r.WorkOrderProgress = payload.Results;
        }
        else
        {
          // A position with no routing rows gets a capacity of 0 and an empty list, never null.
          r.OrderCapacity = 0;
          r.WorkOrderProgress = new List<WorkOrderProgressResultDto>();
        }
      }
    }
  }

  /// <summary>
  /// Overwrites any existing tags; it must run after rows are loaded, and its results do not depend
  /// on the query filter.
  /// </summary>
  private static void ComputeGridDerivedFields(List<WoStatusGridRowDto> rows)
  {
    var today = DateTime.Today;

    foreach (var r in rows)
    {
      // For example, made 5 and planned 8 gives "5/8".
      r.QuantitySummary = $"{r.QuantityMade}/{r.QuantityPlanned}";

      r.RiskTags = [];

      if (r.IsClosed == 0
          && r.WoDeliveryDate.HasValue
          && r.WoDeliveryDate.Value.Date <= today)
        r.RiskTags.Add("Delayed");

      if (r.IsClosed == 0
          && r.PlanStartDate.HasValue
          && r.PlanStartDate.Value.Date > today
          && r.WoStatus == 0)
        r.RiskTags.Add("DelayAlert");

      // Flags a closed position that delivered less than planned.
      if (r.IsClosed == 1 && r.QuantityMade < r.QuantityPlanned)
        r.RiskTags.Add("QuantityRisk");

      if (r.IsBlocked == 1)
        r.RiskTags.Add("Blocked");
    }
  }

  public async Task<List<SalesOrderLineLookupDto>> GetSalesOrderLinesAsync(int soNumber, CancellationToken cancellationToken)
  {
    // The context is scoped by the sales order number. The joins are inner, so a missing link,
    // item or stock row drops that line.
    await using var ctx = await _beasContext.CreateYearScopedContextAsync(soNumber, cancellationToken);

    var q =
      from so in ctx.SalesOrder
      where so.DocNum == soNumber
      join x in ctx.SoLink on new { so.DocNum, so.DocEntry } equals new { x.DocNum, x.DocEntry }
      join si in ctx.SalesOrderItem on x.TargetDocEntry equals si.DocEntry
      join s in ctx.Stock on si.ItemCode equals s.ItemCode
      select new SalesOrderLineLookupDto
      {
        SoId = so.DocNum,
        SoLineId = si.LineNum,
        ItemCode = si.ItemCode ?? string.Empty,
        Description = s.Item ?? string.Empty,
        Priority = s.FkPriority,
        Quantity = si.Quantity,
        QuantityMade = si.QuantityMade
      };

    return await q.ToListAsync(cancellationToken);
  }

  /// <summary>
  /// The joined entity shape that the risk-tag predicates are written against.
  /// </summary>
  private sealed class GridRow
  {
    public required WorkOrderPositionDB Pos { get; init; }
    public required WorkOrderDB Header { get; init; }
    public required Models.SalesOrder.SalesOrderDB So { get; init; }
  }
}
