/*
 * Manages calculation schemas keyed by a string Code under api/renriza/CalculationSchemas. The
 * class needs read permission on calculation-schemas, and Post, Put and Delete also carry a
 * write-level attribute. Writes fetch the caller with GetCurrentUser and hand it with the DTO to
 * the repository, which does the persistence, while the controller only maps the results to
 * responses. Post also declares a 409 Conflict response.
 */
using ValdaVex.Others.Shared;
using ValdaVex.Others.Authorization;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Permission;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Http;
using System.Diagnostics.CodeAnalysis;

namespace ValdaVex.Controllers.RENRIZA.CalculationSchema
{
    /// <summary>
    /// 计算模式
    /// </summary>
    [Route("api/renriza/CalculationSchemas")]
    [Tags("Calculation Schemas")]
    [RequirePermission("calculation-schemas", AccessLevel.Read)]
    public class CalculationSchemasController : BaseODataController
    {
        /// <summary>
        /// Shared by all five actions; no other state lives on the controller.
        /// </summary>
        private readonly ICalculationSchemasRepository calculationSchemasService;

        /// <summary>
        /// 初始化计算模式控制器
        /// </summary>
        public CalculationSchemasController(ICalculationSchemasRepository calculationSchemasService)
        {
            this.calculationSchemasService = calculationSchemasService;
        }

        /// <summary>
        /// 获取所有计算模式
        /// </summary>
        [HttpGet]
        [ProducesResponseType(typeof(IQueryable<CalculationSchemaDto>), StatusCodes.Status200OK)]
        public ActionResult<IQueryable<CalculationSchemaDto>> Get()
        {
            return Ok(calculationSchemasService.Get());
        }

        /// <summary>
        /// 根据Code获取计算模式
        /// </summary>
        [HttpGet("{key}")]
        [ProducesResponseType(typeof(CalculationSchemaDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<CalculationSchemaDto>> Get([FromRoute] string key)
        {
            // The Code is taken from the route as is and looked up without further checks.
            var calculationSchema = await calculationSchemasService.GetByKeyAsync(key);
            if (calculationSchema == null)
            {
                // Only a null result from GetByKeyAsync leads here; the reply names Calculation
                // Schema and the Code value.
                return RENRIZANotFound("Calculation Schema", ("Code", key));
            }

            return Ok(calculationSchema);
        }

        /// <summary>
        /// 创建计算模式
        /// </summary>
        [HttpPost]
        [RequirePermission("calculation-schemas", AccessLevel.Write)]
        [ProducesResponseType(typeof(CalculationSchemaDto), StatusCodes.Status201Created)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status409Conflict)]
        public async Task<ActionResult<CalculationSchemaDto>> Post([FromBody] CalculationSchemaDto dto)
        {
            // Read before CreateAsync because the repository takes the user together with the DTO.
            var user = GetCurrentUser();
            var createdEntity = await calculationSchemasService.CreateAsync(dto, user);
            // The Location URL comes from the action named Get with key set to the created
            // entity's Code. For a returned Code of STD it points at a URL ending in
            // CalculationSchemas/STD.
            return CreatedAtAction(nameof(Get), new { key = createdEntity.Code }, createdEntity);
        }

        /// <summary>
        /// 更新计算模式
        /// </summary>
        [HttpPut("{key}")]
        [RequirePermission("calculation-schemas", AccessLevel.Write)]
        [ProducesResponseType(typeof(CalculationSchemaDto), StatusCodes.Status200OK)]
        [ProducesResponseType(StatusCodes.Status400BadRequest)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult<CalculationSchemaDto>> Put([FromRoute] string key, [FromBody] CalculationSchemaDto dto)
        {
            var user = GetCurrentUser();
            // Key and body go to UpdateAsync as given; this action does not check that they agree.
            var updatedEntity = await calculationSchemasService.UpdateAsync(key, dto, user);
            return Ok(updatedEntity);
        }

        /// <summary>
        /// 删除计算模式
        /// </summary>
        [HttpDelete("{key}")]
        [RequirePermission("calculation-schemas", AccessLevel.Write)]
        [ProducesResponseType(StatusCodes.Status204NoContent)]
        [ProducesResponseType(StatusCodes.Status404NotFound)]
        public async Task<ActionResult> Delete([FromRoute] string key)
        {
            await calculationSchemasService.DeleteAsync(key);
            // NoContent is returned once DeleteAsync completes; this method has no not-found
            // branch of its own.
            return NoContent();
        }
    }
}
