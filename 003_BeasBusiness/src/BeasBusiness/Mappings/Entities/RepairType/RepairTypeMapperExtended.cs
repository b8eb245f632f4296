using System.Linq.Expressions;
using BeasBusiness.Models.RepairType;

namespace BeasBusiness.Mappings.Entities.RepairType;

/// <summary>
/// The hooks the generated <see cref="RepairTypeMapper"/> calls for each has-many relation of a
/// repair type. <see cref="RepairTypeDto"/> carries none of these collections (resource groups,
/// texts, resources are read through their own entity sets), so each hook keeps the projection
/// as built and the list stays a flat read of the repair type row.
/// </summary>
internal static class RepairTypeMapperExtended
{
    public static void AddResourceGroupHasMany(ref Expression<Func<RepairTypeDB, RepairTypeDto>> projection) { }

    public static void AddRepairTypeTextHasMany(ref Expression<Func<RepairTypeDB, RepairTypeDto>> projection) { }

    public static void AddResourceHasMany(ref Expression<Func<RepairTypeDB, RepairTypeDto>> projection) { }
}
