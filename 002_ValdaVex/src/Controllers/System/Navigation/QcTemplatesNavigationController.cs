/*
 * Wires QC templates into BaseNavigationController<QcTemplateDto> under qc-templates, taking every
 * repository row and using Code as the string navigation key.
 */
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData.UriParser;
using Microsoft.OData;
using Microsoft.OData.Edm;
using BeasBusiness.Models.QcTemplate;
namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Navigation endpoints for first/last/previous/next by QcTemplate key.
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-templates")]
[Tags("Navigation")]
public class QcTemplatesNavigationController : BaseNavigationController<QcTemplateDto>
{
    /// <summary>
    /// Repository set by the constructor and read only in GetQuery.
    /// </summary>
    private readonly IQcTemplatesRepository qcTemplatesService;

    public QcTemplatesNavigationController(IQcTemplatesRepository qcTemplatesService)
    {
        this.qcTemplatesService = qcTemplatesService;
    }

    protected override IQueryable<QcTemplateDto> GetQuery() => qcTemplatesService.Get();

    protected override global::System.Linq.Expressions.Expression<Func<QcTemplateDto, string>> GetKeySelector() => x => x.Code;
}
