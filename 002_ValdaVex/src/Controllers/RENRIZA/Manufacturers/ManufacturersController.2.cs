/*
 * Exposes manufacturers over HTTP under api/renriza/Manufacturers and passes each request straight
 * to an injected repository, with records keyed by an integer Code. Every action needs read access
 * to "manufacturers", and create, update and delete also declare a Write requirement. Unlike the
 * other controllers in this set, no write action obtains or passes the current user; the
 * repository receives only the key and the DTO.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http.HttpResults;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Manufacturer;

namespace ValdaVex.Controllers.RENRIZA.Manufacturers
{
    [Route("api/renriza/Manufacturers")]
    [Tags("Manufacturers")]
    [RequirePermission("manufacturers", AccessLevel.Read)]
    public class ManufacturersController : BaseODataController
    {
        /// <summary>
        /// Repository that supplies the list queryable and carries out every lookup, create, update
        /// and delete.
        /// </summary>
        private readonly IManufacturersRepository manufacturersService;

        public ManufacturersController(IManufacturersRepository manufacturersService)
        {
            this.manufacturersService = manufacturersService;
        }

        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<ManufacturerDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<ManufacturerDto>> Get()
        {
            // Returned as an unenumerated queryable, so the data is read only after this action
            // returns.
            return Ok(manufacturersService.Get());
        }

        [HttpGet("{key}")]
        [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<ManufacturerDto>> Get([FromRoute] int key)
        {
            var result = await manufacturersService.GetByKeyAsync(key);
            // Null means no manufacturer has that code; the 404 detail carries ("Code", key as
            // text), for example ("Code", "7").
            if (result == null)
                return RENRIZANotFound("Manufacturer", ("Code", key.ToString()));
            return Ok(result);
        }

        [HttpPost]
        [RequirePermission("manufacturers", AccessLevel.Write)]
        [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<ManufacturerDto>> Post([FromBody] ManufacturerDto dto)
        {
            var result = await manufacturersService.CreateAsync(dto);
            // nameof(Get) names both Get overloads; supplying a key route value lets the Location
            // header resolve to the single-item route, using the Code the repository returns on
            // the created record.
            return CreatedAtAction(nameof(Get), new { key = result.Code }, result);
        }

        [HttpPut("{key}")]
        [RequirePermission("manufacturers", AccessLevel.Write)]
        [ProducesResponseType(typeof(ManufacturerDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult<ManufacturerDto>> Put([FromRoute] int key, [FromBody] ManufacturerDto dto)
        {
            // The action itself returns only 200; the documented 400, 404 and 502 outcomes are not
            // produced in this body.
            var result = await manufacturersService.UpdateAsync(key, dto);
            return Ok(result);
        }

        [HttpDelete("{key}")]
        [RequirePermission("manufacturers", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        [ProducesResponseType(StatusCodes.Status502BadGateway)]
        public async Task<ActionResult> Delete([FromRoute] int key)
        {
            // NoContent follows only when DeleteAsync completes without throwing.
            await manufacturersService.DeleteAsync(key);
            return NoContent();
        }
    }
}
