/*
 * Exposes scrap reasons as an HTTP resource whose actions forward directly to
 * IReasonForScrapsRepository: a list query, a lookup by key, and create, update and delete. The
 * class-level attribute demands Read on "reason-for-scraps", and each mutating action adds Write.
 * The "BEAS_REASONFORSCRAP" OptimisticConcurrency attribute sits on the keyed Get and Put only.
 */
using System.Net;
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ReasonForScraps;

[Route("api/renriza/ReasonForScraps")]
[Tags("Reason for Scraps")]
[RequirePermission("reason-for-scraps", AccessLevel.Read)]
public class ReasonForScrapsController : BaseODataController
{
    private readonly IReasonForScrapsRepository reasonForScrapsService;

    public ReasonForScrapsController(IReasonForScrapsRepository reasonForScrapsService)
    {
        this.reasonForScrapsService = reasonForScrapsService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ReasonForScrapDto>), (int)HttpStatusCode.OK)]
    public ActionResult<IQueryable<ReasonForScrapDto>> Get()
    {
        // The repository query is wrapped in Ok as is, so this action itself does no filtering,
        // ordering or paging.
        return Ok(reasonForScrapsService.Get());
    }

    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_REASONFORSCRAP")]
    [ProducesResponseType(typeof(ReasonForScrapDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<ReasonForScrapDto>> Get([FromRoute] string key)
    {
        var item = await reasonForScrapsService.GetByKeyAsync(key);
        if (item == null)
        {
            // The not-found code here is "SCRAP_REASON", which differs in wording from the
            // controller and route names, so clients see that code for a missing key.
            return RENRIZANotFound("SCRAP_REASON", key);
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("reason-for-scraps", AccessLevel.Write)]
    [ProducesResponseType(typeof(ReasonForScrapDto), (int)HttpStatusCode.Created)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    public async Task<ActionResult<ReasonForScrapDto>> Post([FromBody] ReasonForScrapDto dto)
    {
        var currentUser = GetCurrentUser();
        var createdItem = await reasonForScrapsService.CreateAsync(dto, currentUser);
        // The new item's ScrapId becomes the key route value, which points CreatedAtAction at the
        // "{key}" Get for the 201 Location header.
        return CreatedAtAction(nameof(Get), new { key = createdItem.ScrapId }, createdItem);
    }

    [HttpPut("{key}")]
    [RequirePermission("reason-for-scraps", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_REASONFORSCRAP")]
    [ProducesResponseType(typeof(ReasonForScrapDto), (int)HttpStatusCode.OK)]
    [ProducesResponseType((int)HttpStatusCode.BadRequest)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult<ReasonForScrapDto>> Put([FromRoute] string key, [FromBody] ReasonForScrapDto dto)
    {
        var currentUser = GetCurrentUser();
        // The current user is passed alongside the key and body, and the result of UpdateAsync is
        // returned unchanged with 200.
        var updatedItem = await reasonForScrapsService.UpdateAsync(key, dto, currentUser);
        return Ok(updatedItem);
    }

    [HttpDelete("{key}")]
    [RequirePermission("reason-for-scraps", AccessLevel.Write)]
    [ProducesResponseType((int)HttpStatusCode.NoContent)]
    [ProducesResponseType((int)HttpStatusCode.NotFound)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // This action has no concurrency attribute and returns 204 once DeleteAsync completes.
        await reasonForScrapsService.DeleteAsync(key);
        return NoContent();
    }
}
