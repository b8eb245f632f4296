using BeasBusiness.Models.ShortVariant;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Short variants; plain reads here, merged lists come from the item and precalculation methods.
/// </summary>
public interface IShortVariantsRepository
{
    /// <summary>
    /// Raw variant rows without the merging the other methods apply.
    /// </summary>
    IQueryable<ShortVariantDto> Get();

    /// <summary>Merged + formatted variant list for an item (OITM.QCPrecde overriding the QC_OSOA default).</summary>
    Task<List<ShortVariantDto>> GetForItemAsync(string itemCode, CancellationToken ct = default);

    /// <summary>Merged + formatted variant list of a precalculation (OPRE.QCPrecalc overriding the precalculation selection).</summary>
    Task<List<ShortVariantDto>> GetForPrecalculationAsync(int precalculationId, CancellationToken ct = default);
}
