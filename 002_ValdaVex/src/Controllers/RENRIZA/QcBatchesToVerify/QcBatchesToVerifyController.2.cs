using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcBatchToVerify;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcBatchesToVerify;

/// <summary>
/// RENRIZA API controller for QC batches to verify management.
/// </summary>
[Route("api/renriza/QcBatchesToVerify")]
[Tags("QC Batches to Verify")]
[RequirePermission("qc-batches-to-verify", AccessLevel.View)]
public class QcBatchesToVerifyController : BaseODataController
{
    /// <summary>
    /// This endpoint only reads, so the repository is used for its query alone.
    /// </summary>
    private readonly IQcBatchesToVerifyRepository qcBatchesToVerifyService;

    public QcBatchesToVerifyController(IQcBatchesToVerifyRepository qcBatchesToVerifyService)
    {
        this.qcBatchesToVerifyService = qcBatchesToVerifyService;
    }

    /// <summary>
    /// Get all QC batches to verify with OData support.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcBatchToVerifyDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<QcBatchToVerifyDto>> Get()
    {
        // The query stays deferred so OData options on the request are applied before it reaches
        // the data source.
        return Ok(qcBatchesToVerifyService.Get());
    }
}
