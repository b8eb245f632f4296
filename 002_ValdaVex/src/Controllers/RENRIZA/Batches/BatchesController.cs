/*
 * Reads and updates a single batch by its absEntry key and lists that batch's warehouses, writing
 * every response as JSON with the PascalCase serializer options. Unlike the other controllers, it
 * derives from ControllerBase. Inside Put it uses the injected authorization service to check one
 * extra permission, which decides between a full update and a master-data-only update.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Serialization;
using BeasBusiness.Models.Batch;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.QcOrder.QcOrderBatchOption;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace ValdaVex.Controllers.RENRIZA.Batches
{
    [ApiController]
    [Route("api/renriza/Batches")]
    [Tags("Batches")]
    public class BatchesController : ControllerBase
    {
        private readonly IBatchesRepository batchesService;
        /// <summary>
        /// Used only by Put to evaluate StatusChangePolicy for the current user.
        /// </summary>
        private readonly IAuthorizationService authorizationService;

        public BatchesController(
            IBatchesRepository batchesService,
            IAuthorizationService authorizationService)
        {
            this.batchesService = batchesService;
            this.authorizationService = authorizationService;
        }

        /// <summary>
        /// Because of the int constraint, a non-numeric segment does not match this route at all.
        /// </summary>
        [HttpGet("{absEntry:int}")]
        [RequirePermissionAny(AccessLevel.Read, "batches", "qc-batches-to-verify")]
        [ProducesResponseType(typeof(QcOrderBatchDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Get(
            [FromRoute] int absEntry)
        {
            // A missing batch raises EntityNotFoundException with the BATCH code instead of the
            // action returning a not-found result.
            var result = await this.batchesService.GetByKeyAsync(absEntry) ?? throw new EntityNotFoundException("BATCH", absEntry);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpPut("{absEntry:int}")]
        [RequirePermissionAny(AccessLevel.Write, "batches", "qc-orders")]
        [ProducesResponseType(typeof(QcOrderBatchDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Put(
            [FromRoute] int absEntry,
            [FromBody] QcOrderBatchDto dto)
        {
            // Write access on batches = full update; otherwise master-data only.
            var statusAuth = await this.authorizationService.AuthorizeAsync(this.User, null, StatusChangePolicy);
            // The action admits write access on either batches or qc-orders, but only callers who
            // pass StatusChangePolicy get UpdateAsync. A caller with qc-orders write access alone
            // falls through to UpdateMasterDataAsync with the same dto.
            var result = statusAuth.Succeeded
                ? await this.batchesService.UpdateAsync(absEntry, dto)
                : await this.batchesService.UpdateMasterDataAsync(absEntry, dto);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        [HttpGet("{absEntry:int}/warehouses")]
        [RequirePermissionAny(AccessLevel.Read, "batches", "qc-batches-to-verify")]
        [ProducesResponseType(typeof(List<BatchWarehouseDto>), StatusCodes.Status200OK)]
        public async Task<ActionResult> GetWarehouses(
            [FromRoute] int absEntry)
        {
            // The warehouse list is returned exactly as the repository gives it, with no not-found
            // check on absEntry.
            var result = await this.batchesService.GetWarehousesAsync(absEntry);
            return new JsonResult(result, RenrizaJsonOptions.PascalCase);
        }

        /// <summary>
        /// The policy name is built from the batches area and the integer value of
        /// AccessLevel.Write, giving the form Perm:batches:&lt;number&gt;.
        /// </summary>
        private static readonly string StatusChangePolicy =
            "Perm:" + "batches" + ":" + (int)AccessLevel.Write;
    }
}
