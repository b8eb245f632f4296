/*
 * Exposes QC groups to BaseNavigationController<QcGroupDto> under qc-groups, keyed by the string
 * Code property.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcGroup;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcGroup key.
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

    /// <summary>
    /// Every row from the repository is passed on unfiltered; GetKeySelector then maps each row to
    /// its Code.
    /// </summary>
    protected override IQueryable<QcGroupDto> GetQuery() => qcGroupsService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<QcGroupDto, string>> GetKeySelector() => x => x.Code;
}
