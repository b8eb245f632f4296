using BeasBusiness.Models.ResourceGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="ResourceGroupDB"/> e <see cref="ResourceGroupDto"/>.
/// </summary>
internal static partial class ResourceGroupMapper
{
    /// <summary>
    /// Espressione per il mapping da DB a DTO.
    /// </summary>
    public static readonly Expression<Func<ResourceGroupDB, ResourceGroupDto>> FromDbToDto;
}
