/*
 * Exposes three HTTP controllers for the alternative resources, parallel resources and tools
 * attached to an item's routing positions, each addressed by item code, position id and a
 * sub-position id. All three receive the same repository interface through the constructor and
 * hand every read and write to it, only turning its results into HTTP responses. The class-level
 * attribute asks for read access on "routing-headers", and POST, PUT and DELETE each add their own
 * read-write requirement. Write actions take the current user from the base controller and pass it
 * to the repository together with the route keys or body.
 */
using ValdaVex.Controllers;
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.ItemRoutingDALROREL
{
    /// <summary>
    /// The route prefix and read permission here cover every action in the class; the write actions
    /// carry their own ReadWrite attribute as well.
    /// </summary>
    [Route("api/renriza/ItemRoutingAlternative")]
    [Tags("Item Routing Alternative")]
    [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ItemRoutingAlternativeController : BaseODataController
    {
        /// <summary>
        /// Injected repository that serves every action of this controller, held for the
        /// controller's lifetime.
        /// </summary>
        private readonly IItemRoutingDALRORELRepository dalrorelRepository;

        public ItemRoutingAlternativeController(IItemRoutingDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        /// <summary>
        /// Passes the repository's queryable straight into a 200 response, with no filtering or
        /// paging done in this method.
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemRoutingAlternativeDto>), 200)]
        public ActionResult<IQueryable<ItemRoutingAlternativeDto>> Get()
        {
            return Ok(dalrorelRepository.GetAlternativeResources());
        }

        /// <summary>
        /// The three segments form the composite key, so GET
        /// api/renriza/ItemRoutingAlternative/A100/10/2 binds keyItemCode "A100", keyPositionId 10
        /// and keyAlternativePositionId 2.
        /// </summary>
        [HttpGet("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
        [ProducesResponseType(typeof(ItemRoutingAlternativeDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingAlternativeDto>> Get(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyAlternativePositionId)
        {
            var dto = await dalrorelRepository.GetAlternativeAsync(keyItemCode, keyPositionId, keyAlternativePositionId);
            // A null from the repository means no matching row, and RENRIZANotFound builds the 404
            // from the entity code and all three keys.
            if (dto == null)
                return RENRIZANotFound("ITEM_ROUTING_RESOURCE", keyItemCode, keyPositionId, keyAlternativePositionId);

            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingAlternativeDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<ActionResult<ItemRoutingAlternativeDto>> Post(
            [FromBody] ItemRoutingAlternativeDto dto)
        {
            // The user from the base controller goes to the repository with the body, so the
            // repository sees who made the request.
            var currentUser = GetCurrentUser();
            var result = await dalrorelRepository.CreateAlternativeAsync(dto, currentUser);
            // Both Get overloads share one name, and the three route values pick the keyed one for
            // the Location header. The values come from the returned result rather than the
            // request body, so the header points at the keys the repository actually stored, for
            // example .../A100/10/2.
            return CreatedAtAction(nameof(Get),
                new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId, keyAlternativePositionId = result.AlternativePositionId },
                result);
        }

        [HttpPut("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingAlternativeDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingAlternativeDto>> Put(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyAlternativePositionId,
            [FromBody] ItemRoutingAlternativeDto dto)
        {
            var currentUser = GetCurrentUser();
            // The route keys name the row to change and the body carries the new values; the
            // response is the dto the repository returns, not the request body.
            var result = await dalrorelRepository.UpdateAlternativeAsync(keyItemCode, keyPositionId, keyAlternativePositionId, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{keyItemCode}/{keyPositionId}/{keyAlternativePositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyAlternativePositionId)
        {
            var currentUser = GetCurrentUser();
            // A 204 with no body is sent once the repository call finishes; if the call throws, no
            // 204 is sent.
            await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyAlternativePositionId, currentUser);
            return NoContent();
        }
    }

    /// <summary>
    /// Same pattern as the alternative controller, applied to parallel resources under their own
    /// route prefix and the same read permission.
    /// </summary>
    [Route("api/renriza/ItemRoutingParallel")]
    [Tags("Item Routing Parallel")]
    [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ItemRoutingParallelController : BaseODataController
    {
        /// <summary>
        /// Injected repository, the same interface type the alternative controller uses.
        /// </summary>
        private readonly IItemRoutingDALRORELRepository dalrorelRepository;

        public ItemRoutingParallelController(IItemRoutingDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemRoutingParallelDto>), 200)]
        public ActionResult<IQueryable<ItemRoutingParallelDto>> Get()
        {
            // The repository's parallel queryable goes into a 200 response with no filtering here.
            return Ok(dalrorelRepository.GetParallelResources());
        }

        /// <summary>
        /// The third route segment here binds the parallel position id, for example .../A100/10/3
        /// gives keyParallelPositionId 3.
        /// </summary>
        [HttpGet("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
        [ProducesResponseType(typeof(ItemRoutingParallelDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingParallelDto>> Get(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyParallelPositionId)
        {
            var dto = await dalrorelRepository.GetParallelAsync(keyItemCode, keyPositionId, keyParallelPositionId);
            // A null lookup result produces the 404 from RENRIZANotFound with the three keys
            // passed in.
            if (dto == null)
                return RENRIZANotFound("ITEM_ROUTING_RESOURCE", keyItemCode, keyPositionId, keyParallelPositionId);

            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingParallelDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<ActionResult<ItemRoutingParallelDto>> Post(
            [FromBody] ItemRoutingParallelDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await dalrorelRepository.CreateParallelAsync(dto, currentUser);
            // The Location header is built from the created result's ItemCode, PositionId and
            // ParallelPositionId, which select the keyed Get overload.
            return CreatedAtAction(nameof(Get),
                new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId, keyParallelPositionId = result.ParallelPositionId },
                result);
        }

        [HttpPut("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingParallelDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingParallelDto>> Put(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyParallelPositionId,
            [FromBody] ItemRoutingParallelDto dto)
        {
            var currentUser = GetCurrentUser();
            // Route keys and body are both passed through, and the repository's returned dto is
            // sent back with 200.
            var result = await dalrorelRepository.UpdateParallelAsync(keyItemCode, keyPositionId, keyParallelPositionId, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{keyItemCode}/{keyPositionId}/{keyParallelPositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyParallelPositionId)
        {
            var currentUser = GetCurrentUser();
            // Returns 204 without a body after the repository call completes.
            await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyParallelPositionId, currentUser);
            return NoContent();
        }
    }

    /// <summary>
    /// Same controller pattern again for tools, with its own route prefix and the same read
    /// permission on "routing-headers".
    /// </summary>
    [Route("api/renriza/ItemRoutingTool")]
    [Tags("Item Routing Tool")]
    [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.Read)]
    public class ItemRoutingToolController : BaseODataController
    {
        /// <summary>
        /// Injected repository that every tool action calls.
        /// </summary>
        private readonly IItemRoutingDALRORELRepository dalrorelRepository;

        public ItemRoutingToolController(IItemRoutingDALRORELRepository dalrorelRepository)
        {
            this.dalrorelRepository = dalrorelRepository;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemRoutingToolDto>), 200)]
        public ActionResult<IQueryable<ItemRoutingToolDto>> Get()
        {
            // The repository's tool queryable is returned in a 200 response as it is.
            return Ok(dalrorelRepository.GetTools());
        }

        /// <summary>
        /// The third route segment binds the tool position id, for example .../A100/10/1 gives
        /// keyToolPositionId 1.
        /// </summary>
        [HttpGet("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
        [ProducesResponseType(typeof(ItemRoutingToolDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingToolDto>> Get(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyToolPositionId)
        {
            var dto = await dalrorelRepository.GetToolAsync(keyItemCode, keyPositionId, keyToolPositionId);
            // A null lookup result maps to a 404 built from the entity code and the three keys.
            if (dto == null)
                return RENRIZANotFound("ITEM_ROUTING_RESOURCE", keyItemCode, keyPositionId, keyToolPositionId);

            return Ok(dto);
        }

        [HttpPost]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingToolDto), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<ActionResult<ItemRoutingToolDto>> Post(
            [FromBody] ItemRoutingToolDto dto)
        {
            var currentUser = GetCurrentUser();
            var result = await dalrorelRepository.CreateToolAsync(dto, currentUser);
            // The created tool's own keys build the Location route, so it reflects whatever the
            // repository stored.
            return CreatedAtAction(nameof(Get),
                new { keyItemCode = result.ItemCode, keyPositionId = result.PositionId, keyToolPositionId = result.ToolPositionId },
                result);
        }

        [HttpPut("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(typeof(ItemRoutingToolDto), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<ItemRoutingToolDto>> Put(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyToolPositionId,
            [FromBody] ItemRoutingToolDto dto)
        {
            var currentUser = GetCurrentUser();
            // The update gets both the addressing keys from the route and the new values from the
            // body, together with the current user.
            var result = await dalrorelRepository.UpdateToolAsync(keyItemCode, keyPositionId, keyToolPositionId, dto, currentUser);
            return Ok(result);
        }

        [HttpDelete("{keyItemCode}/{keyPositionId}/{keyToolPositionId}")]
        [RequirePermission("routing-headers", BeasBusiness.Models.Permission.AccessLevel.ReadWrite)]
        [ProducesResponseType(204)]
        [ProducesResponseType(401)]
        [ProducesResponseType(404)]
        public async Task<ActionResult> Delete(
            [FromRoute] string keyItemCode,
            [FromRoute] int keyPositionId,
            [FromRoute] int keyToolPositionId)
        {
            var currentUser = GetCurrentUser();
            // Sends 204 with no body once the repository has handled the delete.
            await dalrorelRepository.DeleteAsync(keyItemCode, keyPositionId, keyToolPositionId, currentUser);
            return NoContent();
        }
    }
}
