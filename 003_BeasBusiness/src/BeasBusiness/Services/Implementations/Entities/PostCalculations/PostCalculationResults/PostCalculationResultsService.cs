using LinqKit;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations.PostCalculationResults;

/// <summary>
/// Implementation of <see cref="IPostCalculationResultsRepository"/>
/// </summary>
public class PostCalculationResultsService : IPostCalculationResultsRepository
{
    public IQueryable<global::BeasBusiness.Models.PostCalculation.PostCalculationResult.PostCalculationResultDto> Get() => from h in beasContext.WorkOrderCalculationHeaders.AsNoTracking().AsExpandable() join p in beasContext.WorkOrdersPositions.AsNoTracking() on new { h.DocEntry, h.LineNumber } equals new { p.DocEntry, p.LineNumber } into positions from position in positions.DefaultIfEmpty() select global::BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationResult.PostCalculationResultMapper.FromDbToDto.Invoke(h, position);
    /// <summary>
    /// BEAS's context
    /// </summary>
    private readonly BeasDbContext beasContext;

    /// <summary>
    /// Builds an instance to access the post calculation result data.
    /// Dependency injection takes care of the provided parameters.
    /// </summary>
    /// <param name="beasContext">BEAS's context</param>
    public PostCalculationResultsService(BeasDbContext beasContext)
    {
        // The context comes from dependency injection and its lifetime is owned by the container.
        this.beasContext = beasContext;
    }

}
