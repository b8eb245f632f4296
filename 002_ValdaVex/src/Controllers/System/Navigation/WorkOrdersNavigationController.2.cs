/*
 * Gives the generic navigation base controller an int-keyed view of work orders: the repository
 * query, DocEntry as the key selector, and a parser that turns incoming key text into an int.
 */
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.System.Navigation;

[ApiController]
[Route("api/system/navigation/work-orders")]
[Tags("Navigation")]
public class WorkOrdersNavigationController : BaseNavigationController<WorkOrderDto, int>
{
    private readonly IWorkOrdersRepository workOrdersService;

    public WorkOrdersNavigationController(IWorkOrdersRepository workOrdersService)
    {
        this.workOrdersService = workOrdersService;
    }

    protected override IQueryable<WorkOrderDto> GetQuery()
    {
        return workOrdersService.Get();
    }

    protected override Expression<Func<WorkOrderDto, int>> GetKeySelector()
    {
        return x => x.DocEntry;
    }

    protected override int ParseKey(string key)
    {
        // int.Parse accepts text such as ' 17 ' or '-3' but throws on non-numeric or out-of-range
        // input.
        return int.Parse(key);
    }
}
