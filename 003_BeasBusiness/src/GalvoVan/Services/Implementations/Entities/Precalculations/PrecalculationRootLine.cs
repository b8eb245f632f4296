using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations;

/// <summary>
/// Корневая строка калькуляции (<c>siart_projektbaum</c>, <c>lineart</c> = 100).
/// </summary>
internal static class PrecalculationRootLine
{
    /// <summary>
    /// Root lines of a precalculation structure are marked by this line type.
    /// </summary>
    public const short LineType = 100;

    /// <summary>
    /// Первая по BuchnrId строка калькуляции с <c>lineart</c> = 100.
    /// </summary>
    public static Task<PrecalculationStructureDB?> FindAsync(BeasDbContext db, int precalculationId,
        CancellationToken ct = default) =>
        db.PrecalculationStructures
            .Where(x => x.PrecalculationId == precalculationId && x.LineType == LineType)
            .OrderBy(x => x.BuchnrId)
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// Увеличивает ревизию корневой строки; пустая ревизия считается за 1.
    /// </summary>
    public static void CountSave(PrecalculationStructureDB root) =>
        root.Revision = (root.Revision ?? 1) + 1;
}
