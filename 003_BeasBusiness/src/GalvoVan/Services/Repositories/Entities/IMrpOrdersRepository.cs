/*
 * Exposes MRP orders only as a composable query; no write operations are declared.
 */
using BeasBusiness.Models.MrpOrder;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMrpOrdersRepository
{
    IQueryable<MrpOrderDto> Get();
}
