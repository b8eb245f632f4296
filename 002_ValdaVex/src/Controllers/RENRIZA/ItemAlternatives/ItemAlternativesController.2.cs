/*
 * Publishes item alternatives as a read-only list endpoint, grouped under the MRP results tag and
 * guarded by MRP scenario read permission. The action hands the repository's query straight back.
 */
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.ItemAlternative;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ItemAlternatives
{
    [Route("api/renriza/ItemAlternatives")]
    [Tags(Constants.ModuleTags.MrpResults)]
    [RequirePermission(Constants.Modules.MrpScenarios, AccessLevel.Read)]
    public class ItemAlternativesController : BaseODataController
    {
        private readonly IItemAlternativesRepository _itemAlternativesService;

        public ItemAlternativesController(IItemAlternativesRepository itemAlternativesService)
        {
            _itemAlternativesService = itemAlternativesService;
        }

        /// <summary>
        /// Get all item alternatives (lazy queryable for OData)
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ItemAlternativeDto>), 200)]
        public ActionResult<IQueryable<ItemAlternativeDto>> Get()
        {
            // Ok wraps the query without running it, so rows are fetched only when the response is
            // serialized.
            return Ok(_itemAlternativesService.Get());
        }
    }
}
