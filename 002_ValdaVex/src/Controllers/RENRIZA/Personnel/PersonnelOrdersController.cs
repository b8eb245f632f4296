/*
 * Lists the personnel orders of one person. The single GET passes the persId query value to the
 * repository and returns its IQueryable unchanged. There are no write actions, so only the
 * class-level EditOwn requirement applies.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.PersonnelOrders;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.Personnel
{
    /// <summary>
    /// Personalbefehle einer Person.
    /// </summary>
    [Route("api/renriza/PersonnelOrders")]
    [Tags("Personnel")]
    [RequirePermission("personnel", AccessLevel.EditOwn)]
    public class PersonnelOrdersController : BaseODataController
    {
        private readonly IPersonnelOrdersRepository personnelOrderService;

        /// <summary>Initialisiert den Controller mit dem Repository</summary>
        public PersonnelOrdersController(IPersonnelOrdersRepository personnelOrderService)
        {
            this.personnelOrderService = personnelOrderService;
        }

        /// <summary>Liste der Personalbefehle einer Person als Queryable</summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<PersonnelOrderDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<PersonnelOrderDto>> Get([FromQuery] string persId)
        {
            // Ok wraps the IQueryable, so the output formatter enumerates it while writing the
            // response. RenrizaJsonOptions.PascalCase is not applied here.
            return Ok(personnelOrderService.Get(persId));
        }
    }
}
