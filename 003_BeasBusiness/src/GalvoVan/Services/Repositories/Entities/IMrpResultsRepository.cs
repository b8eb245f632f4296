/*
 * Exposes MRP results only as a composable query; no write operations are declared.
 */
using BeasBusiness.Models.MrpResult;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMrpResultsRepository
{
    IQueryable<MrpResultDto> Get();
}
