using BeasBusiness.Models.Precalculation;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Node-level access to one precalculation's structure. Every member is addressed by
/// precalculationId, and all except the whole-calculation operations also take a lineId inside that
/// calculation. Update methods take an optional currentUser, so callers may leave it out.
/// </summary>
public interface IPrecalculationPositionsRepository
{
    /// <summary>
    /// Liest einen Materialknoten.
    /// </summary>
    Task<PrecalculationPositionDto> GetAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Liest die Hauptebene; hängt keine Unterstruktur an.</summary>
    Task<PrecalculationPositionDto> GetRootAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>Aktualisiert einen Materialknoten.</summary>
    Task<PrecalculationPositionDto> UpdateAsync(int precalculationId, int lineId, PrecalculationPositionDto dto, string? currentUser = null, CancellationToken ct = default);

    /// <summary>
    /// Reads a cost node. Cost nodes have their own DTO, separate from material nodes, so the
    /// matching Update method must be used for each node kind.
    /// </summary>
    Task<PrecalculationCostPositionDto> GetCostAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Aktualisiert die bearbeitbaren Kostenknoten-Stammdaten.</summary>
    Task<PrecalculationCostPositionDto> UpdateCostAsync(int precalculationId, int lineId, PrecalculationCostPositionDto dto, string? currentUser = null, CancellationToken ct = default);

    /// <summary>
    /// Reads an operation node. Only the field groups that UpdateOperationAsync accepts can be
    /// changed through this repository.
    /// </summary>
    Task<PrecalculationOperationPositionDto> GetOperationAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Aktualisiert die für die Kalkulation bearbeitbaren Feldgruppen des Vorgangsknotens.</summary>
    Task<PrecalculationOperationPositionDto> UpdateOperationAsync(int precalculationId, int lineId, PrecalculationOperationPositionDto dto, string? currentUser = null, CancellationToken ct = default);

    /// <summary>
    /// Fügt eine Stückliste (Type=0) oder einen Arbeitsplan (Type=1) ein.
    /// </summary>
    Task<PrecalculationStructureChangeDto> InsertAsync(int precalculationId, PrecalculationInsertObjectDto dto, string? currentUser = null, CancellationToken ct = default);

    /// <summary>
    /// Löscht einen eingefügten Knoten samt Unterstruktur.
    /// </summary>
    Task RemoveAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Kopiert bzw. verschiebt einen Knoten zu einem Zielknoten.</summary>
    Task<int> PasteAsync(int precalculationId, int sourceLineId, int targetLineId, bool move, CancellationToken ct = default);

    /// <summary>Kopiert die Kalkulation.</summary>
    Task<PrecalculationStructureChangeDto> CopyCalculationAsync(int precalculationId, string currentUser, CancellationToken ct = default);

    /// <summary>Liest die Rahmenaufträge einer Materialzeile.</summary>
    Task<List<PrecalculationBlanketAgreementDto>> GetBlanketAgreementsAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Prüft die Kalkulation auf fehlende Angaben.</summary>
    Task<List<PrecalculationCompletenessDto>> GetCompletenessAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>Ergänzt fehlende Angaben.</summary>
    Task CompleteAsync(int precalculationId, IReadOnlyList<PrecalculationCompleteDto> items, CancellationToken ct = default);

    /// <summary>Liest das Schema-Ergebnis einer Zeile.</summary>
    Task<PrecalculationSchemaResultDto> GetSchemaResultAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Übernimmt einen VK-Preis für eine Staffel in die Ergebnismatrix.</summary>
    Task SetSalesPriceAsync(int precalculationId, int lineId, decimal price, int scale, CancellationToken ct = default);

    /// <summary>Liest Schema und Zuschlagssätze einer Baugruppe.</summary>
    Task<PrecalculationAssemblySchemaDto> GetAssemblySchemaAsync(int precalculationId, int lineId, CancellationToken ct = default);

    /// <summary>Speichert Schema und gewählte Zuschlagssätze.</summary>
    Task<PrecalculationAssemblySchemaDto> UpdateAssemblySchemaAsync(int precalculationId, int lineId, PrecalculationAssemblySchemaDto dto, CancellationToken ct = default);

    /// <summary>Überträgt eine Schemazeile auf die Baugruppen.</summary>
    Task<PrecalculationSchemaCopyResultDto> CopySchemaLineToAssembliesAsync(int precalculationId, int lineId, int schemaLineId, CancellationToken ct = default);

    /// <summary>Setzt den prozentualen Ausschuss.</summary>
    Task ApplyScrapAsync(int precalculationId, decimal scrapPercent, CancellationToken ct = default);

    /// <summary>
    /// Revalues the whole calculation with two valuation codes. Both are passed through as given,
    /// and the method returns no result.
    /// </summary>
    Task RevaluateAsync(int precalculationId, string valuation, string valuation2, CancellationToken ct = default);

    /// <summary>
    /// Replaces the schema of the calculation with the one identified by schemaId.
    /// </summary>
    Task ReplaceSchemaAsync(int precalculationId, string schemaId, CancellationToken ct = default);

    /// <summary>
    /// Refreshes the current schema of the calculation. It takes no schema id, so the schema
    /// already assigned is used.
    /// </summary>
    Task RefreshSchemaAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>
    /// Replaces the variant of the whole calculation. Only precalculationId identifies the target;
    /// no line is given.
    /// </summary>
    Task ReplaceVariantAsync(int precalculationId, string variant, CancellationToken ct = default);

    /// <summary>
    /// Runs the calculation for the whole precalculation. It has the same signature as the
    /// calculator's CalculateAsync, so callers should check which of the two they depend on.
    /// </summary>
    Task CalculateAsync(int precalculationId, CancellationToken ct = default);

    /// <summary>
    /// Rebuilds the structure of the precalculation. It returns nothing, so any line ids read
    /// earlier must be read again afterwards.
    /// </summary>
    Task BuildNewStructureAsync(int precalculationId, CancellationToken ct = default);
}
