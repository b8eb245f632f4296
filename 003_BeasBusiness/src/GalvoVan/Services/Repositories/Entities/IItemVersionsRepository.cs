using BeasBusiness.Models.Item.ItemVersion;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repository interface for item versions.
/// BusinessPartner LEFT JOIN only as catalog for AccountCode,
/// no further actions on the versions. The ODataController exposes
/// only Get (but no EntitySet in OData metadata).
/// </summary>
public interface IItemVersionsRepository
{
    /// <summary>
    /// Read-only; the BusinessPartner join only supplies AccountCode and never writes to partners.
    /// </summary>
    IQueryable<ItemVersionDto> Get();
}
