/*
 * Exposes calculation scripts for reading only: one action returns the repository's whole query,
 * and the other looks up one script by integer key and turns a null result into a not-found
 * response. Every action needs Read access on calculation-schemas, which is set once at class
 * level.
 */
using ValdaVex.Infrastructure.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Models.CalculationScript;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Threading.Tasks;

namespace ValdaVex.Controllers.RENRIZA.CalculationScripts
{
    [Route("api/renriza/CalculationScripts")]
    [Tags("Calculation Scripts")]
    [RequirePermission("calculation-schemas", AccessLevel.Read)]
    public class CalculationScriptsController : BaseODataController
    {
        private readonly ICalculationScriptsRepository calculationScriptsService;

        public CalculationScriptsController(ICalculationScriptsRepository calculationScriptsService)
        {
            this.calculationScriptsService = calculationScriptsService;
        }

        // GET api/renriza/CalculationScripts
        [HttpGet]
        [ProducesResponseType(typeof(global::System.Linq.IQueryable<CalculationScriptDto>), 200)]
        public ActionResult<global::System.Linq.IQueryable<CalculationScriptDto>> Get()
        {
            // The repository's query is passed to Ok without being enumerated or filtered here.
            return Ok(calculationScriptsService.Get());
        }

        // GET api/renriza/CalculationScripts/{key}
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(CalculationScriptDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<CalculationScriptDto>> Get([FromRoute] int key)
        {
            var script = await calculationScriptsService.GetByKeyAsync(key);
            // A null lookup is the only not-found case this action checks, and the entity label
            // and key go to the shared helper.
            if (script == null)
            {
                return RENRIZANotFound("CALCULATION_SCRIPT", key);
            }
            return Ok(script);
        }
    }
}
