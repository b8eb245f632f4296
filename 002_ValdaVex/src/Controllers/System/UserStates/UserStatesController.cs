/*
 * Keeps small per-user JSON values under a fixed set of state keys, always for the caller given by
 * GetCurrentUser. Each endpoint first rejects a key outside AllowedKeys with an ArgumentException,
 * then reads, upserts or deletes the value for the caller and that key. A read returns 204 when no
 * value is stored. A write requires a non-null ValueJson within the byte cap and defaults a
 * non-positive version to 1.
 */
using BeasBusiness.Models.UserState;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace ValdaVex.Controllers.System.UserStates;

[Route("api/system/UserState")]
[Tags("User State")]
public class UserStatesController : BaseODataController
{
    //Cap the opaque JSON payload so a single key cannot grow unbounded.
    private const int MaxValueJsonBytes = 256 * 1024; // 256 KB

    private readonly IUserStatesRepository service;

    public UserStatesController(IUserStatesRepository service)
    {
        this.service = service;
    }

    [HttpGet("{key}")]
    [ProducesResponseType(typeof(UserStateDto), 200)]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> GetByKey(string key)
    {
        // Matching is case-insensitive, so 'RECENT-ITEMS' passes, but the key reaches the
        // repository with the casing the client sent.
        if (!AllowedKeys.Contains(key))
        {
            throw new ArgumentException($"Unknown state key '{key}'.");
        }

        string userCode = GetCurrentUser();
        UserStateDto dto = await service.GetByUserAndKeyAsync(userCode, key);

        if (dto is null)
        {
            return NoContent();
        } 

        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("{key}")]
    [ProducesResponseType(typeof(UserStateDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> PutByKey(string key, [FromBody] UserStateDto dto)
    {
        if (!AllowedKeys.Contains(key))
        {
            throw new ArgumentException($"Unknown state key '{key}'.");
        }
        // Only null is refused here; an empty or whitespace ValueJson is accepted and stored.
        if (dto is null || dto.ValueJson is null)
        {
            throw FieldValidationException.Required("ValueJson");
        }
        // Counted in UTF-8 bytes against 262,144; e.g. text whose characters each encode to 3
        // bytes exceeds the cap at 87,382 characters.
        if (Encoding.UTF8.GetByteCount(dto.ValueJson) > MaxValueJsonBytes)
        {
            throw new ArgumentException($"ValueJson exceeds {MaxValueJsonBytes} bytes.");
        }

        // Version 0 or below is stored as 1; a positive version is passed through unchanged.
        int version = dto.Version > 0 ? dto.Version : 1;
        UserStateDto saved = await service.UpsertAsync(GetCurrentUser(), key, dto.ValueJson, version);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("{key}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> DeleteByKey(string key)
    {
        if (!AllowedKeys.Contains(key))
        {
            throw new ArgumentException($"Unknown state key '{key}'.");
        }

        await service.DeleteByUserAndKeyAsync(GetCurrentUser(), key);
        return NoContent();
    }

    /// <summary>
    /// Every endpoint checks this set first, so a new state key must be added here before any
    /// request using it is accepted.
    /// </summary>
    private static readonly HashSet<string> AllowedKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        "recent-items",
        "preferences:beta-features",
        "product-costing-analysis.last-run",
        "product-costing-analysis.recalculate.last-run",
        "generalSettings.recentChanges",
        "generalSettings.recentVisits"
    };
}
