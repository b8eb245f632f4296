/*
 * Returns the list of QC template rule values as JSON by passing through the single string list
 * that IQcTemplatesRepository.GetRuleValuesAsync produces, behind a Read requirement on
 * "qc-templates".
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcTemplates;

[ApiController]
[Route("api/renriza/QcTemplates/rule-values")]
[Tags("QC Templates")]
[RequirePermission("qc-templates", AccessLevel.Read)]
public class QcTemplateRuleValuesController : ControllerBase
{
    private readonly IQcTemplatesRepository qcTemplatesService;

    public QcTemplateRuleValuesController(IQcTemplatesRepository qcTemplatesService)
    {
        this.qcTemplatesService = qcTemplatesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(List<string>), StatusCodes.Status200OK)]
    public async Task<ActionResult> Get()
    {
        var values = await qcTemplatesService.GetRuleValuesAsync();
        // An explicit JsonResult is built so the list is serialized with
        // RenrizaJsonOptions.PascalCase, not through the MVC output formatters that an Ok result
        // would use.
        return new JsonResult(values, RenrizaJsonOptions.PascalCase);
    }
}
