using BeasBusiness.Data;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

/// <summary>
/// Allocates the barcodes of the work order's material and routing lines.
///
/// The two tables are numbered from different bases (1,000,000 and 3,000,000).
///
/// A new line is handed its own table's highest barcode plus one, never below its base, and
/// never a barcode already taken by the other table.
/// </summary>
public static class WorkOrderLineBarcode
{
    public const int MaterialFloor = 1000000;
    public const int RoutingFloor = 3000000;

    public static Task<int> NextMaterialAsync(BeasDbContext context)
    {
        // Reads its own maximum and checks clashes against routings only.
        return NextAsync(context, MaterialFloor, () => context.WorkOrderMaterials.AsNoTracking().MaxAsync(x => (int?)x.Number), candidate => context.WorkOrderRoutings.AsNoTracking().AnyAsync(x => x.Number == candidate));
    }

    public static Task<int> NextRoutingAsync(BeasDbContext context)
    {
        return NextAsync(context, RoutingFloor, () => context.WorkOrderRoutings.AsNoTracking().MaxAsync(x => (int?)x.Number), candidate => context.WorkOrderMaterials.AsNoTracking().AnyAsync(x => x.Number == candidate));
    }

    private static async Task<int> NextAsync(BeasDbContext context, int floor, Func<Task<int?>> ownMax, Func<int, Task<bool>> takenInOtherTable)
    {
        // An empty table yields null, so the first barcode is the floor itself; with a material
        // maximum of 1,000,041 the next is 1,000,042.
        int candidate = Math.Max((await ownMax() ?? 0) + 1, floor);

        // Steps past numbers the other table already holds, e.g. when material lines have grown
        // into the routing range.
        while (await takenInOtherTable(candidate))
        {
            candidate += 1;
        }

        return candidate;
    }
}
