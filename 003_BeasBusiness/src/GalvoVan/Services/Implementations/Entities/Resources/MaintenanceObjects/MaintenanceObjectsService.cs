/*
 * Exposes maintenance objects from the database as a read-only query of DTOs, with no change
 * tracking and mapping done through a shared mapper expression.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.Resources.MaintenanceObjects;

public class MaintenanceObjectsService : IMaintenanceObjectsRepository
{
    /// <summary>
    /// The query stays composable, so callers' filters and paging are added to it before it runs.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Resource.MaintenanceObject.MaintenanceObjectDto> Get() => beasContext.MaintenanceObjects.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Resource.MaintenanceObject.MaintenanceObjectMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public MaintenanceObjectsService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
