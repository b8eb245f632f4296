/*
 * Lists QC samples by returning the samples repository query under read permission on qc-samples.
 * The query object goes through Ok without being enumerated in this method, so it runs when the
 * response is written.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcSamples;

[Route("api/renriza/QcSamples")]
[Tags("QC Samples")]
[RequirePermission("qc-samples", AccessLevel.Read)]
public class QcSamplesController : BaseODataController
{
    private readonly IQcSamplesRepository qcSamplesService;

    public QcSamplesController(IQcSamplesRepository qcSamplesService)
    {
        this.qcSamplesService = qcSamplesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcSampleDto>), 200)]
    public ActionResult<IQueryable<QcSampleDto>> Get()
    {
        return Ok(qcSamplesService.Get());
    }
}
