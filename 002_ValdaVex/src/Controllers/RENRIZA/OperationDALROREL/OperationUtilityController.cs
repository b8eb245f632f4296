/*
 * Provides create, read, update and delete for operation utilities, each addressed by a composite
 * key of an operation code and an integer utility position. Every action hands off to one
 * repository, and the write actions first fetch the current user and pass it along. The class
 * requires Read on operation-catalogs, and each write action adds a Write requirement on the same
 * key. Only the keyed GET checks for a missing record itself. PUT and DELETE have no null check of
 * their own, so the 404 they list has to come from the repository or the pipeline.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Operation.OperationDALROREL;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.OperationDALROREL
{
  /// <summary>
  /// Controller for managing Operation Utilities
  /// </summary>
  [Route("api/renriza/OperationUtility")]
  [Microsoft.AspNetCore.Http.Tags("Operation Utility")]
  [RequirePermission("operation-catalogs", AccessLevel.Read)]

  public class OperationUtilityController : BaseODataController
  {
    private readonly IOperationDALRORELRepository dalrorelRepository;

    public OperationUtilityController(IOperationDALRORELRepository dalrorelRepository)
    {
      this.dalrorelRepository = dalrorelRepository;
    }
    
    /// Gets all operation utilities.
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<OperationUtilityDto>), 200)]
    public ActionResult<IQueryable<OperationUtilityDto>> Get()
    {
      return Ok(dalrorelRepository.GetUtilities());
    }


    /// Gets a specific operation utility by composite key.
    /// <param name="keyOperationCode">Operation Code</param>
    /// <param name="keyUtilityPositionId">Utility Position Id</param>
    [HttpGet("{keyOperationCode}/{keyUtilityPositionId}")]
    [ProducesResponseType(typeof(OperationUtilityDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OperationUtilityDto>> Get(
        [FromRoute] string keyOperationCode,
        [FromRoute] int keyUtilityPositionId)
    {
      // Both route segments are passed in declared order, so GET .../OperationUtility/OP10/3
      // arrives here as ("OP10", 3).
      var result = await dalrorelRepository.GetUtilityAsync(keyOperationCode, keyUtilityPositionId);
      if (result == null)
      {
        // The not-found result gets the entity tag and both parts of the composite key.
        return RENRIZANotFound("OPERATION_RESOURCE", keyOperationCode, keyUtilityPositionId);
      }

      return Ok(result);
    }

    /// Creates a new operation utility.
    [HttpPost]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [ProducesResponseType(typeof(OperationUtilityDto), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<ActionResult<OperationUtilityDto>> Post([FromBody] OperationUtilityDto dto)
    {
      // The user is read before the repository call because create, update and delete all pass it
      // to the repository with the data.
      var user = GetCurrentUser();
      var result = await dalrorelRepository.CreateUtilityAsync(dto, user);
      // The anonymous object's property names must match the keyed Get's parameter names for the
      // Location URL to be built. With OperationCode "OP10" and UtilityPositionId 3 it points at
      // .../OperationUtility/OP10/3. The values come from the repository's result, not from the
      // posted dto.
      return CreatedAtAction(nameof(Get), new { keyOperationCode = result.OperationCode, keyUtilityPositionId = result.UtilityPositionId }, result);
    }

    /// Updates an existing operation utility.
    [HttpPut("{keyOperationCode}/{keyUtilityPositionId}")]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [ProducesResponseType(typeof(OperationUtilityDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OperationUtilityDto>> Put(
        [FromRoute] string keyOperationCode,
        [FromRoute] int keyUtilityPositionId,
        [FromBody] OperationUtilityDto dto)
    {
      var user = GetCurrentUser();
      // The two route segments choose the record to change, and the body goes to the repository
      // unchanged.
      var result = await dalrorelRepository.UpdateUtilityAsync(keyOperationCode, keyUtilityPositionId, dto, user);
      return Ok(result);
    }

    /// Deletes an operation utility.
    [HttpDelete("{keyOperationCode}/{keyUtilityPositionId}")]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete(
        [FromRoute] string keyOperationCode,
        [FromRoute] int keyUtilityPositionId)
    {
      var user = GetCurrentUser();
      // The call returns nothing to inspect, so a 204 follows whenever the awaited delete
      // completes without throwing.
      await dalrorelRepository.DeleteAsync(keyOperationCode, keyUtilityPositionId, user);
      return NoContent();
    }
  }
}
