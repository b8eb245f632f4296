using ValdaVex.Others.Authorization;
using BeasBusiness.Models.Views.ActiveWorkOrderTime;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace ValdaVex.Controllers.RENRIZA.ActiveWorkOrderTimes
{
	/// <summary>
	/// RENRIZA API-Controller for Active Work Order Times
	/// </summary>
	/// <remarks>
	/// API-Controller for managing Active Work Order Times.<br/>
	/// 
	/// - OData query support (e.g. ?$filter=..., ?$orderby=..., ?$top=..., ?$skip=...)
	/// 
	/// </remarks>
	[Route("api/renriza/ActiveWorkOrderTimes")]
	[Tags("Active Work Order Times")]
	[RequirePermission("active-work-order-times", BeasBusiness.Models.Permission.AccessLevel.Read)]
	public class ActiveWorkOrderTimesController : BaseODataController
	{
		private readonly IActiveWorkOrderTimesRepository service;

		/// <summary>
		/// Constructor
		/// </summary>
		public ActiveWorkOrderTimesController(IActiveWorkOrderTimesRepository service)
		{
			this.service = service;
		}

		/// <summary>
		/// GET: api/renriza/ActiveWorkOrderTimes
		/// </summary>
		/// 
		/// Supports OData query parameters:
		/// - $filter: Filter results (e.g., ?$filter=RowHash eq 'X')
		/// - $orderby: Sort results (e.g., ?$orderby=RowHash)
		/// - $top: Limit number of results (e.g., ?$top=10)
		/// - $skip: Skip number of results (e.g., ?$skip=20)
		/// - $select: Select specific properties (e.g., ?$select=WorkOrder,EmployeeNo)
		/// 
		[HttpGet]
		[ProducesResponseType(typeof(IQueryable<ActiveWorkOrderTimeDto>), 200)]
		public ActionResult<IQueryable<ActiveWorkOrderTimeDto>> Get()
		{
			// This returns the query unexecuted so OData can compose $filter, $orderby, $top,
			// $skip and $select on it.
			return Ok(service.Get());
		}

		/// <summary>
		/// GET: api/renriza/ActiveWorkOrderTimes/distinct-operators-count
		/// Count of distinct operators
		/// </summary>
		[HttpGet("distinct-operators-count")]
		[ProducesResponseType(typeof(int), 200)]
		public async Task<ActionResult<int>> GetDistinctOperatorsCount()
		{
			// The count comes from the repository in a single call, so the OData options of the
			// list action do not apply to it.
			var count = await service.GetDistinctOperatorsCountAsync();
			return Ok(count);
		}

		/// <summary>
		/// DELETE: api/renriza/ActiveWorkOrderTimes/{key}
		/// </summary>
		/// <param name="key">Active Work Order Time Id</param>
		[HttpDelete("{key}")]
		[RequirePermission("active-work-order-times", BeasBusiness.Models.Permission.AccessLevel.CreateModifyDelete)]
		[ProducesResponseType(204)]
		[ProducesResponseType(404)]
		public async Task<ActionResult> Delete(
			[FromRoute] double key)
		{
			// The key is a double, so a non-numeric route value fails model binding before it
			// reaches this call. The key is matched to the repository record by exact value.
			await service.DeleteAsync(key);
			return NoContent();
		}
	}
}
