/*
 * Exposes batch calculation headers as an untracked query projected to DTOs by the mapper's
 * expression. Callers can add filters and paging that still run in the database.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.BatchCalculation;
using BeasBusiness.Models.BatchCalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.BatchCalculation;
public class BatchCalculationHeadersService : IBatchCalculationHeadersRepository
{
    /// <summary>
    /// The DTOs are never saved back through this context, so change tracking is skipped.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.BatchCalculation.BatchCalculationHeaderDto> Get() => beasContext.BatchCalculationHeaders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.BatchCalculation.BatchCalculationHeaderMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;
    public BatchCalculationHeadersService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
