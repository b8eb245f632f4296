/*
 * Runs the precalculation positions repository as the web API's host built by OutboundFactory
 * resolves it, against the company database. Each test gets a scope from Scope, which sets the
 * tenant and hands out the context and both repositories. It then begins a transaction that is
 * disposed uncommitted when the test ends, so its rows are rolled back. NewCostingAsync seeds a
 * parent item with two bought parts, creates a costing for it and builds its structure. The tests
 * read lines back with LineAsync and RootCostAsync, which query the rows directly and without
 * tracking.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.OverheadCost;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Tenant;
using BeasBusiness.Services.Repositories.Entities;
using Enterprise.Tests.Outbound;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace Enterprise.Tests.Precalculation;

/// <summary>
/// The positions of a precalculation through IPrecalculationPositionsRepository as the web API's host resolves it,
/// on the company database of the stand-ins; each test writes its rows inside a transaction it rolls back.
/// </summary>
public class PrecalculationPositionsTests(OutboundFactory factory) : IClassFixture<OutboundFactory>
{
    [Fact]
    public async Task A_position_is_inserted_changed_and_removed_and_the_costing_recalculated()
    {
        // The scope is declared before the transaction, so it is disposed after it: the
        // transaction rolls back first, and then the scope disposes the context it resolved.
        using var scope = Scope(out var db, out var precalculations, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        // Each test passes its own prefix, so the item codes it seeds (here PPS.A.P, PPS.A.C1 and
        // PPS.A.C2) differ from those of the other tests.
        var id = await NewCostingAsync(db, precalculations, positions, "PPS.A.P");

        // Insert: an existing item goes in at C2's line as a new material line (C2 moves down).
        var at = await LineAsync(db, id, "PPS.A.C2");
        // LineId names the existing line the new one goes in at. The result's Id is the new line's
        // BuchnrId, which is used below to find the line and to remove it.
        var inserted = await positions.InsertAsync(id, new PrecalculationInsertObjectDto { LineId = at.BuchnrId, Type = 50, ItemCode = "PPS.A.C1" }, "manager");
        // There are two C1 lines now: the one the structure was built with and the inserted one.
        Assert.Equal(2, (await db.PrecalculationStructures.AsNoTracking().Where(x => x.PrecalculationId == id && x.ItemCode == "PPS.A.C1").ToListAsync()).Count);
        // The new line is valued by its own item: C1's average price 2.
        Assert.Equal(2m, (await db.PrecalculationStructures.AsNoTracking().SingleAsync(x => x.PrecalculationId == id && x.BuchnrId == inserted.Id)).ScalePrice1);
        // C2's row is read again after the insert has moved it down, so the update below starts
        // from its current state.
        var c2 = await LineAsync(db, id, "PPS.A.C2");

        // Change: C2's input quantity 1 -> 4 is stored and the root is priced again (2 x 2 + 4 x 3 + the inserted C1).
        var before = await RootCostAsync(db, id);
        // The update takes the whole dto as GetAsync returns it, with only InputQuantity changed.
        var dto = await positions.GetAsync(id, c2.BuchnrId);
        dto.InputQuantity = 4m;
        var changed = await positions.UpdateAsync(id, c2.BuchnrId, dto, "manager");
        Assert.Equal(4m, changed.Quantity);
        // The three extra units of C2 at its average price of 3 add 3 x 3 = 9 to the root's
        // material cost.
        Assert.Equal(before + 9m, await RootCostAsync(db, id));

        // Remove: the inserted line goes, the others stay.
        await positions.RemoveAsync(id, inserted.Id);
        // Only the C1 line from the built structure is left.
        Assert.Single(await db.PrecalculationStructures.AsNoTracking().Where(x => x.PrecalculationId == id && x.ItemCode == "PPS.A.C1").ToListAsync());
    }

    [Fact]
    public async Task The_precalculation_of_a_small_bill_of_materials_totals_every_component()
    {
        using var scope = Scope(out var db, out var precalculations, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();

        var id = await NewCostingAsync(db, precalculations, positions, "PPS.B.P");

        // This prices the structure as built. RootCostAsync then reads the result from the line
        // with LineType 100.
        await positions.CalculateAsync(id);

        // 2 x PPS.B.C1 at 2 and 1 x PPS.B.C2 at 3: the last line of the structure counts too.
        Assert.Equal(7m, await RootCostAsync(db, id));
    }

    [Fact]
    public async Task The_root_line_is_neither_edited_as_a_material_nor_removed()
    {
        using var scope = Scope(out var db, out var precalculations, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        var id = await NewCostingAsync(db, precalculations, positions, "PPS.C.P");
        var root = await positions.GetRootAsync(id);

        Assert.Equal("PPS.C.P", root.ItemCode);
        // The root is refused both when updated with its own data and when removed. A line id with
        // no row in this costing gives KeyNotFoundException instead.
        await Assert.ThrowsAsync<ValidationException>(() => positions.UpdateAsync(id, root.LineId, root, "manager"));
        await Assert.ThrowsAsync<ValidationException>(() => positions.RemoveAsync(id, root.LineId));
        await Assert.ThrowsAsync<KeyNotFoundException>(() => positions.RemoveAsync(id, 9999));
    }

    [Fact]
    public async Task A_surcharge_line_of_the_schema_is_edited_as_a_cost_cell_and_an_unknown_reference_is_refused()
    {
        using var scope = Scope(out var db, out var precalculations, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        // The row is only queued here. NewCostingAsync's SaveChangesAsync writes it along with the
        // items, before the structure of schema PKT is built. Its key is drawn at random from
        // 900000 to 989999.
        db.OverheadCosts.Add(new OverheadCostDB
        {
            BuchNrId = 900_000 + Random.Shared.Next(90_000), SchemaId = "PKT", SortOrder = 1, Designation = "surcharge",
            Type = 2, Question = "", PrecalculationDefault = "J", MarginalCostPercent = 10m, FullCostPercent = 10m,
        });
        var id = await NewCostingAsync(db, precalculations, positions, "PPS.D.P");
        // SingleAsync expects exactly one line of LineType 2 in this costing: the one made from
        // the schema row above.
        var line = await db.PrecalculationStructures.AsNoTracking().SingleAsync(x => x.PrecalculationId == id && x.LineType == 2);

        var cell = await positions.GetCostAsync(id, line.BuchnrId);
        // The cell carries the schema row's percent and designation.
        Assert.Equal((10m, "surcharge"), (cell.MarginalCostPercent, cell.Description));
        cell.Udf1 = "checked";
        // A plain field change on an accepted cell is stored and comes back in the result.
        Assert.Equal("checked", (await positions.UpdateCostAsync(id, line.BuchnrId, cell, "manager")).Udf1);

        // Reference 2 is not one a surcharge line takes.
        cell.Reference = 2;
        await Assert.ThrowsAsync<ValidationException>(() => positions.UpdateCostAsync(id, line.BuchnrId, cell, "manager"));
        var material = await LineAsync(db, id, "PPS.D.C1");
        // The same cell, still with reference 2, is refused on a material line too.
        await Assert.ThrowsAsync<ValidationException>(() => positions.UpdateCostAsync(id, material.BuchnrId, cell, "manager"));
    }

    [Fact]
    public async Task A_copied_material_line_takes_its_sub_lines_along_to_the_end_of_the_structure()
    {
        using var scope = Scope(out var db, out var precalculations, out var positions);
        await using var tx = await db.Database.BeginTransactionAsync();
        // C2 is an assembly of C3, so C3 is C2's sub-line and the last row of the structure.
        db.Items.Add(new ItemDB { ItemCode = "PPS.E.C3", ItemName = "part 3", ProcurementMethod = "B", AvgPrice = 5m, InventoryItem = "Y", Valid = "N", Frozen = "N" });
        // Like the schema row in the test above, this material is saved by NewCostingAsync, so the
        // structure is built with C3 under C2.
        db.ItemMaterials.Add(new ItemMaterialDB { ItemCode = "PPS.E.C2", Item = null!, PositionId = 10, IsActiveRaw = "J", MaterialCode = "PPS.E.C3", StockQuantity = 1m, ConsumptionQuantity = 1m, QuantityPer = 1m });
        var id = await NewCostingAsync(db, precalculations, positions, "PPS.E.P");

        // With move: false the C2 line is copied rather than moved, so the original line and its
        // sub-line stay.
        await positions.PasteAsync(id, (await LineAsync(db, id, "PPS.E.C2")).BuchnrId, (await LineAsync(db, id, "PPS.E.C1")).BuchnrId, move: false);

        // There are two C3 rows: the original sub-line and the one copied along with C2.
        Assert.Equal(2, await db.PrecalculationStructures.AsNoTracking().CountAsync(x => x.PrecalculationId == id && x.ItemCode == "PPS.E.C3"));
    }

    /// <summary>An assembly of 2 x C1 (average price 2) and 1 x C2 (average price 3), its costing and its structure.</summary>
    private static async Task<int> NewCostingAsync(BeasDbContext db, IPrecalculationsRepository precalculations,
        IPrecalculationPositionsRepository positions, string parentCode)
    {
        var parent = new ItemDB { ItemCode = parentCode, ItemName = "assembly", ProcurementMethod = "M", InventoryItem = "Y", Valid = "N", Frozen = "N" };
        // Component codes are derived from the parent code: PPS.A.P gives PPS.A.C1 and PPS.A.C2.
        var c1 = new ItemDB { ItemCode = parentCode.Replace(".P", ".C1"), ItemName = "part 1", ProcurementMethod = "B", AvgPrice = 2m, InventoryItem = "Y", Valid = "N", Frozen = "N" };
        var c2 = new ItemDB { ItemCode = parentCode.Replace(".P", ".C2"), ItemName = "part 2", ProcurementMethod = "B", AvgPrice = 3m, InventoryItem = "Y", Valid = "N", Frozen = "N" };
        db.Items.AddRange(parent, c1, c2);
        // The schema is added only when the company lacks it; otherwise the existing row is
        // reused.
        if (!await db.CalculationSchemas.AnyAsync(x => x.Code == "PKT"))
            db.CalculationSchemas.Add(new CalculationSchemaDB { Code = "PKT" });
        db.ItemMaterials.AddRange(
            new ItemMaterialDB { ItemCode = parentCode, Item = parent, PositionId = 10, IsActiveRaw = "J", MaterialCode = c1.ItemCode, StockQuantity = 2m, ConsumptionQuantity = 2m, QuantityPer = 1m },
            new ItemMaterialDB { ItemCode = parentCode, Item = parent, PositionId = 20, IsActiveRaw = "J", MaterialCode = c2.ItemCode, StockQuantity = 1m, ConsumptionQuantity = 1m, QuantityPer = 1m });
        // Everything queued so far is saved here, including rows the caller added before the call,
        // ahead of creating the costing and building its structure.
        await db.SaveChangesAsync();

        var created = await precalculations.CreateAsync(new PrecalculationDto
        {
            Id = 0, Description = "positions test", ItemCode = parentCode, SchemaId = "PKT",
            BomItemCode = parentCode, RoutingId = parentCode, Quantity1 = 1m, MaterialValuation = "D",
        }, "manager");
        await positions.BuildNewStructureAsync(created.Id);
        // Clearing the tracker detaches every entity tracked so far, so later queries load rows
        // fresh instead of reusing tracked instances.
        db.ChangeTracker.Clear();
        return created.Id;
    }

    /// <summary>
    /// SingleAsync throws if the item code appears on more than one line. After the insert in the
    /// first test C1 does, so that test uses this helper only for C2.
    /// </summary>
    private static Task<PrecalculationStructureDB> LineAsync(BeasDbContext db, int id, string itemCode) =>
        db.PrecalculationStructures.AsNoTracking().SingleAsync(x => x.PrecalculationId == id && x.ItemCode == itemCode);

    /// <summary>The material cost the engine rolled up to the root line.</summary>
    private static async Task<decimal?> RootCostAsync(BeasDbContext db, int id) =>
        (await db.PrecalculationStructures.AsNoTracking().SingleAsync(x => x.PrecalculationId == id && x.LineType == 100)).MaterialCost;

    /// <summary>
    /// The tenant is set on this scope's TenantProvider before the context and the repositories are
    /// resolved from it. The caller owns the returned scope and disposes it.
    /// </summary>
    private IServiceScope Scope(out BeasDbContext db, out IPrecalculationsRepository precalculations,
        out IPrecalculationPositionsRepository positions)
    {
        var scope = factory.Services.CreateScope();
        scope.ServiceProvider.GetRequiredService<TenantProvider>().SetTenantOverride(StandIns.Company);
        db = scope.ServiceProvider.GetRequiredService<BeasDbContext>();
        precalculations = scope.ServiceProvider.GetRequiredService<IPrecalculationsRepository>();
        positions = scope.ServiceProvider.GetRequiredService<IPrecalculationPositionsRepository>();
        return scope;
    }
}
