/*
 * Gathers everything the post-calculation of one work order needs for a given period and returns
 * it as a single GalsalorData object. The order date is read first, and when no work order
 * matches, nothing else is queried and null is returned. Positions are loaded before the BOM lines
 * and purchase-order lines because both take them as input. The setup map feeds the time-receipt
 * load. Company flags from OADM steer how movements are read. All queries are awaited one after
 * another on the same dbContext.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Scripting;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>Galsalor-Daten + Schemaskripte aus der Datenbank.</summary>
internal sealed partial class GalsalorStore
{
	/// <summary>Lädt die Galsalor-Daten eines Dokuments für die Periode (Start/Ende); null, wenn das Dokument
	/// nicht existiert.</summary>
	internal async Task<GalsalorData?> LoadAsync(int docEntry, string? costRate, DateTime periodStart,
		DateTime periodEnd, CancellationToken ct)
	{
		// Dokumentdatum (ohne Auftragsdatum: heute).
		var docDate = await dbContext.WorkOrders.AsNoTracking()
			.Where(w => w.DocEntry == docEntry)
			.Select(w => (DateTime?)(w.OrderDate ?? DateTime.Today))
			.FirstOrDefaultAsync(ct);
		// The cast to DateTime? makes FirstOrDefaultAsync yield null only when no row matches; a
		// work order without an order date still gets today's date here.
		if (docDate is null)
			return null;

		var posLines = await LoadPositionsAsync(docEntry, ct);
		// BOM loading takes the positions just loaded, so this order of calls must stay.
		var bomLines = await LoadBomAsync(docEntry, posLines, ct);
		// Setup values for SetupKeys are fetched once, used for the time receipts and also stored
		// in the result as Setup.
		var setup = await setupStore.GetMapAsync(SetupKeys, null);

		var receipts = await LoadTimeReceiptsAsync(docEntry, periodStart, periodEnd, setup, ct);
		// Reads the first OADM row; if there is none, contRow is null, both flags below become
		// false and PriceDecimals falls back to 2.
		var contRow = await new PkSql(dbContext).FirstAsync(
			"SELECT \"ContInvnt\", \"DirectRate\", \"PriceDec\" FROM \"OADM\"", ct);
		// Only an exact "Y" counts as true; null or any other value gives false.
		var contInv = PkSql.Str(contRow?[0]) == "Y";
		var directRate = PkSql.Str(contRow?[1]) == "Y";

		var scriptRows = await dbContext.CalculationScripts.AsNoTracking()
			.Where(x => x.PostScripting != null)
			.Select(x => new { x.ScriptId, x.PostScripting })
			.ToListAsync(ct);
		// Scripts that are blank after trimming are dropped; ToDictionary throws if two remaining
		// rows share a ScriptId.
		var scripts = scriptRows.Where(x => x.PostScripting!.Trim() != "")
			.ToDictionary(x => x.ScriptId, x => x.PostScripting!);
		// The setup names the scripts need are looked up further down; an empty set skips that
		// query and yields an empty case-insensitive map.
		var scriptSetup = BeasScriptSetup.Names(scripts.Values);

		// In CostRates and TimeTypeGroups, duplicate keys (trimmed resource code, lower-cased time
		// type code) keep the first row; a null or empty costRate gives an empty map without a
		// query.
		return new GalsalorData
		{
			DocumentDate = docDate.Value,
			Positions = posLines,
			BomLines = bomLines,
			Operations = await LoadOperationsAsync(docEntry, ct),
			ParallelResources = await LoadParallelResourcesAsync(docEntry, ct),
			Tools = await LoadToolsAsync(docEntry, ct),
			TimeReceipts = receipts,
			ToolUsage = await LoadToolUsageAsync(docEntry, ct),
			// Positionen mit nicht stornierten Zeitbuchungen.
			LinesWithTimeReceipts = (await dbContext.ProductionTimes.AsNoTracking()
					.Where(t => t.BelnrId == docEntry && (t.Cancel ?? 0) == 0)
					.Select(t => t.BelposId).Distinct().ToListAsync(ct))
				.ToHashSet(),
			LinesWithPurchaseOrders = await LinesWithPurchaseOrdersAsync(docEntry, posLines, ct),
			Movements = await LoadMovementsAsync(docEntry, periodStart, periodEnd, contInv, directRate, ct),
			Purchases = await LoadPurchasesAsync(docEntry, periodStart, periodEnd, ct),
			ServicePurchases = await LoadServicePurchasesAsync(docEntry, periodStart, periodEnd, ct),
			PositionSchemas = await LoadPositionSchemasAsync(docEntry, ct),
			SchemaTemplates = await LoadSchemaTemplatesAsync(ct),
			GroupSurcharges = await dbContext.MaterialGroupSurcharges.AsNoTracking()
				.Select(g => new
				{
					g.MaterialGroupCode, g.SchemaId, g.EntryNumber,
					g.MarginalCostsPercent, g.FullCostsPercent, g.MarginalCostsValue, g.FullCostsValue
				})
				.ToDictionaryAsync(
					g => (g.MaterialGroupCode, g.SchemaId, g.EntryNumber),
					g => new GalsalorGroupSurcharge(g.MarginalCostsPercent, g.FullCostsPercent,
						g.MarginalCostsValue, g.FullCostsValue), ct),
			CostRates = string.IsNullOrEmpty(costRate) ? new() :
				(await dbContext.ResourceCostRates.AsNoTracking()
					.Where(r => r.CostRateCode == costRate)
					.Select(r => new { r.ResourceCode, r.Overhead, r.FullCost })
					.ToListAsync(ct))
				.GroupBy(r => r.ResourceCode.Trim())
				.ToDictionary(g => g.Key, g => (g.First().Overhead, g.First().FullCost)),
			SchemaScripts = scripts,
			ScriptSql = new BeasScriptDatabase(dbContext),
			ScriptSetup = scriptSetup.Count == 0 ? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) :
				await setupStore.GetMapAsync(scriptSetup, null),
			// Zeitart-Code (klein geschrieben) → Gruppe.
			TimeTypeGroups = (await dbContext.TimeTypes.AsNoTracking()
					.Select(t => new { t.Code, t.GroupId })
					.ToListAsync(ct))
				.GroupBy(t => t.Code.ToLowerInvariant()).ToDictionary(g => g.Key, g => g.First().GroupId),
			Setup = setup,
			ContinuousInventory = contInv,
			DirectRate = directRate,
			PriceDecimals = (int)(PkSql.Long(contRow?[2]) ?? 2),
		};
	}
}
