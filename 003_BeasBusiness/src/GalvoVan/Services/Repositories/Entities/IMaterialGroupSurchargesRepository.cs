/*
 * Declares access to material group surcharges, whose rows are identified by a group code, a
 * schema id and an entry number taken together.
 */
using BeasBusiness.Models.Item.MaterialGroup;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMaterialGroupSurchargesRepository
{
    /// <summary>
    /// No keyed read is declared, so a single surcharge is found by filtering this query on the
    /// three key parts.
    /// </summary>
    IQueryable<MaterialGroupSurchargeDto> Get();
    Task<MaterialGroupSurchargeDto> CreateAsync(MaterialGroupSurchargeDto dto, string currentUser);
    Task<MaterialGroupSurchargeDto> UpdateAsync(string groupCode, string schemaId, int entryNumber, MaterialGroupSurchargeDto dto, string currentUser);
    Task DeleteAsync(string groupCode, string schemaId, int entryNumber);
}
