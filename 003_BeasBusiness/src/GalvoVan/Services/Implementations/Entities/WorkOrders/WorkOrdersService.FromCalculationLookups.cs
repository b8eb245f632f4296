/*
 * Collects the lookup data needed to create a work order from a precalculation and its structure
 * rows, and returns it as one WorkOrderFromCalculationLookups object. Codes from the rows are
 * gathered first. Each code list then drives one read-only query against beasContext for items,
 * active unit-of-measure group lines, time types, tools or resources. Any query whose code list is
 * empty is skipped and leaves an empty dictionary.
 */
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.WorkOrders.FromCalculation;
using BeasBusiness.Services.Repositories.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Security.Principal;
using static System.Runtime.InteropServices.JavaScript.JSType;
using Microsoft.AspNetCore.Http.Metadata;
using System.Threading;
using BeasBusiness.Models.Resource;
using System.Linq.Expressions;
using System.Windows;
using System.Runtime;
using BeasBusiness.Models.Item;
using System.Net.Sockets;
using BeasBusiness.Models.UnitOfMeasure.UomGroup.UomGroupLine;
using BeasBusiness.Models.UnitOfMeasure;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.TimeType;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.Attachment;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
  public partial class WorkOrdersService : IWorkOrdersRepository
  {
    // Alle Nachschlagedaten, die der Init-Schritt aus SAP und dem uebergebenen Arbeitsplan benoetigt.
    

    private async Task<WorkOrderFromCalculationLookups> LoadWorkOrderFromCalculationLookupsAsync(List<PrecalculationStructureDB> structure, PrecalculationDB calculation, CancellationToken ct)
    {
      // Die für die Einsteuerung benötigten Nachschlagedaten aus SAP: das Fertigungslager der Vorkalkulation, die Standardlager der Artikel und
      // — je Artikel, der im Arbeitsplan mit einer anderen als seiner Basismengeneinheit erfasst wurde — die aktiven Mengeneinheiten seiner Mengeneinheiten-Gruppe.
      var itemCodes = structure.Select(r => r.ItemCode?.Trim()).Append(calculation.ItemCode?.Trim()
        ).Where(c => !string.IsNullOrEmpty(c)).Select(c => c!).Distinct(
        StringComparer.OrdinalIgnoreCase).ToList();
      // With no item codes the query is skipped, so the warehouse and unit lookups below start
      // from an empty list.
      var itemData = itemCodes.Count == 0
        ? []
        : await beasContext.Items.AsNoTracking().Where(i => itemCodes.Contains(
          i.ItemCode)).Select(i => new { i.ItemCode, i.DefaultWarehouse, i.UoMGroupEntry }).ToListAsync(ct);
      // Keys are trimmed and compared ignoring case, so "A1 " and "a1" share one entry, and the
      // last one loaded wins.
      var itemDefaultWarehouses = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
      foreach (var item in itemData) {
        itemDefaultWarehouses[item.ItemCode.Trim()] = item.DefaultWarehouse;
      }
      // The result stays null when the calculation's item was not loaded. A loaded item with no
      // warehouse on either the calculation or the item gives "" instead. For example, calculation
      // warehouse null and item default "W01" gives "W01".
      string? calcWarehouse = null;
      if (calculation.ItemCode != null && itemDefaultWarehouses.TryGetValue(calculation.ItemCode.Trim(), out string? itemDefaultWarehouse)) {
        calcWarehouse = calculation.WarehouseCode ?? itemDefaultWarehouse ?? "";
      }
      // The != test is ordinal and case-sensitive, so Unit "Stk" with InputUnit "stk" still counts
      // as entered in another unit.
      var enteredOtherwise = structure.Where(r => r.Unit != null && r.InputUnit != null && r.InputUnit != r.Unit && !string.IsNullOrWhiteSpace(r.ItemCode)).Select(
        r => r.ItemCode.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
      // Only items in enteredOtherwise need their group's units, so other items cause no
      // group-line query.
      var groups = itemData.Where(i => i.UoMGroupEntry.HasValue && enteredOtherwise.Contains(i.ItemCode.Trim())).Select(i => i.UoMGroupEntry!.Value).Distinct().ToList(
        );
      var activeUnits = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
      if (groups.Count > 0) {
        // Only lines flagged "Y" count as active units.
        var units = await beasContext.UomGroupLines.AsNoTracking().Where(l => groups.Contains(
          l.UgpEntry) && l.IsActive == "Y").Select(
          l => new { l.UgpEntry, l.UnitOfMeasure.UomName }
          ).ToListAsync(ct);
        // Each affected item gets the names of its group's active units. The set uses the default
        // case-sensitive comparer, and a group with no active lines gives an empty set.
        foreach (var item in itemData.Where(i => i.UoMGroupEntry.HasValue && enteredOtherwise.Contains(i.ItemCode.Trim()))) {
          activeUnits[item.ItemCode.Trim()] = units.Where(u => u.UgpEntry == item.UoMGroupEntry!.Value).Select(
            u => u.UomName).ToHashSet();
        }
      }
      // Time type ids are not trimmed, and Distinct is case-sensitive here, unlike the item codes.
      var timeTypes = structure.Select(r => r.TimeTypeId).Where(t => !string.IsNullOrEmpty(t)
        ).Select(t => t!).Distinct().ToList();
      Dictionary<string, (decimal? Gk, decimal? Vk)> timeTypePercents;
      if (timeTypes.Count == 0) {
        timeTypePercents = new Dictionary<string, (decimal?, decimal?)>();
      } else {
        // ToDictionary throws if two rows return the same Code. The resulting map uses the default
        // case-sensitive comparer.
        timeTypePercents = (await beasContext.TimeTypes.AsNoTracking().Where(
          t => timeTypes.Contains(t.Code)).Select(
          t => new { t.Code, t.AdditionalCostGkPercent, t.AdditionalCostVkPercent }
          ).ToListAsync(ct)).ToDictionary(
          t => t.Code,
          t => (t.AdditionalCostGkPercent, t.AdditionalCostVkPercent));
      }
      // One code list serves both the tool query and the resource query, so a code can appear in
      // either map or in both.
      var resourceCodes = structure.Select(r => r.ResourceCode).Where(c => !string.IsNullOrEmpty(c)).Select(
        c => c!).Distinct().ToList();
      Dictionary<string, int?> toolApsViews;
      if (resourceCodes.Count == 0) {
        toolApsViews = new Dictionary<string, int?>();
      } else {
        toolApsViews = (await beasContext.Tools.AsNoTracking().Where(
          t => resourceCodes.Contains(t.Code)).Select(
          t => new { t.Code, t.ApsView }
          ).ToListAsync(ct)).ToDictionary(
          t => t.Code,
          t => t.ApsView);
      }
      // CapacityPlanning and ApsView are kept per resource code. A code with no matching resource
      // simply has no key.
      Dictionary<string, (int? CapacityPlanning, int? ApsView)> resources;
      if (resourceCodes.Count == 0) {
        resources = new Dictionary<string, (int?, int?)>();
      } else {
        resources = (await beasContext.Resources.AsNoTracking().Where(r => resourceCodes.Contains(
          r.Code)).Select(
          r => new { r.Code, r.CapacityPlanning, r.ApsView }
          ).ToListAsync(ct)).ToDictionary(
          r => r.Code,
          r => (r.CapacityPlanning, r.ApsView));
      }
      // Every dictionary is non-null here, and only CalculationWarehouse can be null.
      return new WorkOrderFromCalculationLookups {CalculationWarehouse = calcWarehouse, ItemDefaultWarehouses = itemDefaultWarehouses, ActiveUnits = activeUnits, TimeTypePercents = timeTypePercents, ToolApsViews = toolApsViews, Resources = resources};
    }
  }
}
