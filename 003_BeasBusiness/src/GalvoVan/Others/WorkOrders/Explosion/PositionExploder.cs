/*
 * Reads item, version, status, resource, tool, density and header data for exploding a work order
 * position into sub-positions, and offers two public checks that run the explosion in "check" mode
 * with BuildSubPositionAsync as the sub-position factory. Both checks turn an
 * ExplosionUnsupportedException into a message instead of letting it escape. Version,
 * version-status, resource and BOM-header reads go through one per-instance memo, so each distinct
 * key costs one query for the exploder's lifetime. Tool, density, production-type and
 * header-release reads query the database on every call. Because the caches live as long as the
 * instance, a new exploder is needed to see changed data.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Others.WorkOrders.Explosion;

internal sealed partial class PositionExploder
{
	private const int MaxLevels = 20;

	/// <summary>
	/// Its length equals VariantLetters (26), with one 'N' per position.
	/// </summary>
	private const string AllVariantsOff = "NNNNNNNNNNNNNNNNNNNNNNNNNN";

	private const int VariantLetters = 26;

	private const string ProcurementMade = "M";

	private const string DispositionPhantom = "S";

	private const string DispositionOrderRelated = "A";

	private const string DispositionStockRelated = "B";

	private readonly BeasDbContext beasContext;

	private readonly IExplosionLookups lookups;

	/// <summary>
	/// Keyed case-insensitively, so codes differing only in letter case share one entry. The value
	/// type also admits null entries.
	/// </summary>
	private readonly Dictionary<string, string> setup = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

	private readonly Dictionary<string, ItemDB?> items = new Dictionary<string, ItemDB?>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Keys here are compared ordinally, unlike the two dictionaries above. Each prefix must always
	/// be read back with the same T, or the cast in RememberAsync fails.
	/// </summary>
	private readonly Dictionary<string, object?> remembered = new Dictionary<string, object?>(StringComparer.Ordinal);

	/// <summary>
	/// Null or default results are stored too, so a key whose first read found nothing is not
	/// queried again.
	/// </summary>
	private async Task<T> RememberAsync<T>(string key, Func<Task<T>> read)
	{
		object? w;
		if (remembered.TryGetValue(key, out w))
		{
			return (T)w!;
		}
		T val = await read();
		remembered[key] = val;
		return val;
	}

	private Task<ItemVersionDB?> ItemVersionAsync(string itemCode, string version, CancellationToken ct)
	{
		return RememberAsync("version:" + itemCode + "\u0001" + version, () => (from v in beasContext.ItemVersions.AsNoTracking()
			where v.ItemCode == itemCode && v.Version == version
			select v).FirstOrDefaultAsync(ct));
	}

	private Task<ItemVersionStatusDB?> ItemVersionStatusAsync(string? status, CancellationToken ct)
	{
		return RememberAsync("versionstatus:" + status, () => (from x in beasContext.ItemVersionStatuses.AsNoTracking()
			where x.Status == status
			select x).FirstOrDefaultAsync(ct));
	}

	private Task<ResourceDB?> ResourceAsync(string code, CancellationToken ct)
	{
		return RememberAsync("resource:" + code, () => (from r in beasContext.Resources.AsNoTracking()
			where r.Code == code
			select r).FirstOrDefaultAsync(ct));
	}

	private Task<BeasBusiness.Models.Tool.ToolDB?> ToolAsync(string code, CancellationToken ct)
	{
		return beasContext.Tools.AsNoTracking().FirstOrDefaultAsync(t => t.Code == code, ct);
	}

	/// <summary>
	/// Yields null both when no raw material matches and when the matching row has a null density.
	/// </summary>
	private Task<decimal?> LookupDensityAsync(string rawMaterialCode, CancellationToken ct)
	{
		return beasContext.RawMaterials.AsNoTracking().Where(r => r.Code == rawMaterialCode).Select(r => r.Density).FirstOrDefaultAsync(ct);
	}

	// 1 when the work order type may create orders for locked versions, so releases are not checked.
	private Task<int?> FindTypeBlockAsync(string type, CancellationToken ct)
	{
		// Yields null when no production type has this code, the same as a null column value.
		return beasContext.ProductionTypes.AsNoTracking().Where(t => t.Code == type).Select(t => t.CanCreateForLockedVersion).FirstOrDefaultAsync(ct);
	}

	/// <summary>
	/// An outer null means no header row exists. Inner nulls mean the row exists but those columns
	/// are null. The caller supplies the query, so it decides tracking and any extra filters.
	/// </summary>
	private async Task<(int? Block, int? Release)?> FindHeaderReleaseAsync(IQueryable<BeasBusiness.Models.BillOfMaterialHeader.BillOfMaterialHeaderDB> headers, string code, CancellationToken ct)
	{
		var row = await headers.Where(h => h.ItemCode == code).Select(h => new { h.Block, h.Release }).FirstOrDefaultAsync(ct);
		return row is null ? null : (row.Block, row.Release);
	}

	private async Task<(int? Block, int? Release)?> FindHeaderReleaseAsync(IQueryable<BeasBusiness.Models.RoutingHeader.RoutingHeaderDB> headers, string code, CancellationToken ct)
	{
		var row = await headers.Where(h => h.ItemCode == code).Select(h => new { h.Block, h.Release }).FirstOrDefaultAsync(ct);
		return row is null ? null : (row.Block, row.Release);
	}

	private Task<(bool HasBom, string? Routing)> BomHeaderRoutingAsync(string bomCode, CancellationToken ct)
	{
		return RememberAsync<(bool HasBom, string? Routing)>("bomheader:" + bomCode, async delegate
		{
			// Reading a one-element list separates a missing header (HasBom false) from a header
			// whose RoutingId is null (true, null). A plain FirstOrDefault on the string would
			// return null in both cases.
			List<string> list = await (from h in beasContext.BillOfMaterialHeaders.AsNoTracking()
				where h.ItemCode == bomCode
				select h.RoutingId).Take(1).ToListAsync(ct);
			return (list.Count > 0, list.FirstOrDefault());
		});
	}

	public PositionExploder(BeasDbContext beasContext, IExplosionLookups lookups)
	{
		this.beasContext = beasContext;
		this.lookups = lookups;
	}

	/// <summary>
	/// Explodes from the position's own line number at the current time. It returns null on success
	/// or the unsupported reason. Any other exception reaches the caller.
	/// </summary>
	public async Task<string?> FindUnsupportedAsync(WorkOrderDB header, WorkOrderPositionDB position, CancellationToken ct = default(CancellationToken))
	{
		try
		{
			await ExplodeAsync(header, position, "check", DateTime.Now, BuildSubPositionAsync, position.LineNumber, ct);
			return null;
		}
		catch (ExplosionUnsupportedException ex)
		{
			return ex.Message;
		}
	}

	public async Task<ExplosionFormulaScan> ScanFormulasAsync(WorkOrderDB header, WorkOrderPositionDB position, int lastLineNumber, bool refresh, CancellationToken ct = default(CancellationToken))
	{
		// Created before the try, so sites collected before a failure are still returned alongside
		// the message.
		List<ExplosionFormulaSite> sites = new List<ExplosionFormulaSite>();
		try
		{
			await ExplodeAsync(header, position, "check", DateTime.Now, BuildSubPositionAsync, lastLineNumber, ct, refresh, null, sites);
			return new ExplosionFormulaScan(sites, null);
		}
		catch (ExplosionUnsupportedException ex)
		{
			return new ExplosionFormulaScan(sites, ex.Message);
		}
		catch (Exception ex) when (!(ex is OperationCanceledException) && !(ex is LocalizedValidationException))
		{
			return new ExplosionFormulaScan(sites, ex.Message);
		}
	}

	/// <summary>
	/// Builds the position in memory and returns an already-completed task. Order-level fields come
	/// from seed.Top, item fields from seed.Item, and null item texts become empty strings. The
	/// unit falls back to the inventory unit when ProductionUoM is null.
	/// </summary>
	public static Task<WorkOrderPositionDB> BuildSubPositionAsync(SubPositionSeed seed, CancellationToken ct = default(CancellationToken))
	{
		ItemDB item = seed.Item;
		// Read once so the created and modified timestamps are identical.
		DateTime now = DateTime.Now;
		return Task.FromResult(new WorkOrderPositionDB
		{
			DocEntry = seed.Top.DocEntry,
			LineNumber = seed.LineNumber,
			Barcode = WorkOrderBarcode.For(seed.Top.DocEntry, seed.LineNumber),
			SalesOrderDocNum = seed.Top.SalesOrderDocNum,
			SalesOrderLine = seed.Top.SalesOrderLine,
			BaseEntry = seed.Top.BaseEntry,
			DeliveryDate = seed.Top.DeliveryDate,
			Closed = false,
			Project = (seed.Top.Project ?? string.Empty),
			ProjectTaskUid = seed.ProjectTaskUid,
			Stage = seed.Level,
			ParentLineNumber = seed.ParentLineNumber,
			ParentOperationId = seed.ParentBomLineId,
			ItemCode = item.ItemCode,
			ItemName = seed.ItemName,
			DrawingNumber = seed.DrawingNumber,
			Version = seed.Version,
			ShortVariant = seed.ShortVariant,
			Din = (item.DinStandard ?? string.Empty),
			RawMaterialId = (item.RawMaterialCode ?? string.Empty),
			MatchCode = (item.MatchCode ?? string.Empty),
			GroupCode = (item.MaterialGroupCode ?? string.Empty),
			QuantityMade = 0m,
			StockUnitOfMeasureCode = item.InventoryUoMCode,
			UnitOfMeasureCode = (item.ProductionUoM ?? item.InventoryUoMCode),
			LotSizeId = seed.LotSizeId,
			UnitConversionFactor = seed.UnitFactor,
			QuantityPlanned = seed.Quantity,
			QuantityConsumption = seed.QuantityConsumption,
			QuantityWaste = seed.QuantityWaste,
			QuantityOrdered = seed.QuantityOrdered,
			PlanningMethod = seed.PlanningMethod,
			InventoryItem = item.InventoryItem,
			FromWarehouseCode = seed.FromWarehouse,
			StlItemCode = seed.BomCode,
			RoutingId = seed.RoutingCode,
			PrintFlag = "N",
			StartDisposition = 1,
			StartTimeRequest = 1,
			StartBooking = 1,
			StartCapacityPlanning = 1,
			Confirmed = 0,
			CanModifyWo = 1,
			CreatedTimestamp = now,
			ModifiedTimestamp = now
		});
	}
}
