/*
 * Exposes QC sample records as a read-only collection. The single GET returns the repository's
 * query unchanged through the shared OData base controller and is guarded by Read level on
 * qc-samples.
 */
namespace ValdaVex.Controllers.RENRIZA.QcSamples
{
    using ValdaVex.Others.Authorization;
    using ValdaVex.Others.Controllers;
    using ValdaVex.Others.Shared;
    using BeasBusiness.Models.QcSample;
    using BeasBusiness.Services.Repositories.Entities;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using System.Linq;

    /// <summary>
    /// OData collection layer over QC sample records.
    /// </summary>
    [Route("api/renriza/QcSamples")]
    [Tags("QC Samples")]
    [RequirePermission("qc-samples", BeasBusiness.Models.Permission.AccessLevel.Read)]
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
            // The IQueryable is returned without being materialized, so it is enumerated only when
            // the response is written.
            return Ok(this.qcSamplesService.Get());
        }
    }
}
