/*
 * Bill of material headers keyed by item code: a queryable list, access groups as their own
 * queryable, a lookup, create and update taking the current user, and delete.
 */
using BeasBusiness.Models.AccessGroup;
using BeasBusiness.Models.BillOfMaterialHeader;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IBillOfMaterialHeadersRepository
{
  IQueryable<BillOfMaterialHeaderDto> Get();
  IQueryable<AccessGroupDto> GetAccessGroups();
  Task<BillOfMaterialHeaderDto?> GetByKeyAsync(string itemCode);

  Task<BillOfMaterialHeaderDto> CreateAsync(BillOfMaterialHeaderDto dto, string currentUser);
  Task<BillOfMaterialHeaderDto?> UpdateAsync(string itemCode, BillOfMaterialHeaderDto dto, string currentUser);

  /// <summary>Deletes the bill of material.</summary>
  Task DeleteAsync(string itemCode);
}
