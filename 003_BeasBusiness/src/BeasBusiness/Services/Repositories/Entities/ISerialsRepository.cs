/*
 * Serials by absolute entry: query, lookup, update without the acting user, and a per-serial
 * warehouse list.
 */
using BeasBusiness.Models.Serial;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ISerialsRepository
{
    IQueryable<SerialDto> Get();
    Task<SerialDto?> GetByKeyAsync(int absEntry);
    Task<SerialDto> UpdateAsync(int absEntry, SerialDto dto);
    Task<List<SerialWarehouseDto>> GetWarehousesAsync(int absEntry);
}
