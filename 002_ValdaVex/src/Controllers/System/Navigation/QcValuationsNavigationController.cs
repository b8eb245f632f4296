/*
 * Provides navigation for QC valuations under qc-valuations by giving
 * BaseNavigationController<QcValuationDto> the unfiltered repository query.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcValuation;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcValuation key.
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-valuations")]
[Tags("Navigation")]
public class QcValuationsNavigationController : BaseNavigationController<QcValuationDto>
{
    private readonly IQcValuationsRepository qcValuationsService;

    public QcValuationsNavigationController(IQcValuationsRepository qcValuationsService)
    {
        this.qcValuationsService = qcValuationsService;
    }

    protected override IQueryable<QcValuationDto> GetQuery() => qcValuationsService.Get();

    /// <summary>
    /// ValuationId is the string key read from each QcValuationDto in that query.
    /// </summary>
    protected override global::System.Linq.Expressions.Expression<Func<QcValuationDto, string>> GetKeySelector() => x => x.ValuationId;
}
