/*
 * Exposes MRP details only as a composable query; no write operations are declared.
 */
using BeasBusiness.Models.MrpDetail;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMrpDetailsRepository
{
    IQueryable<MrpDetailDto> Get();
}
