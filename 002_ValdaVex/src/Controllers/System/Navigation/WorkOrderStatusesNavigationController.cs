/*
 * Serves navigation over work order statuses by giving the inherited navigation base a query of
 * all statuses and their string StatusId key; unlike the int-keyed work orders controller, it
 * overrides no key parser.
 */
using System.Linq.Expressions;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoint for Work Order Statuses entity.
/// </summary>
[ApiController]
[Route("api/system/navigation/workorder-statuses")]
[Tags("Navigation")]
public class WorkOrderStatusesNavigationController(
    IWorkOrderStatusesRepository workOrderStatusesService) : BaseNavigationController<WorkOrderStatusDto>
{
    /// <inheritdoc />
    protected override IQueryable<WorkOrderStatusDto> GetQuery()
    {
        return workOrderStatusesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<WorkOrderStatusDto, string>> GetKeySelector()
    {
        // Given as an expression tree, so it can be composed into the IQueryable rather than run
        // in memory.
        return x => x.StatusId;
    }
}
