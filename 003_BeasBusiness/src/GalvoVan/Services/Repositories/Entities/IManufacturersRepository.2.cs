/*
 * Declares a queryable read, a lookup by integer code, and create, update and delete for
 * manufacturers; none of these methods takes a current user.
 */
using BeasBusiness.Models.Manufacturer;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IManufacturersRepository
{
    IQueryable<ManufacturerDto> Get();

    Task<ManufacturerDto?> GetByKeyAsync(int code);

    Task<ManufacturerDto> CreateAsync(ManufacturerDto dto);

    Task<ManufacturerDto?> UpdateAsync(int code, ManufacturerDto dto);

    Task DeleteAsync(int code);
}
