using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.BOM;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="BillOfMaterialCoproductDB"/> e <see cref="BillOfMaterialCoproductDto"/>.
/// </summary>
internal static partial class BillOfMaterialCoproductMapper
{
    /// <summary>
    /// Espressione per il mapping da DB a DTO.
    /// </summary>
    public static readonly Expression<Func<BillOfMaterialCoproductDB, BillOfMaterialCoproductDto>> FromDbToDto;
}
