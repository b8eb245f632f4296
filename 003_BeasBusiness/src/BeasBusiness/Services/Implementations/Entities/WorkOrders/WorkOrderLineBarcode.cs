/*
 * Hands out the next barcode number for a new material or routing line from one pool shared by
 * both tables. Each public method passes NextAsync its own table's maximum and a lookup in the
 * other table.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Auto-number BARCODE2 for the barcode-capable desktop clients (beas Project Manager / BeasProdPM).
///
/// BARCODE2 is a number meant to be unique across BOTH position types (materials and routings).
/// The next number is the own table's max(num) + 1, floored at that type's desktop floor, and then
/// stepped past every number the other table already uses.
/// </summary>
public static class WorkOrderLineBarcode
{
    // Desktop constants (resolved from the source):
    public const int MaterialFloor = 1_000_000; // SBO_SP_BEAS_BUP3_WO_Materials_Add.addMax
    public const int RoutingFloor  = 3_000_000; // SBO_SP_BEAS_BUP3_WO_Routings_Add.addMax

    public static Task<int> NextMaterialAsync(BeasDbContext context) =>
        NextAsync(context, MaterialFloor,
            ownMax: () => context.WorkOrderMaterials.AsNoTracking().MaxAsync(x => x.Number),
            takenInOtherTable: candidate => context.WorkOrderRoutings.AsNoTracking().AnyAsync(x => x.Number == candidate));

    public static Task<int> NextRoutingAsync(BeasDbContext context) =>
        NextAsync(context, RoutingFloor,
            ownMax: () => context.WorkOrderRoutings.AsNoTracking().MaxAsync(x => x.Number),
            takenInOtherTable: candidate => context.WorkOrderMaterials.AsNoTracking().AnyAsync(x => x.Number == candidate));

    private static async Task<int> NextAsync(
        BeasDbContext context, int floor,
        Func<Task<int?>> ownMax,
        Func<int, Task<bool>> takenInOtherTable)
    {
        // For an empty table MaxAsync yields null, so the candidate is max(1, floor), which is
        // 1,000,000 for materials. Example: a material max of 1,000,041 gives 1,000,042; if
        // routings hold 1,000,042 and 1,000,043, the loop returns 1,000,044. Every candidate is
        // above the table's own maximum, so only the other table needs checking, at one query per
        // step.
        var candidate = Math.Max((await ownMax() ?? 0) + 1, floor);
        // A number already used by the other type is skipped — step past to the next free number.
        while (await takenInOtherTable(candidate))
            candidate++;
        return candidate;
    }
}
