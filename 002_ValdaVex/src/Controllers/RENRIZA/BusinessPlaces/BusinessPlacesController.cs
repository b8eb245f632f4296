/*
 * Lists business places as a read-only queryable; the action declares no permission attribute and
 * no ProducesResponseType, unlike most sibling controllers.
 */
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.BusinessPlaces;

[Route("api/renriza/BusinessPlaces")]
[Microsoft.AspNetCore.Http.Tags("Business Places")]
public class BusinessPlacesController(IBusinessPlacesRepository businessPlacesService) : BaseODataController
{
    [HttpGet]
    public ActionResult<IQueryable<BusinessPlaceDto>> Get() => Ok(businessPlacesService.Get());
}
