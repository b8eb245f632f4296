/*
 * Builds a no-tracking, deferred query that left-joins maintenance plans to maintenance objects by
 * MaintenanceNumber and projects each row into a MaintenancePlanDto. Because an IQueryable is
 * returned, callers can add filters, sorting or paging before it runs against the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenanceObjects;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenancePlans;

public class MaintenancePlansService : IMaintenancePlansRepository
{
	private readonly BeasDbContext beasContext;

	public MaintenancePlansService(BeasDbContext beasContext)
	{
		this.beasContext = beasContext;
	}

	public IQueryable<MaintenancePlanDto> Get()
	{
		// A plan with no matching object still yields one row with null base-object fields, while
		// a plan matching two objects yields two rows.
		return from plan in beasContext.MaintenancePlans.AsNoTracking()
			join obj in beasContext.MaintenanceObjects
				on plan.MaintenanceNumber equals obj.MaintenanceNumber into matchingObjects
			from obj in matchingObjects.DefaultIfEmpty() // left join
			select new MaintenancePlanDto
			{
				MaintenanceNumber = plan.MaintenanceNumber,
				PlanId = plan.PlanId.Trim(),
				Active = plan.Active,
				Remarks = plan.Remarks,
				SortId = plan.SortId,
				BaseObjectType = obj != null ? obj.BaseObjectType : null,
				BaseObjectId = obj != null && obj.BaseObjectId != null ? obj.BaseObjectId.Trim() : null,
			};
	}
}
