namespace BeasBusiness.Others.WorkOrders;

using BeasBusiness.Data;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;

/// <summary>
/// Restates the quantities of the BOM and positions that belong to a produced assembly, recursively.
///
/// The quantities of subordinate positions (<see cref="WorkOrderPositionDB.QuantityConsumption"/> /
/// <see cref="WorkOrderPositionDB.QuantityPlanned"/>) and the
/// <see cref="WorkOrderMaterialDB.TotalQuantityWarehouseUnit"/> of the components are re-derived from the
/// finished quantity of the position they belong to
/// (<see cref="WorkOrderPositionDB.QuantityConsumption"/> + <see cref="WorkOrderPositionDB.QuantityWaste"/>).
/// Subordinate assemblies follow in cascade.
/// </summary>
internal sealed class AssemblyQuantityRefresher
{
	/// <summary>Stops a malformed BOM with a cycle from running forever.</summary>
	private const int MaxLevels = 20;

	private const int QuantityDecimals = 6;

	/// <summary>Rounding decimals used when a component does not carry its own.</summary>
	private const int DefaultRoundDecimals = 6;

	/// <summary>
	/// <c>BaseType</c> of the reservations that belong to a work order.
	/// </summary>
	private const string ReservationWorkOrderBaseType = "wo";

	/// <summary>Stock reservation type. Allocations are never removed here.</summary>
	private const string ReservationTypeStock = "S";

	private const string ReservationTypeAllocation = "A";

	/// <summary>
	/// The setup variable that switches reservations off when it holds <see cref="ReservationDisabledFlag"/>.
	/// It is read with a blank <c>User</c>.
	/// </summary>
	private const string ReservationDisabledVariable = "reservation_disable";

	private const string ReservationDisabledFlag = "J";

	private readonly BeasDbContext beasContext;

	public AssemblyQuantityRefresher(BeasDbContext beasContext)
	{
		this.beasContext = beasContext;
	}

	/// <summary>
	/// The quantity a component requires: <c>ConsumptionQuantity</c> times the end items of the position
	/// (the position quantity divided by <c>QuantityPer</c>, or one when <c>QuantityPer</c> is 0), plus
	/// <c>WasteQuantity</c> and <c>Scrap</c> (0 when <c>DontBookScrap</c>), divided by
	/// <c>UnitConversionFactor</c> when it is set. 0 when there is no consumption or no position quantity.
	/// </summary>
	public static decimal RequiredQuantity(WorkOrderMaterialDB line, decimal? positionQuantity)
	{
		if (line.ConsumptionQuantity is null) return decimal.Zero;

		decimal endItems;
		// A QuantityPer of 0 means a fixed amount per position, independent of the position
		// quantity, so the component is needed even when that quantity is null.
		if (line.QuantityPer == 0m) endItems = 1m;
		else if (positionQuantity is null) return decimal.Zero;
		else endItems = positionQuantity.Value / (line.QuantityPer ?? 1m);

		var scrap = line.DontBookScrap.GetValueOrDefault() != 0 ? 0m : (line.Scrap ?? 0m);
		var divisor = line.UnitConversionFactor is null or 0m ? 1m : line.UnitConversionFactor.Value;

		// Example: consumption 2, position quantity 10, QuantityPer 5, waste 1, scrap 0.5, factor
		// 2 gives (2 * 2 + 1 + 0.5) / 2 = 2.75.
		var required = (endItems * line.ConsumptionQuantity.Value + (line.WasteQuantity ?? 0m) + scrap) / divisor;
		return Math.Round(required, QuantityDecimals, MidpointRounding.AwayFromZero);
	}

	/// <summary>
	/// What a position must produce: what it consumes (<see cref="WorkOrderPositionDB.QuantityConsumption"/>)
	/// plus what it makes as waste (<see cref="WorkOrderPositionDB.QuantityWaste"/>). Null when there is no
	/// consumption.
	/// </summary>
	public static decimal? PositionQuantity(decimal? consumption, decimal? waste)
	{
		return consumption is null ? null : consumption.Value + (waste ?? 0m);
	}

