/*
 * Declares create, read, update and delete access to manufacturers keyed by an integer code. None
 * of its writes takes an acting-user argument.
 */
using BeasBusiness.Models.Manufacturer;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IManufacturersRepository
{
    IQueryable<ManufacturerDto> Get();
    Task<ManufacturerDto?> GetByKeyAsync(int code);
    Task<ManufacturerDto> CreateAsync(ManufacturerDto dto);
    Task<ManufacturerDto> UpdateAsync(int code, ManufacturerDto dto);
    Task DeleteAsync(int code);
}
