/*
 * Read-only contract exposing serial stock rows as a composable query.
 */
using BeasBusiness.Models.Serial;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISerialStocksRepository
{
    IQueryable<SerialStockDto> Get();
}
