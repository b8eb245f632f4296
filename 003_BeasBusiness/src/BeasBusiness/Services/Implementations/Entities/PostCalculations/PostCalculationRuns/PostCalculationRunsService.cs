using BeasBusiness.Others.Exceptions;
using BeasBusiness.Data;
using BeasBusiness.Others.PostCalculation.Engine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations.PostCalculationRuns;

/// <summary>
/// Implementation of <see cref="IPostCalculationRunsRepository"/>
/// </summary>
public class PostCalculationRunsService : IPostCalculationRunsRepository
{
    public IQueryable<global::BeasBusiness.Models.PostCalculation.PostCalculationRun.PostCalculationRunDto> Get() => beasContext.PostCalculationRuns.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationRun.PostCalculationRunMapper.FromDbToDto);
    /// <summary>
    /// BEAS's context
    /// </summary>
    private readonly BeasDbContext beasContext;

    /// <summary>
    /// Builds an instance to access the post calculation run data.
    /// Dependency injection takes care of the provided parameters.
    /// </summary>
    /// <param name="beasContext">BEAS's context</param>
    public PostCalculationRunsService(BeasDbContext beasContext)
    {
        // Each instance works through the single context passed in by dependency injection.
        this.beasContext = beasContext;
    }
}
