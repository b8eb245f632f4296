/*
 * Integration tests that drive the work order position repositories through scoped services from
 * the shared factory. Each test seeds positions, materials, headers and items under one random
 * DocEntry and then checks what the repository returns and what is left in the database. Tests
 * that only need their rows briefly insert them inside a transaction that is never committed, so
 * disposing it rolls them back. Tests that clear the change tracker and read committed results
 * afterwards instead save their rows and delete them by key in a finally block.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Enterprise.Tests.Outbound;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.WorkOrders;

/// <summary>
/// Work order positions through IWorkOrderPositionsRepository as the web API's host resolves it, on the
/// company database of the stand-ins (PostgreSQL standing in for SAP HANA).
/// </summary>
public class WorkOrderPositionsTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    /// <summary>
    /// One value per test run, drawn from 800,000 to 889,999 and shared by every test in the class.
    /// It keeps each run's rows apart from other work orders only by chance, not by any lookup of
    /// free numbers.
    /// </summary>
    private static readonly int DocEntry = 800_000 + Random.Shared.Next(90_000);

    [Fact]
    public async Task Copying_a_position_copies_its_sub_assembly_and_material_under_free_line_numbers()
    {
        using var scope = Scope(out var db, out var positions);
        db.WorkOrders.Add(Header());
        db.WorkOrdersPositions.AddRange(Position(1, null), Position(2, 1), Position(5, null));
        db.WorkOrderMaterials.Add(new WorkOrderMaterialDB
        {
            DocEntry = DocEntry, LineNumber = 2, BomLineId = 10, ItemCode = "WOP-PART", BookedQuantity = 3m, Closed = true,
        });
        // The seed is committed rather than wrapped in a transaction, so the finally block below
        // must remove it by DocEntry.
        await db.SaveChangesAsync();
        // Detaches the seeded entities so the repository's loads of the same keys are not served
        // from, or clash with, what seeding left tracked.
        db.ChangeTracker.Clear();
        try
        {
            var copy = await positions.CopyAsync(DocEntry, 1, "manager");

            // Lines 1 and 2 are copied to the first free numbers above the source: 3 and 4.
            Assert.Equal(3, copy.LineNumber);
            var rows = await db.WorkOrdersPositions.AsNoTracking().Where(p => p.DocEntry == DocEntry).ToListAsync();
            Assert.Equal([1, 2, 3, 4, 5], rows.Select(p => p.LineNumber).Order());
            // The copied child must point at the copied parent (3), not at the source parent (1).
            // Its made quantity starts at zero and its creator is the user passed in.
            var child = rows.Single(p => p.LineNumber == 4);
            Assert.Equal(3, child.ParentLineNumber);
            Assert.Equal(0m, child.QuantityMade);
            Assert.Equal("manager", child.CreatedUser);
            var material = await db.WorkOrderMaterials.AsNoTracking().SingleAsync(m => m.DocEntry == DocEntry && m.LineNumber == 4);
            Assert.Equal(0m, material.BookedQuantity);
            Assert.False(material.Closed);
            Assert.NotNull(material.Number);

            // Copying a line that does not exist throws instead of returning an empty copy.
            await Assert.ThrowsAsync<EntityNotFoundException>(() => positions.CopyAsync(DocEntry, 99, "manager"));
        }
        finally
        {
            // ExecuteDeleteAsync runs directly in the database and ignores the change tracker.
            // Materials go first, then positions, then the header, and this runs even when an
            // assertion fails.
            await db.WorkOrderMaterials.Where(m => m.DocEntry == DocEntry).ExecuteDeleteAsync();
            await db.WorkOrdersPositions.Where(p => p.DocEntry == DocEntry).ExecuteDeleteAsync();
            await db.WorkOrders.Where(w => w.DocEntry == DocEntry).ExecuteDeleteAsync();
        }
    }

    [Fact]
    public async Task A_position_with_a_made_sub_assembly_or_without_change_rights_cannot_be_deleted()
    {
        using var scope = Scope(out var db, out var positions);
        // Never committed: disposing it at the end of the test rolls back every row added below.
        await using var tx = await db.Database.BeginTransactionAsync();
        var made = Position(2, 1);
        made.QuantityMade = 5m;
        var locked = Position(3, null);
        locked.CanModifyWo = 0;
        db.WorkOrdersPositions.AddRange(Position(1, null), made, locked, Position(4, null));
        await db.SaveChangesAsync();

        var parent = await positions.CanDeleteAsync(DocEntry, 1);
        Assert.False(parent.CanDelete);
        Assert.Equal(WorkOrderPositionDeleteBlocker.HasProducedQuantity, parent.Blocker);
        // The blocked parent reports itself and the child that carries the made quantity.
        Assert.Equal([1, 2], parent.AffectedLineNumbers);

        var noRights = await positions.CanDeleteAsync(DocEntry, 3);
        Assert.Equal(WorkOrderPositionDeleteBlocker.ChangesNotAllowed, noRights.Blocker);
        // Besides the blocker kind, the result carries a translation key that callers can show.
        Assert.Equal("WORK_ORDER_POSITIONS.DELETE_BLOCKED_CHANGES_NOT_ALLOWED", noRights.ReasonKey);

        var free = await positions.CanDeleteAsync(DocEntry, 4);
        Assert.True(free.CanDelete);
        Assert.Equal(WorkOrderPositionDeleteBlocker.None, free.Blocker);

        await Assert.ThrowsAsync<EntityNotFoundException>(() => positions.CanDeleteAsync(DocEntry, 99));
    }

    [Fact]
    public async Task Formulas_of_an_open_position_are_applied_and_those_of_a_missing_one_are_not_found()
    {
        using var scope = Scope(out var db, out _);
        var formulas = scope.ServiceProvider.GetRequiredService<IWorkOrderPositionFormulasRepository>();
        await using var tx = await db.Database.BeginTransactionAsync();
        // No header is seeded in this test. Recalculating still reports Applied for an existing
        // position.
        db.WorkOrdersPositions.Add(Position(1, null));
        await db.SaveChangesAsync();

        Assert.Equal("Applied", (await formulas.RecalculateAsync(DocEntry, 1)).Status);
        await Assert.ThrowsAsync<EntityNotFoundException>(() => formulas.RecalculateAsync(DocEntry, 99));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => formulas.GetVariablesAsync(DocEntry, 99));
    }

    [Fact]
    public async Task The_structure_of_a_collective_order_is_neither_rebuilt_nor_merged_here_and_the_reason_comes_back()
    {
        using var scope = Scope(out var db, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        var header = Header();
        // A non-zero CollectiveOrder marks the header as a collective order, which the structure
        // methods and the update below refuse to handle.
        header.CollectiveOrder = 1;
        db.WorkOrders.Add(header);
        db.WorkOrdersPositions.Add(Position(1, null));
        await db.SaveChangesAsync();
        // The check asks for both a BOM and a routing refresh, so a refusal can only come from the
        // collective order flag.
        var refresh = new WorkOrderPositionRefreshCheckDto
        {
            DocEntry = DocEntry, LineNumber = 1, ConfiguredBehaviour = "Refresh", EffectiveBehaviour = "Refresh",
            CanRefresh = true, RefreshesBom = true, RefreshesRouting = true,
        };

        const string reason = "the work order is a collective order";
        // All three methods return the same reason text rather than throwing. A null return, as in
        // the next test, means the work was done.
        Assert.Equal(reason, await positions.WhyNotNativeAsync(DocEntry, 1, refresh));
        Assert.Equal(reason, await positions.MergeStructureAsync(DocEntry, 1, refresh, "manager"));
        Assert.Equal(reason, await positions.RebuildStructureAsync(DocEntry, 1, "manager"));
        // The refusal leaves the single seeded position untouched.
        Assert.Single(await db.WorkOrdersPositions.AsNoTracking().Where(p => p.DocEntry == DocEntry).ToListAsync());
        await Assert.ThrowsAsync<EntityNotFoundException>(() => positions.WhyNotNativeAsync(DocEntry, 99, refresh));
    }

    [Fact]
    public async Task Refreshing_a_structure_deletes_a_bom_line_gone_from_the_bill_of_materials_and_keeps_its_position()
    {
        using var scope = Scope(out var db, out var positions);
        // Suffixing the item codes with DocEntry keeps these items distinct from other runs'
        // items.
        string product = "WOP-P" + DocEntry, kept = "WOP-K" + DocEntry, gone = "WOP-G" + DocEntry;
        var productItem = new ItemDB { ItemCode = product, ItemName = "product" };
        db.Items.AddRange(productItem, new ItemDB { ItemCode = kept, ItemName = "kept" }, new ItemDB { ItemCode = gone, ItemName = "gone" });
        // The product's bill of materials now holds only the kept material, as active position 10.
        db.ItemMaterials.Add(new ItemMaterialDB
        {
            ItemCode = product, Item = productItem, PositionId = 10, SortId = 10, IsActiveRaw = "J", MaterialCode = kept,
            ConsumptionQuantity = 1m, StockQuantity = 1m,
        });
        db.WorkOrders.Add(Header());
        var position = Position(1, null);
        position.ItemCode = product;
        db.WorkOrdersPositions.Add(position);
        db.WorkOrderMaterials.AddRange(
            new WorkOrderMaterialDB { DocEntry = DocEntry, LineNumber = 1, BomLineId = 10, OriginalPositionId = 10, ItemCode = kept },
            new WorkOrderMaterialDB { DocEntry = DocEntry, LineNumber = 1, BomLineId = 20, OriginalPositionId = 20, ItemCode = gone });
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();
        try
        {
            var refresh = new WorkOrderPositionRefreshCheckDto
            {
                DocEntry = DocEntry, LineNumber = 1, ConfiguredBehaviour = "Refresh", EffectiveBehaviour = "Refresh",
                CanRefresh = true, RefreshesBom = true, DeletesRemovedBom = true,
            };

            Assert.Null(await positions.MergeStructureAsync(DocEntry, 1, refresh, "manager"));
            Assert.Single(await db.WorkOrdersPositions.AsNoTracking().Where(p => p.DocEntry == DocEntry).ToListAsync());
            var lines = await db.WorkOrderMaterials.AsNoTracking().Where(m => m.DocEntry == DocEntry).ToListAsync();
            // The code is trimmed before comparison so that padding in the stored value does not
            // fail the check.
            Assert.Equal(kept, Assert.Single(lines).ItemCode?.Trim());
        }
        finally
        {
            db.ChangeTracker.Clear();
            // Removes the change log entries of type Workorder keyed by this DocEntry, which the
            // merge may write. Items and their bill of materials are deleted last, after the rows
            // that name them.
            await db.ChangeLogs.Where(c => c.Identifier1 == DocEntry.ToString() && c.Type == "Workorder").ExecuteDeleteAsync();
            await db.WorkOrderMaterials.Where(m => m.DocEntry == DocEntry).ExecuteDeleteAsync();
            await db.WorkOrdersPositions.Where(p => p.DocEntry == DocEntry).ExecuteDeleteAsync();
            await db.WorkOrders.Where(w => w.DocEntry == DocEntry).ExecuteDeleteAsync();
            await db.ItemMaterials.Where(m => m.ItemCode == product).ExecuteDeleteAsync();
            await db.Items.Where(i => i.ItemCode == product || i.ItemCode == kept || i.ItemCode == gone).ExecuteDeleteAsync();
        }
    }

    [Fact]
    public async Task An_update_refuses_a_quantity_changed_to_zero_and_any_quantity_change_on_a_collective_order()
    {
        using var scope = Scope(out var db, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        var header = Header();
        header.CollectiveOrder = 1;
        db.WorkOrders.Add(header);
        db.WorkOrdersPositions.Add(Position(1, null));
        await db.SaveChangesAsync();
        db.ChangeTracker.Clear();

        var zero = await positions.Get().SingleAsync(p => p.DocEntry == DocEntry && p.LineNumber == 1);
        zero.QuantityConsumption = 0m;
        // A consumption quantity of zero is rejected with an argument error before the collective
        // order rule comes into play.
        var refused = await Assert.ThrowsAsync<ArgumentException>(() => positions.UpdateAsync(DocEntry, 1, zero, "manager"));
        Assert.Equal("Please enter production quantity.", refused.Message);

        var more = await positions.Get().SingleAsync(p => p.DocEntry == DocEntry && p.LineNumber == 1);
        more.QuantityConsumption = 2m;
        // On a collective order any quantity change, here 1 to 2, is refused with status 409.
        var conflict = await Assert.ThrowsAsync<RenrizaOperationException>(() => positions.UpdateAsync(DocEntry, 1, more, "manager"));
        Assert.Equal(409, conflict.StatusCode);
        // The stored quantity is still 1, so nothing from the refused update was written.
        Assert.Equal(1m, (await db.WorkOrdersPositions.AsNoTracking().SingleAsync(p => p.DocEntry == DocEntry && p.LineNumber == 1)).QuantityConsumption);
    }

    [Fact]
    public async Task The_cut_off_quantity_needs_an_item_and_a_positive_quantity()
    {
        // No rows are seeded: a blank item code and a zero quantity fail as arguments, and an
        // unknown item fails as not found.
        using var scope = Scope(out _, out var positions);
        await Assert.ThrowsAsync<ArgumentException>(() => positions.CalculateCutOffQuantityAsync(" ", 5m));
        await Assert.ThrowsAsync<ArgumentException>(() => positions.CalculateCutOffQuantityAsync("WOP-PART", 0m));
        await Assert.ThrowsAsync<EntityNotFoundException>(() => positions.CalculateCutOffQuantityAsync("WOP-NO-SUCH-ITEM", 5m));
    }

    [Fact]
    public async Task A_document_whose_name_holds_two_dots_in_a_row_can_be_fetched_and_deleted_after_upload()
    {
        // No tenant override is set here; the document store is resolved straight from a fresh
        // scope.
        using var scope = factory.Services.CreateScope();
        var documents = scope.ServiceProvider.GetRequiredService<IWorkOrderPositionDocumentsFileRepository>();
        // The first element of the tuple is the saved name, which is used for the later lookups
        // instead of the uploaded name.
        var (saved, _) = await documents.UploadAsync(DocEntry, 1, "drawing v1..2.pdf", new MemoryStream([1, 2, 3]));

        var path = await documents.GetFilePathAsync(DocEntry, 1, saved);
        Assert.NotNull(path);
        await documents.DeleteAsync(DocEntry, 1, saved);
        // Deleting through the repository removes the file from disk.
        Assert.False(File.Exists(path));
        // Directory.Delete without recursion only succeeds on an empty directory, so this also
        // checks that nothing else was left beside the file.
        Directory.Delete(Path.GetDirectoryName(path)!);
    }

    /// <summary>
    /// A root position gets stage 0 and a child gets stage 1. Quantities of 1 and CanModifyWo of 1
    /// make the position valid and open to changes unless a test overrides them.
    /// </summary>
    private static WorkOrderPositionDB Position(int line, int? parent) => new()
    {
        DocEntry = DocEntry, LineNumber = line, ParentLineNumber = parent, Stage = (short)(parent is null ? 0 : 1),
        ItemCode = "WOP-" + line, QuantityPlanned = 1m, QuantityConsumption = 1m, CanModifyWo = 1,
    };

    /// <summary>A work order head whose text columns are blank, as the company schema holds none of them null.</summary>
    private static WorkOrderDB Header()
    {
        var header = new WorkOrderDB { DocEntry = DocEntry };
        // Sets every writable string property to an empty string through reflection, so text
        // columns added later are also covered without listing them.
        foreach (var text in typeof(WorkOrderDB).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
            text.SetValue(header, "");
        return header;
    }

    /// <summary>
    /// The caller owns and must dispose the returned scope. The tenant override is set first, and
    /// the context and repository come from that same scope.
    /// </summary>
    private IServiceScope Scope(out BeasDbContext db, out IWorkOrderPositionsRepository positions)
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        positions = scope.ServiceProvider.GetRequiredService<IWorkOrderPositionsRepository>();
        return scope;
    }
}
