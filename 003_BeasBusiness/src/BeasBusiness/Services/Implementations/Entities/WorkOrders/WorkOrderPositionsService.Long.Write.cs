/*
 * Duplicates one work order position together with all its descendant positions inside the same
 * work order, copying their materials, routings, routing tools and position parameters. All source
 * rows are read untracked first. On relational providers, free line numbers are then allocated
 * inside a Serializable transaction. Each row has its line number, parent link, status and audit
 * fields rewritten and is re-added as a new row. After saving, the header item code is synced and
 * the transaction committed, and the copy of the requested line is read back.
 */
namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

using global::System.Data;
using global::System.Linq.Expressions;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.WorkOrders;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

public partial class WorkOrderPositionsService
{
	public async Task<WorkOrderPositionDto> DuplicateAsync(int docEntry, int lineNumber, CancellationToken ct)
	{
		await EnsureExistsAsync(docEntry, lineNumber);

		// Whole position tree — the line and every descendant.
		var sourceLines = await CollectPositionAndSubassembliesAsync(docEntry, lineNumber, ct);
		// Every relevant row is read in one statement each, all up front.
		var positions = await beasContext.WorkOrdersPositions.AsNoTracking()
			.Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber)).ToListAsync(ct);
		var materials = await beasContext.WorkOrderMaterials.AsNoTracking()
			.Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber)).ToListAsync(ct);
		var routings = await beasContext.WorkOrderRoutings.AsNoTracking()
			.Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber)).ToListAsync(ct);
		var routingTools = await beasContext.WorkOrderRoutingTools.AsNoTracking()
			.Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber)).ToListAsync(ct);
		var positionParameters = await beasContext.WorkOrderPositionParameters.AsNoTracking()
			.Where(x => x.DocEntry == docEntry && sourceLines.Contains(x.LineNumber)).ToListAsync(ct);
		// Relational only: the create transaction runs at Serializable so no other writer
		// can snatch a LineNumber we computed between the read below and the save.
		// (The in-memory test provider has no transactions.)
		IDbContextTransaction? transaction = beasContext.Database.IsRelational()
			? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable, ct)
			: null;
		try
		{
			// Taken line numbers are read inside the transaction, so two allocations never collide.
			var taken = (await beasContext.WorkOrdersPositions.AsNoTracking()
				.Where(x => x.DocEntry == docEntry).Select(x => x.LineNumber).ToListAsync(ct)).ToHashSet();
			var nextLine = lineNumber + 1;

			int NextFreeLine()
			{
				while (taken.Contains(nextLine))
					nextLine++;
				taken.Add(nextLine);
				// The post-increment returns the chosen number and moves the cursor past it, so
				// the next call never re-tests that number.
				return nextLine++;
			}

			// Every source line gets an entry, and the rows below were filtered to those same
			// lines, so each later remap lookup finds its key.
			var remap = new Dictionary<int, int>();
			foreach (var sourceLine in sourceLines)
				remap[sourceLine] = NextFreeLine();

			var now = DateTime.Now;
			var today = DateTime.Today;
			var header = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry, ct);

			// These entities were loaded with AsNoTracking, so they are detached. Changing
			// LineNumber and calling Add makes EF Core insert them as new rows and leaves the
			// originals unchanged.
			foreach (var position in positions)
			{
				var newLine = remap[position.LineNumber];
				// Re-point parents to their copies; a parent outside the copied set
				// stays intact, and the duplicated line keeps its own parent.
				if (position.LineNumber != lineNumber && position.ParentLineNumber is int parent
					&& remap.TryGetValue(parent, out var newParent))
					position.ParentLineNumber = newParent;

				position.LineNumber = newLine;
				position.Closed = false;
				position.ClosedDate = null;
				position.ClosedUser = null;
				position.QuantityMade = 0;
				position.ManualFinishedQty = 0;
				position.Complete = 0;
				position.PrecalculationId = 0;
				position.PrintFlag = "N";
				position.PrintDate = null;
				// A date that was set becomes today and a null date stays null, so the copy keeps
				// which dates it has without their old values.
				position.StartDate = position.StartDate is null
					? null
					: today;
				position.EndDate = position.EndDate is null
					? null
					: today;
				position.StartStructureDate = position.StartStructureDate is null
					? null
					: today;
				position.StartDatePlanned = position.StartDatePlanned is null
					? null
					: today;
				// The header's delivery date wins when a header exists and its date is non-null;
				// otherwise the copied value stays.
				position.DeliveryDate = header?.DeliveryDate ?? position.DeliveryDate;
				position.Barcode = WorkOrderBarcode.For(docEntry, newLine);
				position.CreatedTimestamp = now;
				position.CreatedUser = currentUser;
				position.ModifiedTimestamp = now;
				position.ModifiedUser = currentUser;
				this.beasContext.WorkOrdersPositions.Add(position);
			}

			// Materials/routings/tools/parameters follow their position via the remap.
			var nextMaterial = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);
			foreach (var material in materials)
			{
				material.LineNumber = remap[material.LineNumber];
				material.Closed = false;
				material.Number = nextMaterial++;
				material.Provided = "N";
				material.BookedQuantity = 0;
				material.CreatedTimestamp = now;
				material.CreatedUser = currentUser;
				material.ModifiedTimestamp = now;
				material.ModifiedUser = currentUser;
				beasContext.WorkOrderMaterials.Add(material);
			}

			var nextRouting = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);
			foreach (var routing in routings)
			{
				routing.LineNumber = remap[routing.LineNumber];
				routing.Closed = false;
				routing.Number = nextRouting++;
				routing.ReceiptCount = 0;
				routing.CreatedTimestamp = now;
				routing.CreatedUser = currentUser;
				routing.ModifiedTimestamp = now;
				routing.ModifiedUser = currentUser;
				beasContext.WorkOrderRoutings.Add(routing);
			}

			// Tools only move to their new line; unlike the other rows, no audit fields are
			// touched.
			foreach (var tool in routingTools)
			{
				tool.LineNumber = remap[tool.LineNumber];
				beasContext.WorkOrderRoutingTools.Add(tool);
			}

			foreach (var parameter in positionParameters)
			{
				parameter.LineNumber = remap[parameter.LineNumber];
				parameter.CreatedTimestamp = now;
				parameter.CreatedUser = currentUser;
				parameter.ModifiedTimestamp = now;
				parameter.ModifiedUser = currentUser;
				beasContext.WorkOrderPositionParameters.Add(parameter);
			}

			// The first save inserts the copies so the header sync sees them. The second save
			// stores what the sync changed. Both run before the commit, so they succeed or fail
			// together.
			await beasContext.SaveChangesAsync(ct);
			if (header != null)
			{
				await SyncHeaderItemCodeAsync(docEntry, header, ct);
				await beasContext.SaveChangesAsync(ct);
			}
			if (transaction is not null)
				await transaction.CommitAsync(ct);

			// The remap entry for the requested line identifies its copy, the root of the
			// duplicated tree.
			return await ReadPositionAsync(docEntry, remap[lineNumber]);
		}
		finally
		{
			// Disposing a transaction that was never committed, for instance after an exception,
			// rolls back everything saved above.
			if (transaction is not null)
				await transaction.DisposeAsync();
		}
	}
}
