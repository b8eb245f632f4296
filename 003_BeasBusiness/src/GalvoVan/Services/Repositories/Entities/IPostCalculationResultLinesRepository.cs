/*
 * Exposes post-calculation result lines only as a composable query; no writes are declared.
 */
using BeasBusiness.Models.PostCalculation.PostCalculationResultLine;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IPostCalculationResultLinesRepository
{
    IQueryable<PostCalculationResultLineDto> Get();
}
