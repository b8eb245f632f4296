/*
 * Serves QC valuation records over HTTP as a list query, a keyed read, and create, update and
 * delete, with each action handing straight off to the injected IQcValuationsRepository. The only
 * state is that repository reference, so the actions need no call order. Post, Put and Delete add
 * a Write requirement on top of the class-level Read one.
 */
using System.Net;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcValuation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.QcValuations;

[Route("api/renriza/QcValuations")]
[Tags("QC Valuations")]
[RequirePermission("qc-valuations", AccessLevel.Read)]
public class QcValuationsController : BaseODataController
{
    private readonly IQcValuationsRepository qcValuationsService;

    public QcValuationsController(IQcValuationsRepository qcValuationsService)
    {
        this.qcValuationsService = qcValuationsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<QcValuationDto>), (int)HttpStatusCode.OK)]
    public ActionResult<IQueryable<QcValuationDto>> Get()
    {
        // The repository's query is returned as an IQueryable without being listed here, so this
        // method does no filtering or paging itself.
        return Ok(qcValuationsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_QSVALUATION")]
    [ProducesResponseType(typeof(QcValuationDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<QcValuationDto>> Get([FromRoute] string key)
    {
        var item = await qcValuationsService.GetByKeyAsync(key);
        // A null from GetByKeyAsync is the one not-found case checked here, and RENRIZANotFound
        // receives the "QC_VALUATION" code and the key instead of a bare 404.
        if (item == null)
        {
            return RENRIZANotFound("QC_VALUATION", key);
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("qc-valuations", AccessLevel.Write)]
    [ProducesResponseType(typeof(QcValuationDto), (int)HttpStatusCode.Created)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<ActionResult<QcValuationDto>> Post([FromBody] QcValuationDto dto)
    {
        var currentUser = GetCurrentUser();
        var createdItem = await qcValuationsService.CreateAsync(dto, currentUser);
        // Both Get overloads share the name, but the key route value selects the "{key}" route for
        // the Location header. The key comes from the created item, not from the request body.
        return CreatedAtAction(nameof(Get), new { key = createdItem.ValuationId }, createdItem);
    }

    [HttpPut("{key}")]
    [RequirePermission("qc-valuations", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_QSVALUATION")]
    [ProducesResponseType(typeof(QcValuationDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<QcValuationDto>> Put([FromRoute] string key, [FromBody] QcValuationDto dto)
    {
        var currentUser = GetCurrentUser();
        // No null check follows, unlike in the keyed Get, so whatever UpdateAsync returns is sent
        // with 200.
        var updatedItem = await qcValuationsService.UpdateAsync(key, dto, currentUser);
        return Ok(updatedItem);
    }

    [HttpDelete("{key}")]
    [RequirePermission("qc-valuations", AccessLevel.Write)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        await qcValuationsService.DeleteAsync(key);
        return NoContent();
    }
}
