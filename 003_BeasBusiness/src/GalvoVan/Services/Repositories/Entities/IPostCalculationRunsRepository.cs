/*
 * Exposes post-calculation runs only as a composable query; no writes are declared.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationRun;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPostCalculationRunsRepository
{
    IQueryable<PostCalculationRunDto> Get();
}
