/*
 * Exposes QC blockage reasons through the navigation base controller under
 * api/system/navigation/qc-blockage-reasons. Rows are sourced from the repository and keyed by
 * their Code string.
 */
using BeasBusiness.Models.QcBlockageReason;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc blockage reason resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-blockage-reasons")]
[Tags("Navigation")]
public class QcBlockageReasonsNavigationController : BaseNavigationController<QcBlockageReasonDto>
{
    private readonly IQcBlockageReasonsRepository qcBlockageReasonsService;
    
    /// <summary>
    /// ASP.NET Core resolves the repository from the service container for each controller
    /// instance; without a registration, the request fails when the controller is created.
    /// </summary>
    public QcBlockageReasonsNavigationController(IQcBlockageReasonsRepository qcBlockageReasonsService)
    {
        this.qcBlockageReasonsService = qcBlockageReasonsService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<QcBlockageReasonDto> GetQuery()
    {
        return qcBlockageReasonsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcBlockageReasonDto, string>> GetKeySelector()
    {
        return x => x.Code;
    }
}
