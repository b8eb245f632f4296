/*
 * Plugs work order statuses into the generic navigation base controller by supplying the
 * repository's status query and selecting StatusId as the string key.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderStatus;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/workorder-statuses")]
[Tags("Navigation")]
public class WorkOrderStatusesNavigationController : BaseNavigationController<WorkOrderStatusDto>
{
    private readonly IWorkOrderStatusesRepository workOrderStatusesService;

    public WorkOrderStatusesNavigationController(IWorkOrderStatusesRepository workOrderStatusesService)
    {
        this.workOrderStatusesService = workOrderStatusesService;
    }

    protected override IQueryable<WorkOrderStatusDto> GetQuery()
    {
        return workOrderStatusesService.Get();
    }

    protected override Expression<Func<WorkOrderStatusDto, string>> GetKeySelector()
    {
        // The key selector is returned as an expression tree rather than a compiled delegate, so
        // it can be composed into the IQueryable.
        return x => x.StatusId;
    }
}
