/*
 * Exposes the calculation schemas as an untracked query, mapped into DTOs by a shared mapper
 * expression.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders.WorkOrderCalculationSchemas;

public class WorkOrderCalculationSchemasService : IWorkOrderCalculationSchemasRepository
{
    /// <summary>
    /// The mapper is passed to Select as an expression, so the projection stays part of the query.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.WorkOrder.WorkOrderCalculationSchema.WorkOrderCalculationSchemaDto> Get() => beasContext.WorkOrderCalculationSchemas.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderCalculationSchema.WorkOrderCalculationSchemaMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public WorkOrderCalculationSchemasService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
