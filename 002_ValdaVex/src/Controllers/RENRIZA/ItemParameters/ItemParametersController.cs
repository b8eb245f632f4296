using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;

namespace ValdaVex.Controllers.RENRIZA.ItemParameters;

/// <summary>
/// Read access on items is needed for the class, and the one action also asks for write access.
/// </summary>
[Route("api/renriza/ItemParameters")]
[Tags("ItemParameters")]
[RequirePermission("items", AccessLevel.Read)] // Read = 1
public class ItemParametersController : BaseODataController // Controller that handles requests related to Item Parameters.
{
    private readonly IItemParametersRepository itemParametersService;

    public ItemParametersController(IItemParametersRepository itemParametersService)
        => this.itemParametersService = itemParametersService;

    /// <summary>
    /// Returns, from a given list of item codes, the items that have associated parameters.
    /// </summary>
    /// <param name="codes"> Item codes to check. </param>
    /// <returns> A list of item codes that have ItemParameter rows.</returns>
    [HttpPost]
    [RequirePermission("items", AccessLevel.Write)] // Write = 2
    [ProducesResponseType(typeof(IEnumerable<string>), 200)]
    public async Task<ActionResult<IEnumerable<string>>> WithParameters([FromBody] string[] codes)
    {
        // The reply is only the codes from the input that have parameters, so an empty input gets
        // an empty reply.
        var itemsWithParameters = await itemParametersService.GetItemCodesWithParametersAsync(codes);
        return Ok(itemsWithParameters);
    }
}
