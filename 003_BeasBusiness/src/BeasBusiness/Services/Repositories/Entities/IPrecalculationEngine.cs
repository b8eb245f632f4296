using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Kapselt das Kalkulationspaket der Datenbank.
/// </summary>
public interface IPrecalculationEngine
{
    /// <summary>
    /// Liest die Fähigkeiten der angebundenen Kalkulations-Engine.
    /// </summary>
    Task<PrecalculationEngineCapabilitiesDto> GetCapabilitiesAsync(CancellationToken ct = default);

    /// <summary>
    /// Übernimmt eine Stückliste (<paramref name="type"/>=0) bzw. einen Arbeitsplan (<paramref name="type"/>=1)
    /// unter <paramref name="lineId"/>.
    /// Rückgabe ist die neu ermittelte Root-<see cref="PrecalculationPositionDto.LineId"/>.
    /// </summary>
    Task<int> InsertObjectAsync(int precalculationId, int lineId, int type, string itemCode, CancellationToken ct = default);

    /// <summary>
    /// Prüft, ob eine erwartete Engine-Funktion in der angebundenen Datenbank vorhanden ist.
    /// </summary>
    Task EnsureAvailableAsync(string function, CancellationToken ct = default);
}
