using BeasBusiness.Models.Resource.FactoryCalendar;
using BeasBusiness.Models.ResourceGroup;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ResourceGroup;

/// <summary>
/// Mapper per configurare il mapping tra <see cref="ResourceCalendarDB"/> e <see cref="ResourceCalendarDto"/>.
/// </summary>
internal static partial class ResourceCalendarMapper
{

    /// <summary>
    /// Espressione per il mapping da DB a DTO.
    /// </summary>
    public static readonly Expression<Func<ResourceCalendarDB, FactoryCalendarDB, ResourceCalendarDto>> FromDbToDto;

}
