/*
 * Serves navigation over work orders keyed by the integer DocEntry: the inherited base gets the
 * repository query, the key selector and a parser turning the text key into an int.
 */
using System.Linq.Expressions;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for Work Orders entity.
/// </summary>
[ApiController]
[Route("api/system/navigation/work-orders")]
[Tags("Navigation")]
public class WorkOrdersNavigationController(
    IWorkOrdersRepository workOrdersService) : BaseNavigationController<WorkOrderDto, int>
{
    /// <inheritdoc />
    protected override IQueryable<WorkOrderDto> GetQuery()
    {
        return workOrdersService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<WorkOrderDto, int>> GetKeySelector()
    {
        return x => x.DocEntry;
    }

    /// <inheritdoc />
    protected override int ParseKey(string key)
    {
        // Throws on text that is not a whole number or is outside the int range, such as "12a" or
        // "3000000000"; "42" gives 42.
        return int.Parse(key);
    }
}
