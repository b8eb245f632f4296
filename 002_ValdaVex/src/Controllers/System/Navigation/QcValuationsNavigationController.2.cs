/*
 * Wires QC valuations into the navigation base controller. The repository's query is the data
 * source and the ValuationId string is each record's key.
 */
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc valuation resources in the system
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
    
    /// <inheritdoc />
    protected override IQueryable<QcValuationDto> GetQuery()
    {
        // Get is called again on every call of this override, so this controller caches no query
        // object between requests.
        return qcValuationsService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcValuationDto, string>> GetKeySelector()
    {
        return x => x.ValuationId;
    }
}
