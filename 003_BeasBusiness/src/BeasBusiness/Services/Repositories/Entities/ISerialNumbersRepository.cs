/*
 * Read-only contract exposing serial numbers as a composable query.
 */
using BeasBusiness.Models.SerialNumber;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISerialNumbersRepository
{
    IQueryable<SerialNumberDto> Get();
}
