/*
 * Routes QC groups through the navigation base controller, passing the repository query as the
 * data source and Code as the string key.
 */
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc group resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-groups")]
[Tags("Navigation")]
public class QcGroupsNavigationController : BaseNavigationController<QcGroupDto>
{
    private readonly IQcGroupsRepository qcGroupsService;
    
    public QcGroupsNavigationController(IQcGroupsRepository qcGroupsService)
    {
        this.qcGroupsService = qcGroupsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<QcGroupDto> GetQuery()
    {
        // The query is returned unexecuted, so filtering or paging composed on it later can still
        // run inside the query provider.
        return qcGroupsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcGroupDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
