/*
 * Exposes precalculation structure rows as a read-only, queryable sequence of DTOs through the
 * injected context.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

public class PrecalculationStructuresService : IPrecalculationStructuresRepository
{
    /// <summary>
    /// Callers can compose further query operators before execution; entities are not tracked, so
    /// edits to results are never saved.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Precalculation.PrecalculationStructureDto> Get() => beasContext.PrecalculationStructures.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Precalculation.PrecalculationStructureMapper.FromDbToDto);
    private readonly BeasDbContext beasContext;

    public PrecalculationStructuresService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }
}
