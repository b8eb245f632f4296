/*
 * Exposes post-calculation results only as a composable query; no writes are declared.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationResult;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPostCalculationResultsRepository
{
    IQueryable<PostCalculationResultDto> Get();
}
