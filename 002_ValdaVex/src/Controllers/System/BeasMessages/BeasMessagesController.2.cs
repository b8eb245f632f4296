/*
 * Gives the signed-in user their current BEAS messages and lets them mark one event as processed.
 * Both actions take the user from GetCurrentUser on the base controller and pass it to the
 * repository. The repository decides which rows belong to that user and whether the mark succeeds.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Shared;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.BeasMessages;


[Route("api/system/BeasMessages")]
[Tags("Beas Messages")]
public class BeasMessagesController : BaseODataController
{
    private readonly IBeasMessagesRepository service;

    public BeasMessagesController(IBeasMessagesRepository service)
    {
        this.service = service;
    }

    [HttpGet("current")]
    [ProducesResponseType(typeof(IEnumerable<BeasBusiness.Models.BeasEvent.BeasMessageDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult> GetCurrent()
    {
        var currentUser = GetCurrentUser();
        var rows = await service.GetForUserAsync(currentUser);
        return new JsonResult(rows, RenrizaJsonOptions.PascalCase);
    }

    /// <summary>
    /// The int route constraint keeps a non-numeric event number from matching this action. A false
    /// result from the repository becomes a 404 naming the EventNumber; otherwise the reply is 204
    /// with no body.
    /// </summary>
    [HttpPost("{eventNumber:int}/process")]
    [RequirePermission("home.beas-messages", AccessLevel.Read)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult> Process(
        [FromRoute] int eventNumber,
        CancellationToken cancellationToken = default)
    {
        var currentUser = GetCurrentUser();
        var ok = await service.MarkProcessedAsync(eventNumber, currentUser, cancellationToken);
        if (!ok)
            return RENRIZANotFound("Beas Message", ("EventNumber", eventNumber));

        return NoContent();
    }
}
