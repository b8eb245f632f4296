using ValdaVex.Others.Authorization;
using BeasBusiness.Models.AbsenceType;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.AbsenceTypes
{
	/// <summary>
	/// RENRIZA API-Controller for Absence Types
	/// </summary>
	/// <remarks>
	/// API-Controller for managing Absence Types.<br/>
	/// 
	/// - OData query support (e.g. ?$filter=..., ?$orderby=..., ?$top=..., ?$skip=...)
	/// </remarks>
	[Route("api/renriza/AbsenceTypes")]
	[Tags("Absence Types")]
	[RequirePermission("absence-types", BeasBusiness.Models.Permission.AccessLevel.Read)]
	public class AbsenceTypesController : BaseODataController
	{
		private readonly IAbsenceTypesRepository absenceTypesService;

		/// <summary>
		/// Constructor
		/// </summary>
		public AbsenceTypesController(IAbsenceTypesRepository absenceTypesService)
		{
			this.absenceTypesService = absenceTypesService;
		}

		/// <summary>
		/// GET: api/renriza/AbsenceTypes
		/// </summary>
		/// 
		/// Supports OData query parameters:
		/// - $filter: Filter results (e.g., ?$filter=Description eq 'X')
		/// - $orderby: Sort results (e.g., ?$orderby=Description)
		/// - $top: Limit number of results (e.g., ?$top=10)
		/// - $skip: Skip number of results (e.g., ?$skip=20)
		/// - $select: Select specific properties (e.g., ?$select=Description,Account)
		/// 
		[HttpGet]
		[ProducesResponseType(typeof(IQueryable<AbsenceTypeDto>), 200)]
		public ActionResult<IQueryable<AbsenceTypeDto>> Get()
		{
			// The query is returned unexecuted so the OData layer can filter and page it.
			return Ok(absenceTypesService.Get());
		}

		/// <summary>
		/// GET: api/renriza/AbsenceTypes/{key}
		/// </summary>
		/// <param name="key">Absence Type Id</param>
		[HttpGet("{key}")]
		[ProducesResponseType(typeof(AbsenceTypeDto), 200)]
		[ProducesResponseType(404)]
		public async Task<ActionResult<AbsenceTypeDto>> Get(
			[FromRoute] string key)
		{
			var entity = await absenceTypesService.GetByKeyAsync(key);
			if (entity == null)
			{
				// A 404 reports the key under the name AbsenceReasonId, the same property that
				// Post puts into the Location route.
				return RENRIZANotFound("Absence Type", ("AbsenceReasonId", key));
			}
			return Ok(entity);
		}

		[HttpPost]
		[RequirePermission("absence-types", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(typeof(AbsenceTypeDto), 201)]
		[ProducesResponseType(400)]
		[ProducesResponseType(409)]
		public async Task<ActionResult<AbsenceTypeDto>> Post([FromBody] AbsenceTypeDto dto)
		{
			// The user may be null here. That nullable value is passed straight to the repository.
			string? currentUser = GetCurrentUser();

			var entity = await absenceTypesService.CreateAsync(dto, currentUser);
			// AbsenceReasonId is used as the key in the route because Get looks items up by that
			// id. Changing either side would break the Location header.
			return CreatedAtAction(nameof(Get), new { key = entity.AbsenceReasonId }, entity);
		}

		/// <summary>
		/// PUT: api/renriza/AbsenceTypes/{key}
		/// Updates the absence type.
		/// </summary>
		/// <param name="key">Absence Type Id</param>
		/// <param name="dto">Full absence type data to persist</param>
		/// 
		[HttpPut("{key}")]
		[RequirePermission("absence-types", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(typeof(AbsenceTypeDto), 200)]
		[ProducesResponseType(400)]
		[ProducesResponseType(404)]
		public async Task<ActionResult<AbsenceTypeDto>> Put(
			[FromRoute] string key,
			[FromBody] AbsenceTypeDto dto)
		{
			string? currentUser = GetCurrentUser();

			// The id in the route chooses the record to update. Any mismatch with the body or a
			// missing record must be handled by the repository.
			var entity = await absenceTypesService.UpdateAsync(key, dto, currentUser);
			return Ok(entity);
		}

		/// <summary>
		/// DELETE: api/renriza/AbsenceTypes/{key}
		/// </summary>
		/// <param name="key">Absence Type Id</param>
		[HttpDelete("{key}")]
		[RequirePermission("absence-types", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(204)]
		[ProducesResponseType(404)]
		[ProducesResponseType(409)]
		public async Task<ActionResult> Delete(
			[FromRoute] string key)
		{
			// The existence and reference checks behind the documented 404 and 409 happen inside
			// the repository call.
			await absenceTypesService.DeleteAsync(key);
			return NoContent();
		}
	}
}