	/// <summary>
	/// Re-derives the quantities of the subordinate assemblies of the position <paramref name="lineNumber"/>
	/// of work order <paramref name="docEntry"/>, recursively, removes stock reservations of components that
	/// are no longer open (unless reservations are disabled) and restates the
	/// <see cref="WorkOrderMaterialDB.TotalQuantityWarehouseUnit"/> of every component. Saves the changes,
	/// within a transaction on relational databases.
	/// </summary>
	public async Task<AssemblyQuantityRefreshResult> RefreshAsync(int docEntry, int lineNumber, CancellationToken ct = default)
	{
		var tx = beasContext.Database.IsRelational() ? await beasContext.Database.BeginTransactionAsync(ct) : null;
		try
		{
			var positions = await beasContext.WorkOrdersPositions.Where(p => p.DocEntry == docEntry).ToListAsync(ct);
			var start = positions.FirstOrDefault(p => p.LineNumber == lineNumber)
				?? throw new EntityNotFoundException("WORK_ORDER_POSITION", docEntry, lineNumber);

			var materials = await beasContext.WorkOrderMaterials.Where(m => m.DocEntry == docEntry).ToListAsync(ct);

			var visited = new List<int>();
			var updated = RestateSubAssemblies(start, level: 0, positions, materials, visited, depth: 0);

			var reservationsRemoved = 0;
			// Reservations are examined for every visited position, the start included, and they
			// are only removed after the subtree quantities are restated.
			if (!await ReservationsDisabledAsync(ct))
			{
				foreach (var positionLine in visited)
					reservationsRemoved += await RemoveOrphanedReservationsAsync(docEntry, positionLine, materials, ct);
			}

			// Totals are restated after the recursion so that they use the quantities that were
			// just written to the child positions.
			var totalsUpdated = RestateTotals(positions, materials);
			await beasContext.SaveChangesAsync(ct);
			// The commit follows the save, so a failure anywhere above rolls back everything; with
			// no relational database there is no transaction, only the single save.
			if (tx is not null) await tx.CommitAsync(ct);

			return new AssemblyQuantityRefreshResult(updated, totalsUpdated, reservationsRemoved);
		}
		finally
		{
			if (tx is not null) await tx.DisposeAsync();
		}
	}

	/// <summary>
	/// Restates the <see cref="WorkOrderMaterialDB.TotalQuantityWarehouseUnit"/> of every component against
	/// the finished quantities of the positions as they are stored right now. Saves only when something
	/// changed and returns the number of components changed.
	/// </summary>
	public async Task<int> RecalculateTotalsAsync(int docEntry, CancellationToken ct = default)
	{
		// Positions are read without tracking because only materials change here; positions that
		// are already tracked with unsaved edits are not seen.
		var positions = await beasContext.WorkOrdersPositions.AsNoTracking().Where(p => p.DocEntry == docEntry).ToListAsync(ct);
		var materials = await beasContext.WorkOrderMaterials.Where(m => m.DocEntry == docEntry).ToListAsync(ct);

		var updated = RestateTotals(positions, materials);
		if (updated > 0) await beasContext.SaveChangesAsync(ct);
		return updated;
	}

	/// <summary>
	/// Runs <see cref="RecalculateTotalsAsync"/> after the change to work order <paramref name="docEntry"/>
	/// has been committed. A failure is logged, the modified components are detached and 0 is returned —
	/// the change itself is already saved.
	/// </summary>
	public async Task<int> RecalculateTotalsAfterCommitAsync(int docEntry, ILogger logger, CancellationToken ct = default)
	{
		try
		{
			return await RecalculateTotalsAsync(docEntry, ct);
		}
		catch (Exception ex) when (ex is not OperationCanceledException)
		{
			logger.LogError(ex,
				"Restating the BOM totals of work order {DocEntry} failed; the change that led to it is saved, the totals are not updated.",
				docEntry);
			try
			{
				// Modified components of this work order are detached so that a later save on the
				// same context does not write the totals that failed.
				foreach (var entry in beasContext.ChangeTracker.Entries<WorkOrderMaterialDB>().Where(e => e.Entity.DocEntry == docEntry && e.State == EntityState.Modified).ToList())
					entry.State = EntityState.Detached; // Don't keep the failed totals around.
			}
			catch (ObjectDisposedException) { } // context already disposed
			return 0;
		}
	}

