/*
 * Declares reads and writes for material group surcharges, with no single-row lookup method.
 */
using BeasBusiness.Models.Item.MaterialGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaterialGroupSurchargesRepository
{
    IQueryable<MaterialGroupSurchargeDto> Get();

    Task<MaterialGroupSurchargeDto> CreateAsync(MaterialGroupSurchargeDto dto, string currentUser);

    /// <summary>
    /// A row is addressed by the triple of group code, schema id and entry number, and delete uses
    /// the same triple.
    /// </summary>
    Task<MaterialGroupSurchargeDto?> UpdateAsync(string groupCode, string schemaId, int entryNumber, MaterialGroupSurchargeDto dto, string currentUser);

    Task DeleteAsync(string groupCode, string schemaId, int entryNumber);
}
