/*
 * Stores grid layouts per user and scopes every call to the caller given by GetCurrentUser.
 * Listing filters the repository query to the caller's user code. The by-key endpoints treat the
 * text before the key's first '|' as the owner and refuse any key whose owner is not the caller.
 * Writes overwrite dto.UserCode with the caller before upserting. Bulk deletion by user is allowed
 * for the caller's own code or for holders of full control on admin.users.
 */
using System.Linq;
using BeasBusiness.Models.UserGridState;
using BeasBusiness.Services.Repositories.Entities;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.System.UserGridStates;

[Route("api/system/UserGridStates")]
[Tags("User Grid States")]
public class UserGridStatesController : BaseODataController
{
    private readonly IUserGridStatesRepository userGridStatesService;

    public UserGridStatesController(IUserGridStatesRepository userGridStatesService)
    {
        this.userGridStatesService = userGridStatesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<UserGridStateDto>), 200)]
    public ActionResult<IQueryable<UserGridStateDto>> Get()
    {
        string userCode = GetCurrentUser();

        // The filter is composed onto the repository's query, so the result stays an IQueryable
        // limited to rows whose UserCode equals the caller's by ordinal ==.
        return Ok(userGridStatesService.Get()
                                    .Where(state => state.UserCode == userCode));
    }

    [HttpGet("by-key")]
    [ProducesResponseType(typeof(UserGridStateDto), 200)]
    public async Task<ActionResult> GetByKey([FromQuery] string key)
    {
        // Checked before any repository call, so a foreign key is refused whether or not that
        // state exists.
        if (!IsOwnKey(key))
        {
            return RENRIZAForbidden();
        }

        var userGridState = await userGridStatesService.GetByKeyAsync(key);
        return new JsonResult(userGridState, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("by-key")]
    [ProducesResponseType(typeof(UserGridStateDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> Put([FromQuery] string key, [FromBody] UserGridStateDto dto)
    {
        if (!IsOwnKey(key))
        {
            return RENRIZAForbidden();
        }
        //Force the stored user_code to the authenticated identity, same rule on every write
        dto.UserCode = GetCurrentUser();
        var userGridState = await userGridStatesService.UpsertAsync(dto);
        return new JsonResult(userGridState, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("by-key")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult> Delete([FromQuery] string key)
    {
        if (!IsOwnKey(key))
        {
            return RENRIZAForbidden();
        }
        await userGridStatesService.DeleteAsync(key);
        return NoContent();
    }

    //Bulk-clear every grid state of one user (the user's own states, or anyone's with full user administration control)

    [HttpDelete("user/{userCode}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> DeleteAllForUser([FromRoute] string userCode)
    {
        // Forbidden only when both checks fail; e.g. a caller 'U1' asking for ' u1 ' passes
        // IsCurrentUser after trimming and case folding.
        if (!IsCurrentUser(userCode) && !HasFullControl("admin.users"))
        {
            return RENRIZAForbidden();
        }
        await userGridStatesService.DeleteAllForUserAsync(userCode);
        return NoContent();
    }

    private bool IsOwnKey(string key)
    {
        // Uses the first '|': for 'U1|orders|main' the owner is 'U1'. With no '|' IndexOf gives
        // -1, and a leading '|' gives 0; both make the key refused.
        int separator = key.IndexOf('|');
        return separator > 0 && IsCurrentUser(key.Substring(0, separator));
    }

    private bool IsCurrentUser(string userCode)
    {
        // Only the supplied code is trimmed; the current user's code is compared as returned.
        return string.Equals(userCode.Trim(), GetCurrentUser(), StringComparison.OrdinalIgnoreCase);
    }
}
