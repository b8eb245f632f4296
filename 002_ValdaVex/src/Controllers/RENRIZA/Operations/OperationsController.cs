/*
 * Provides create, read, update and delete for operations keyed by a single string code, with each
 * action handing off to one repository. Reads need Read on operation-catalogs, and the write
 * actions add Write on the same key. The keyed GET and the PUT carry identical
 * OptimisticConcurrency arguments that name the operation table and its operation-code child link,
 * so keep both attributes the same when changing either. Create and update pass the current user
 * to the repository, while delete passes only the key.
 */
using ValdaVex.Infrastructure.Authorization;
using ValdaVex.Infrastructure.Filters;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.Operation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using System.Linq;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.Operations
{
  /// <summary>
  /// Operations Controller
  /// </summary>
  [Route("api/renriza/Operations")]
  [Microsoft.AspNetCore.Http.Tags("Operations")]
  [RequirePermission("operation-catalogs", AccessLevel.Read)]
  public class OperationsController : BaseODataController
  {
    private readonly IOperationsRepository operationsService;

    /// <summary>
    /// Constructor
    /// </summary>
    public OperationsController(IOperationsRepository operationsService)
    {
      this.operationsService = operationsService;
    }
    
    /// <summary>
    /// Get all operations
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<OperationDto>), 200)]
    public ActionResult<IQueryable<OperationDto>> Get()
    {
      return Ok(operationsService.Get());
    }

    /// <summary>
    /// Get a specific operation by key
    /// </summary>
    [HttpGet("{key}")]
    [OptimisticConcurrency("BEAS_AG", Including = new[] { "BEAS_AG_WKZ(OperationCode)" })]
    [ProducesResponseType(typeof(OperationDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OperationDto>> Get([FromRoute] string key)
    {
      // Only a null result leads to the not-found branch, and any exception from the repository
      // propagates unchanged.
      var result = await operationsService.GetByKeyAsync(key);
      if (result == null)
      {
        return RENRIZANotFound("OPERATION", key);
      }
      return Ok(result);
    }

    /// <summary>
    /// Create a new operation
    /// </summary>
    [HttpPost]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [ProducesResponseType(typeof(OperationDto), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<OperationDto>> Post([FromBody] OperationDto dto)
    {
      var user = GetCurrentUser();
      var result = await operationsService.CreateAsync(dto, user);
      // The Location value is built from result.Code, so it follows the code as the repository
      // returns it. For example, code "A100" gives .../Operations/A100.
      return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
    }

    /// <summary>
    /// Update an existing operation
    /// </summary>
    [HttpPut("{key}")]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [OptimisticConcurrency("BEAS_AG", Including = new[] { "BEAS_AG_WKZ(OperationCode)" })]
    [ProducesResponseType(typeof(OperationDto), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<OperationDto>> Put([FromRoute] string key, [FromBody] OperationDto dto)
    {
      var user = GetCurrentUser();
      // The route key chooses the record, and the body goes to the repository unchanged together
      // with the user.
      var result = await operationsService.UpdateAsync(key, dto, user);
      return Ok(result);
    }

    /// <summary>
    /// Delete an operation
    /// </summary>
    [HttpDelete("{key}")]
    [RequirePermission("operation-catalogs", AccessLevel.Write)]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
      // Unlike create and update, no user is passed here. The action catches nothing, so the
      // listed 404 and 409 can only arise inside the repository or the pipeline.
      await operationsService.DeleteAsync(key);
      return NoContent();
    }
  }
}
