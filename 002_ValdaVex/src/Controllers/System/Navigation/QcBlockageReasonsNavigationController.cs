/*
 * Binds QC blockage reasons to BaseNavigationController<QcBlockageReasonDto> under the
 * qc-blockage-reasons route, with the repository's rows as the source and Code as the string key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcBlockageReason;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcBlockageReason key.
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-blockage-reasons")]
[Tags("Navigation")]
public class QcBlockageReasonsNavigationController : BaseNavigationController<QcBlockageReasonDto>
{
    private readonly IQcBlockageReasonsRepository qcBlockageReasonsService;

    public QcBlockageReasonsNavigationController(IQcBlockageReasonsRepository qcBlockageReasonsService)
    {
        this.qcBlockageReasonsService = qcBlockageReasonsService;
    }

    /// <summary>
    /// Returns the repository query as it is, so no blockage reason is filtered out, unlike the QC
    /// orders controller, which drops rows without a DocEntry.
    /// </summary>
    protected override IQueryable<QcBlockageReasonDto> GetQuery() => qcBlockageReasonsService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<QcBlockageReasonDto, string>> GetKeySelector() => x => x.Code;
}
