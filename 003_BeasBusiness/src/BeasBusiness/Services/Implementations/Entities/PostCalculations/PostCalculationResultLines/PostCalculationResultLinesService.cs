using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.PostCalculations.PostCalculationResultLines;

/// <summary>
/// Read-only list of the cost-schema lines a post-calculation run wrote per work order position
/// (BEAS_FTPOS_SCHEMA rows, mapped by <see cref="PostCalculationResultLineMapper"/>).
/// </summary>
public class PostCalculationResultLinesService : IPostCalculationResultLinesRepository
{
    private readonly BeasDbContext beasContext;

    public PostCalculationResultLinesService(BeasDbContext beasContext)
    {
        this.beasContext = beasContext;
    }

    public IQueryable<PostCalculationResultLineDto> Get() =>
        beasContext.WorkOrderCalculationSchemas.AsNoTracking().Select(PostCalculationResultLineMapper.FromDbToDto);
}
