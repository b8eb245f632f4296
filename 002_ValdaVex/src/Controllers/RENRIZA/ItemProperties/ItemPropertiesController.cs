using BeasBusiness.Models.ItemProperty;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using ValdaVex.Infrastructure.Authorization;

namespace ValdaVex.Controllers.RENRIZA.ItemProperties;

/// <summary>
/// The SAP item properties (OITG), the RENRIZA model's entity set ItemProperties, which the
/// beas_odata_query tool offers like every set of the model. The rows are covered by
/// 'mrp-scenarios', whose item property filter they fill.
/// </summary>
[Route("api/renriza/ItemProperties")]
[Microsoft.AspNetCore.Http.Tags("Item Properties")]
[RequirePermission("mrp-scenarios", AccessLevel.Read)]
public class ItemPropertiesController(IItemPropertiesRepository service) : BaseODataController
{
    [HttpGet]
    [ProducesResponseType(typeof(IQueryable<ItemPropertyDto>), 200)]
    public ActionResult<IQueryable<ItemPropertyDto>> Get() => Ok(service.Get());
}
