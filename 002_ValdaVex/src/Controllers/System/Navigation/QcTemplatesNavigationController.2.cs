/*
 * Exposes QC templates through the string-keyed navigation base controller at
 * api/system/navigation/qc-templates, reading rows from the repository and keying them by Code.
 */
using BeasBusiness.Models.QcTemplate;
using BeasBusiness.Services.Repositories.Entities;
using System.Linq.Expressions;
using Tags = Microsoft.AspNetCore.Http.TagsAttribute;

namespace ValdaVex.Controllers.System.Navigation;

/// <summary>
/// Controller for managing qc template resources in the system
/// </summary>
[ApiController]
[Route("api/system/navigation/qc-templates")]
[Tags("Navigation")]
public class QcTemplatesNavigationController : BaseNavigationController<QcTemplateDto>
{
    private readonly IQcTemplatesRepository qcTemplatesService;
    
    public QcTemplatesNavigationController(IQcTemplatesRepository qcTemplatesService)
    {
        this.qcTemplatesService = qcTemplatesService;
    }
    
    /// <inheritdoc />
    protected override IQueryable<QcTemplateDto> GetQuery()
    {
        return qcTemplatesService.Get();
    }

    /// <inheritdoc />
    protected override Expression<Func<QcTemplateDto, string>> GetKeySelector()
    {
        // Code is the only value in the key, so two templates sharing a Code produce the same key
        // and cannot be told apart by it.
        return x => x.Code;
    }
}
