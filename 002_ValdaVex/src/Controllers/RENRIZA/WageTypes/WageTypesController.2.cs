/*
 * Provides read and write access to wage types under api/renriza/WageTypes, keyed by the wage type
 * code. The class-level attribute marks every action with the "wage-types" Read permission, and
 * create, update and delete add Write. Writes obtain the acting user from the base controller's
 * GetCurrentUser and pass it to the repository along with the DTO. Reads return either the
 * repository query or a single record, with a not-found result when the keyed lookup returns null.
 */
using ValdaVex.Others.Authorization;
using ValdaVex.Others.Localization;
using Localization.Resources;
using BeasBusiness.Models;
using BeasBusiness.Models.Common;
using BeasBusiness.Models.Resource.ResourceCapacity;
using BeasBusiness.Models.WageType;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services;
using BeasBusiness.Services.Repositories;
using BeasBusiness.Services.Repositories.Config;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Queries.Formatting;
using BeasBusiness.Services.Queries.Odata;
using BeasBusiness.Services.Queries.QueryBuilders;
using BeasBusiness.Services.Repositories.DataImports;
using BeasBusiness.Services.Repositories.DocumentProcessing;
using BeasBusiness.Services.Repositories.Documents;
using BeasBusiness.Services.Repositories.Documents.BusinessPartner;
using BeasBusiness.Services.Repositories.Documents.BusinessPartner.BusinessPartner;
using BeasBusiness.Services.Repositories.Documents.ResourceAssignment;
using BeasBusiness.Services.Repositories.Documents.Sales;
using BeasBusiness.Services.Repositories.DocumentTemplates;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.OData;
using Microsoft.OData.Edm;
using Microsoft.AspNetCore.OData.Query.Container;
using Microsoft.AspNetCore.OData.Routing;

namespace ValdaVex.Controllers.RENRIZA.WageTypes;

[Route("api/renriza/WageTypes")]
[Tags("Wage Types")]
[RequirePermission("wage-types", AccessLevel.Read)]
public class WageTypesController : BaseODataController
{
    private readonly IWageTypesRepository wageTypesService;

    public WageTypesController(IWageTypesRepository wageTypesService)
    {
        this.wageTypesService = wageTypesService;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<WageTypeDto>), StatusCodes.Status200OK)]
    public ActionResult<IQueryable<WageTypeDto>> Get()
    {
        return Ok(wageTypesService.Get());
    }

    /// <summary>
    /// This overload shares the name Get with the list action, and the {key} template is what tells
    /// them apart in routing.
    /// </summary>
    [HttpGet("{key}")]
    [ProducesResponseType(typeof(WageTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WageTypeDto>> Get([FromRoute] string key)
    {
        var item = await wageTypesService.GetByKeyAsync(key);
        if (item == null)
        {
            // The ("WageType", key) pair names the key field reported in the not-found result.
            return RENRIZANotFound("Wage Type", ("WageType", key));
        }

        return Ok(item);
    }

    [HttpPost]
    [RequirePermission("wage-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(WageTypeDto), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult<WageTypeDto>> Post([FromBody] WageTypeDto dto)
    {
        // Unlike the transit time controller, the user comes from GetCurrentUser rather than from
        // reading the "UserCode" claim directly.
        var user = GetCurrentUser();
        var created = await wageTypesService.CreateAsync(dto, user);
        // nameof(Get) matches both Get actions. Supplying the key route value makes link
        // generation pick the {key} template, so the Location header points at the new record's
        // keyed URL built from created.WageType.
        return CreatedAtAction(nameof(Get), new { key = created.WageType }, created);
    }

    [HttpPut("{key}")]
    [RequirePermission("wage-types", AccessLevel.Write)]
    [ProducesResponseType(typeof(WageTypeDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<WageTypeDto>> Put([FromRoute] string key, [FromBody] WageTypeDto dto)
    {
        var user = GetCurrentUser();
        // The route key and the body are both passed on, and this method does not check that they
        // agree.
        var updated = await wageTypesService.UpdateAsync(key, dto, user);
        return Ok(updated);
    }

    [HttpDelete("{key}")]
    [RequirePermission("wage-types", AccessLevel.Write)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<ActionResult> Delete([FromRoute] string key)
    {
        // Returns 204 whenever DeleteAsync completes without throwing; the method itself produces
        // no 404 or 409.
        await wageTypesService.DeleteAsync(key);
        return NoContent();
    }
}
