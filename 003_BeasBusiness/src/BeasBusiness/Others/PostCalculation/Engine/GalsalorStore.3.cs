using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.ProductionTime;

namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// Datenzugriff für die native Beleg-Nachkalkulation (ProductionOrderPostCalculationService).
/// Liest V_OPVDT_EF_Statistik (Zeit-Eintragungen + Artikelbewegungen) und
/// V_OM_Galsalor_Ressource (Arbeitsplatz + Soll-Parameter) – genau die Datenbasis,
/// auf der die Legacy-Prozedur Beleg_klassisch_Artikelumbau_variabel_2024 arbeitet
/// (SP0). Read-only: StoreDb.
/// </summary>
internal sealed partial class GalsalorStore
{
    private readonly StoreDb db;

    public GalsalorStore(StoreDb db)
    {
        this.db = db;
    }

    /// <summary>
    /// Alle Zeit-Eintragungen zu einem Beleg (Legacy: …Statistik WHERE BelNr_ID = @DocEntry).
    /// Enthält sowohl die zugeordneten als auch die nicht zugeordneten Positionen (belposid_ID = 0).
    /// </summary>
    public async Task<List<GalsalorTimeReceipt>> GetTimeReceiptsAsync(
        int docEntry,
        DateTime periodStart,
        DateTime periodEnd,
        IReadOnlyDictionary<string, string> setup,
        CancellationToken ct)
    {
        return await db.ProductionTimeReceiptsGalsalor.AsNoTracking()
            .Where(t => t.BelNrId == docEntry && t.Datum >= periodStart && t.Datum < periodEnd)
            .OrderByDescending(t => t.Datum)
            .ThenByDescending(t => t.Uhrzeit)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Alle Istmaterialbewegungen zu einem Beleg. Spiegel der Legacy-Prozedur, die die dynamische
    /// SQL-View V_OPVDT_EF_statistik_MaterialablieferungBelege_alleLT auf BelNR_ID = @BelegNr
    /// filtert und den Artikelstamm pro PosStatIstID nachschlägt.
    /// </summary>
    public async Task<List<GalsalorPurchase>> GetPurchaseReceiptsAsync(
        int docEntry,
        DateTime periodStart,
        DateTime periodEnd,
        CancellationToken ct)
    {
        var receipts = await db.ProductionOrderReceiptsGalsalor.AsNoTracking()
            .Where(r => r.PosId == docEntry)
            .ToListAsync(ct);

        // The list is pre-sized because each receipt maps to exactly one GalsalorPurchase, and the
        // order of the query is kept.
        var result = new List<GalsalorPurchase>(receipts.Count);
        foreach (var r in receipts)
        {
            // Which receipt column names the referenced position depends on the running version:
            // V16.00 uses BelposNr, every other version uses PosNr. A null in the chosen column
            // becomes 0, so BezugBelposId is never null.
            int? bezug = (VersionManager.SAPVersion == "V16.00" ? r.BelposNr : r.PosNr) ?? 0;
            result.Add(new GalsalorPurchase(
                BelposAbnahmId: r.PosStatIsteingabeId,
                BelposId: r.BelposId,
                Menge: r.Menge,
                BezugBelposId: bezug,
                ArtNr: r.ItemId,
                ArtName: r.ItemName,
                PostingDate: r.PostingDate,
                PurchasePriceNet: r.PurchasePriceNet,
                PurchasePriceGross: r.PurchasePriceGross));
        }
        return result;
    }

    /// <summary>
    /// Alle Stack-/Received-Qty-Berichtigungen des Belegs (eigener Store.StackPosUkorrektur-
    /// Service: kein zweiter ABS-Read-Pfad für dieselbe Tabelle).
    /// Quelle: PostingContext.Undone im ABS-Service (6 ABS-Caller inkl. OrderRepository).
    /// </summary>
    public async Task<List<GalsalorCorrection>> GetStackReceivedCorrectionsAsync(
        int docEntry, CancellationToken ct)
    {
        var corrections = await StackPosUkorrekturStoreService
            .GetByContextIdsAsNoTrackingAsync(docEntry, ct);

        return corrections
            .Select(x => new GalsalorCorrection(
                Id: x.Id,
                PostingDate: x.PostingDate,
                TimeProcessing: x.TimeProcessing,
                BelegId: x.BelegId,
                BelposId: x.BelposId,
                ItemID: x.ItemID,
                ItemName: x.ItemName,
                QuantityReceived: x.QuantityReceived,
                QuantityStack: x.QuantityStack,
                IsUndone: x.Undone == true,
                ProcessingType: x.ProcessingType,
                CreatedAt: x.CreatedAt,
                ChangedAt: x.ChangedAt))
            .ToList();
    }

    public async Task<List<GalsalorPosition>> GetPositionsAsync(int docEntry, CancellationToken ct)
    {
        return await db.VwOpvdtEfStatistikPositionGalsalor.AsNoTracking()
            .Where(p => p.BelNrId == docEntry && p.BelPosId == 0)
            .OrderBy(p => p.Posnr)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Legacy-Prozedur: -1 in BelPos.BelposID → Ersatzschlüssel PosID.
    /// </summary>
    public Task<bool> HasJobPositionWithoutBelposKeyAsync(int docEntry, CancellationToken ct)
        => db.ProductionOrderReceiptsGalsalor.AsNoTracking()
            .AnyAsync(r => r.PosId == docEntry && r.BelposId == -1, ct);

    public async Task<List<GalsalorJobPosition>> GetJobPositionsAsync(int docEntry, CancellationToken ct)
    {
        return await db.VwOpEfPositionAlleGalsalor.AsNoTracking()
            .Where(p => p.GlobalPosId == docEntry)
            .OrderBy(p => p.Posnr)
            .ToListAsync(ct);
    }

    /// <summary>
    /// Arbeitszeit ohne positionsbezogenen Zeiteintrag (BelPosStatzeit-Legacywerte 0 / -1):
    /// genau eine Beleg-Zeitposition im Backend (Legacy: position[0]["Eingetragene Zeit (mm:ss)"]
    /// im Meldebestand / Position[0] der Ressourcen-Liste).
    /// </summary>
    public async Task<decimal?> GetGlobalTimePositionMinutesAsync(int docEntry, CancellationToken ct)
    {
        // Returns null when the document has no row with BelPosId -1, and callers must handle that
        // case.
        return await db.VwOpvdtEfStatistikPositionGalsalor.AsNoTracking()
            .Where(p => p.BelNrId == docEntry && p.BelPosId == -1)
            .Select(p => p.Zeit)
            .FirstOrDefaultAsync(ct);
    }

    /// <summary>
    /// GesamtSoll pro Position (BelposID, PosID): Summe der Mengen und Zeiten im Modul
    /// ProductionTime – wie die Legacy-Prozedur Beleg_klassisch_Artikelumbau_variabel_2024.
    /// </summary>
    private async Task<Dictionary<(int BelposId, int PosId), (decimal Quantity, decimal Minutes)>>
        GetPositionSollTargetMapAsync(int docEntry, CancellationToken ct)
    {
        var rows = await db.ProductionTimes.AsNoTracking()
            .Where(t => t.BelnrId == docEntry)
            .GroupBy(t => new { t.BelposId, t.PosId })
            .Select(g => new
            {
                g.Key.BelposId,
                g.Key.PosId,
                Quantity = g.Sum(t => (t.MengeGut ?? 0) + (t.MengeSchlecht ?? 0)),
                Minutes = g.Sum(t => t.Zeit)
            })
            .ToListAsync(ct);

        // Every (BelposId, PosId) pair is already unique after the grouping, so ToDictionary
        // cannot hit a duplicate key here.
        return rows.ToDictionary(
            g => (g.BelposId, g.PosId),
            g => (g.Quantity, g.Minutes));
    }

    /// <summary>Fertigungsschritte mit IstFlag=0 (Mussdaten/Nachkalkulations-Ressourcen).</summary>
    public async Task<List<GalsalorParallelResource>> GetParallelResourcesAsync(int docEntry, CancellationToken ct)
    {
        return await db.VwOmGalsalorRessourceGalsalor.AsNoTracking()
            .Where(r => r.BelnrId == docEntry)
            .OrderBy(r => r.IstFlag)
            .ThenBy(r => r.RessourceId)
            .ToListAsync(ct);
    }

    public async Task<List<GalsalorTool>> GetRequiredResourcesAsync(int docEntry, CancellationToken ct)
    {
        return await db.ProductionRequiredResourcesGalsalor.AsNoTracking()
            .Where(r => r.BelnrId == docEntry)
            .OrderBy(r => r.BelpartId == 0 ? 0 : r.BelposId == 0 ? 1 : 2)
            .ThenBy(r => r.BelpartId == 0 ? 0 : r.BelposId == 0 ? r.BelpartId : r.BelposId)
            .ThenBy(r => r.RessourceId)
            .ToListAsync(ct);
    }
}
