using BeasBusiness.Models.Resource.ResourceCostRate;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Manages the cost rate rows of ONE resource (screen: "master data, allgemein,
/// kostensätze"). A cost rate (ORKR) has a UOM/currency-coherent set of validity
/// ranges; rows of OTHER resources are never touched. Validity ranges are
/// automatically split by quantity at 0 and 1e10 (SAP convention, own query —
/// not SP_VALIDATEQUANTITY).
/// </summary>
public interface IResourceCostRatesRepository
{
    /// <summary>
    /// Returns only rows of the given resource; an unknown resource yields an empty list rather
    /// than null.
    /// </summary>
    Task<List<ResourceCostRateDto>> GetForResourceAsync(string resourceCode);

    /// <summary>Saves the complete rate row list of a resource (add/edit/delete).
    /// Rows not referenced in <paramref name="rows"/> are deleted; new rows
    /// get <c>QueryNum</c> 0.</summary>
    Task<List<ResourceCostRateDto>> SaveForResourceAsync(string resourceCode,
        IReadOnlyCollection<ResourceCostRateDto> rows, string currentUser);
}
