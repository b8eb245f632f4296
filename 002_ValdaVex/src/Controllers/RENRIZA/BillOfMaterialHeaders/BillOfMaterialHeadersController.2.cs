/*
 * Provides create, read, update and delete over bill of material headers keyed by an ItemCode
 * string under api/renriza/BillOfMaterialHeaders. Reads need the class-level read permission on
 * bill-of-materials, and Post, Put and Delete each also carry a write-level attribute. Each write
 * action first fetches the caller with GetCurrentUser and then passes it with the DTO or key to
 * the repository, which does the persistence.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BillOfMaterialHeaders
{
    /// <summary>
    /// BOM表头
    /// </summary>
    [Route("api/renriza/BillOfMaterialHeaders")]
    [Tags("Bill of Material Headers")]
    [RequirePermission("bill-of-materials", AccessLevel.Read)]
    public class BillOfMaterialHeadersController : BaseODataController
    {
        private readonly IBillOfMaterialHeadersRepository billOfMaterialHeadersService;

        /// <summary>
        /// 初始化BOM表头控制器
        /// </summary>
        public BillOfMaterialHeadersController(IBillOfMaterialHeadersRepository billOfMaterialHeadersService)
        {
            this.billOfMaterialHeadersService = billOfMaterialHeadersService;
        }

        /// <summary>
        /// 获取所有BOM表头
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<BillOfMaterialHeaderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<BillOfMaterialHeaderDto>> Get()
        {
            return Ok(billOfMaterialHeadersService.Get());
        }

        /// <summary>
        /// 根据ItemCode获取BOM表头
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(BillOfMaterialHeaderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BillOfMaterialHeaderDto>> Get([FromRoute] string key)
        {
            // The key is the route string as received; the controller does no trimming or case
            // handling before the lookup.
            var billOfMaterialHeader = await billOfMaterialHeadersService.GetByKeyAsync(key);
            if (billOfMaterialHeader == null)
            {
                // A null from the repository is the only not-found path here; the entity label and
                // the ItemCode value go into the reply.
                return RENRIZANotFound("Bill of Material Header", ("ItemCode", key));
            }

            return Ok(billOfMaterialHeader);
        }

        /// <summary>
        /// 创建BOM表头
        /// </summary>
        [HttpPost]
        [RequirePermission("bill-of-materials", AccessLevel.Write)]
        [ProducesResponseType(typeof(BillOfMaterialHeaderDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        public async Task<ActionResult<BillOfMaterialHeaderDto>> Post([FromBody] BillOfMaterialHeaderDto dto)
        {
            // Fetched here because the repository call takes the user alongside the DTO.
            var user = GetCurrentUser();
            var createdEntity = await billOfMaterialHeadersService.CreateAsync(dto, user);
            // The Location URL is generated from the action named Get with key set from the
            // created entity's ItemCode, not the incoming DTO's. For example, a returned ItemCode
            // of A100 yields a link ending in BillOfMaterialHeaders/A100, and the body is that
            // created entity.
            return CreatedAtAction(nameof(Get), new { key = createdEntity.ItemCode }, createdEntity);
        }

        /// <summary>
        /// 更新BOM表头
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("bill-of-materials", AccessLevel.Write)]
        [ProducesResponseType(typeof(BillOfMaterialHeaderDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<BillOfMaterialHeaderDto>> Put([FromRoute] string key, [FromBody] BillOfMaterialHeaderDto dto)
        {
            var user = GetCurrentUser();
            // The route key and the body go to UpdateAsync as given; this action does not check
            // that the key matches the DTO's ItemCode.
            var updatedEntity = await billOfMaterialHeadersService.UpdateAsync(key, dto, user);
            return Ok(updatedEntity);
        }

        /// <summary>
        /// 删除BOM表头
        /// </summary>
        [HttpDelete("{key}")]
        [RequirePermission("bill-of-materials", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            await billOfMaterialHeadersService.DeleteAsync(key);
            // NoContent follows once DeleteAsync completes; this method has no not-found branch of
            // its own.
            return NoContent();
        }
    }
}
