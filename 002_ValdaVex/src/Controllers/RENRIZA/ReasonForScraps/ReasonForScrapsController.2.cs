/*
 * Exposes create, read, update and delete HTTP endpoints for reason-for-scrap records, each
 * handing its work straight to the injected repository. The class-level attribute requires read
 * access on reason-for-scraps for every action, and Post, Put and Delete also carry a write-access
 * attribute. Post and Put pass the current user to the repository along with the body. Only the
 * keyed read turns a missing record into a not-found response; Put and Delete return success once
 * the repository call completes without throwing.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.ReasonForScrap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ReasonForScraps
{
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
        [ProducesResponseType(typeof(IQueryable<ReasonForScrapDto>), 200)]
        public ActionResult<IQueryable<ReasonForScrapDto>> Get()
        {
            // The repository's queryable is returned as is; this method neither filters nor
            // materialises it.
            return Ok(reasonForScrapsService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ReasonForScrapDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ReasonForScrapDto>> Get([FromRoute] string key)
        {
            var result = await reasonForScrapsService.GetByKeyAsync(key);

            // A null lookup result becomes a not-found response that names the key field ScrapId
            // and echoes the requested key.
            if (result == null)
            {
                return RENRIZANotFound("Reason for Scrap", ("ScrapId", key));
            }

            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("reason-for-scraps", AccessLevel.Write)]
        [ProducesResponseType(typeof(ReasonForScrapDto), 201)]
        [ProducesResponseType(400)]
        public async Task<ActionResult<ReasonForScrapDto>> Post([FromBody] ReasonForScrapDto dto)
        {
            var currentUser = GetCurrentUser();
            var created = await reasonForScrapsService.CreateAsync(dto, currentUser);

            // The route value key is filled from the created ScrapId, which matches the {key}
            // template, so the Location header points at the single-record Get for the new row.
            return CreatedAtAction(nameof(Get), new { key = created.ScrapId }, created);
        }

        [HttpPut("{key}")]
        [RequirePermission("reason-for-scraps", AccessLevel.Write)]
        [ProducesResponseType(typeof(ReasonForScrapDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ReasonForScrapDto>> Put([FromRoute] string key, [FromBody] ReasonForScrapDto dto)
        {
            var currentUser = GetCurrentUser();
            // The key comes from the route and the record from the body; this method does not
            // compare them and leaves both to UpdateAsync.
            var updated = await reasonForScrapsService.UpdateAsync(key, dto, currentUser);

            return Ok(updated);
        }

        [HttpDelete("{key}")]
        [RequirePermission("reason-for-scraps", AccessLevel.Write)]
        [ProducesResponseType(204)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            // 204 is returned whenever DeleteAsync completes; this method makes no existence check
            // of its own.
            await reasonForScrapsService.DeleteAsync(key);
            return NoContent();
        }
    }
}