	/// <summary>Returns the number of positions restated in the subtree rooted at <paramref name="position"/>.</summary>
	private static int RestateSubAssemblies(
		WorkOrderPositionDB position, int level,
		List<WorkOrderPositionDB> positions, List<WorkOrderMaterialDB> materials,
		List<int> visited, int depth)
	{
		visited.Add(position.LineNumber);
		// The line is recorded before the depth check, so a position cut off at the limit still
		// has its reservations checked; a cycle ends after MaxLevels nested calls instead of
		// recursing forever.
		if (depth >= MaxLevels) return 0;

		var positionQuantity = PositionQuantity(position.QuantityConsumption, position.QuantityWaste);

		var updated = 0;
		foreach (var line in materials.Where(m => m.LineNumber == position.LineNumber).OrderBy(m => m.BomLineId))
		{
			// Only the first child with the lowest LineNumber is restated for a BOM line; any
			// further positions under the same BOM line keep their quantities.
			var child = positions
				.Where(p => p.ParentLineNumber == position.LineNumber && p.ParentOperationId == line.BomLineId)
				.OrderBy(p => p.LineNumber)
				.FirstOrDefault();
			if (child is null) continue;

			// The stage is fixed from the first child found and then kept for every later sibling,
			// so all direct children of this position share one stage, one below the parent's
			// stored stage.
			if (level == 0) level = position.Stage.GetValueOrDefault() + 1;

			var required = RequiredQuantity(line, positionQuantity);
			child.Stage = (short)level;
			// The child's consumption is kept in the child's own unit, so the division by
			// UnitConversionFactor inside RequiredQuantity is undone here, while QuantityPlanned
			// keeps the warehouse-unit figure.
			child.QuantityConsumption = required * (line.UnitConversionFactor ?? 1m);
			child.QuantityPlanned = required;
			updated++;

			updated += RestateSubAssemblies(child, level + 1, positions, materials, visited, depth + 1);
		}

		return updated;
	}

	/// <returns>How many component totals were changed — 0 when they already agreed, so the caller can skip the save.</returns>
	private static int RestateTotals(List<WorkOrderPositionDB> positions, List<WorkOrderMaterialDB> materials)
	{
		var positionsByLine = positions.ToDictionary(p => p.LineNumber);
		var updated = 0;
		foreach (var material in materials)
		{
			if (!positionsByLine.TryGetValue(material.LineNumber, out var position))
				continue; // dangling material — nothing to base it on

			var required = WorkOrderMaterialQuantity.Round(
				RequiredQuantity(material, PositionQuantity(position.QuantityConsumption, position.QuantityWaste)),
				material.RoundType, material.RoundDecimals ?? DefaultRoundDecimals);

			// Amounts that only differ beyond the stored decimals are left alone.
			if (Math.Round(required, QuantityDecimals) != Math.Round(material.TotalQuantityWarehouseUnit ?? 0m, QuantityDecimals))
			{
				material.TotalQuantityWarehouseUnit = required;
				updated++;
			}
		}
		return updated;
	}

	private async Task<bool> ReservationsDisabledAsync(CancellationToken ct)
	{
		var value = await beasContext.BeasSysSetup.AsNoTracking()
			.Where(s => s.VariableId.Trim() == ReservationDisabledVariable && s.User.Trim() == "")
			.Select(s => s.Value)
			.FirstOrDefaultAsync(ct);
		// A missing row or a null value leaves reservations enabled, and the flag is compared
		// without regard to case.
		return string.Equals(value?.Trim(), ReservationDisabledFlag, StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Removes the reservations of the position <paramref name="lineNumber"/> whose BOM line has a stock
	/// reservation but is no longer an open component of that position. Allocations stay.
	/// Returns the number of reservations removed.
	/// </summary>
	private async Task<int> RemoveOrphanedReservationsAsync(
		int docEntry, int lineNumber, List<WorkOrderMaterialDB> materials, CancellationToken ct)
	{
		var reservations = await beasContext.Reservations
			.Where(r => (r.BaseType ?? "").Trim() == ReservationWorkOrderBaseType
				&& r.BaseDocEntry == docEntry
				&& r.BaseLineNum == lineNumber)
			.ToListAsync(ct);

		var openBomLines = materials
			.Where(m => m.LineNumber == lineNumber && !m.Closed)
			.Select(m => m.BomLineId)
			.ToHashSet();

		// Only a stock reservation marks a BOM line as orphaned; allocations alone never cause a
		// removal.
		var orphanedBomLines = reservations
			.Where(r => r.ReservationType == ReservationTypeStock && r.BaseLineNum2 is not null)
			.Select(r => r.BaseLineNum2!.Value)
			.Where(bomLine => !openBomLines.Contains(bomLine))
			.ToHashSet();
		if (orphanedBomLines.Count == 0) return 0;

		// This removes every reservation on an orphaned BOM line whose type is set and is not an
		// allocation, not just those of the stock type, while a reservation with no type stays.
		var stockReservations = reservations
			.Where(r => r.ReservationType is not null
				&& r.ReservationType != ReservationTypeAllocation
				&& r.BaseLineNum2 is not null
				&& orphanedBomLines.Contains(r.BaseLineNum2.Value))
			.ToList();
		beasContext.Reservations.RemoveRange(stockReservations);
		return stockReservations.Count;
	}
}
