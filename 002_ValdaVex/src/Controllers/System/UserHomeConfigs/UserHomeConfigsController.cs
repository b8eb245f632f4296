/*
 * Keeps one home configuration per user, always keyed by the caller's user code from
 * GetCurrentUser, so no endpoint takes a user parameter. A read returns 204 when nothing is
 * stored. A write validates ConfigJson before upserting it with a version. A delete removes the
 * caller's configuration.
 */
using BeasBusiness.Models.UserHomeConfig;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using ValdaVex.Infrastructure.Serialization;
using Microsoft.AspNetCore.Mvc;
using System.Text;

namespace ValdaVex.Controllers.System.UserHomeConfigs;

[Route("api/system/UserHomeConfigs")]
[Tags("User Home Configs")]
public class UserHomeConfigsController : BaseODataController
{
    /// <summary>
    /// The limit is 262,144 UTF-8 bytes, not characters, so multi-byte text reaches it with fewer
    /// characters.
    /// </summary>
    private const int MaxConfigJsonBytes = 256 * 1024; // 256 KB

    private readonly IUserHomeConfigsRepository service;

    public UserHomeConfigsController(IUserHomeConfigsRepository service)
    {
        this.service = service;
    }

    [HttpGet("current")]
    [ProducesResponseType(typeof(UserHomeConfigDto), 200)]
    [ProducesResponseType(204)]
    public async Task<ActionResult> GetCurrent()
    {
        string userCode = GetCurrentUser();
        UserHomeConfigDto dto = await service.GetByUserAsync(userCode);

        if (dto is null)
        {
            return NoContent();
        }

        return new JsonResult(dto, RenrizaJsonOptions.PascalCase);
    }

    [HttpPut("current")]
    [ProducesResponseType(typeof(UserHomeConfigDto), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult> PutCurrent([FromBody] UserHomeConfigDto dto)
    {
        string userCode = GetCurrentUser();

        // Rejects a missing body and a blank or whitespace-only ConfigJson before the size check,
        // which needs a non-null string.
        if (dto is null || string.IsNullOrWhiteSpace(dto.ConfigJson))
        {
            throw FieldValidationException.Required("ConfigJson");
        }

        if (Encoding.UTF8.GetByteCount(dto.ConfigJson) > MaxConfigJsonBytes)
        {
            throw new ArgumentException($"ConfigJson exceeds {MaxConfigJsonBytes} bytes.");
        }

        // Zero or negative versions become 1; e.g. Version 0 is stored as 1, Version 3 as 3.
        int version = dto.Version > 0 ? dto.Version : 1;
        UserHomeConfigDto saved = await service.UpsertAsync(userCode, dto.ConfigJson, version);
        return new JsonResult(saved, RenrizaJsonOptions.PascalCase);
    }

    [HttpDelete("current")]
    [ProducesResponseType(204)]
    public async Task<ActionResult> DeleteCurrent()
    {
        string userCode = GetCurrentUser();
        await service.DeleteByUserAsync(userCode);
        return NoContent();
    }
}
