using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Repräsentiert den Rechenkern der Vorkalkulation.
/// </summary>
public interface IPrecalculationCalculator
{
    /// <summary>
    /// True, wenn nach Stücklisten-/Arbeitsplanänderungen sofort neu gerechnet werden muss.
    /// </summary>
    Task<bool> IsAutomaticAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>
    /// Berechnet eine geänderte Struktur samt Gesamtunkosten neu und schreibt die Ergebnisse.
    /// </summary>
    Task RecalculateAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>
    /// Berechnet werksvollständig neu und aktualisiert Selbstkosten sowie Gesamtunkosten.
    /// </summary>
    Task CalculateAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>
    /// Berechnet alle Staffelschritte und gibt die gerundeten Selbstkosten zurück. VK-Preise und
    /// Ergebnistabellen bleiben unverändert.
    /// </summary>
    Task<List<PrecalculationStructureDto>> CalculateAtScaleAsync(int precalculationId, int step, CancellationToken ct = default);

    /// <summary>
    /// Berechnet die Kostenelemente je direkter Komponente inklusive Valuation.
    /// </summary>
    Task<PrecalculationCostElementsDto> CalculateCostElementsAsync(int precalculationId, CancellationToken ct = default);
}
