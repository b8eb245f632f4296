using BeasBusiness.Models.StockMovement;

namespace BeasBusiness.Services.Repositories.Views;

/// <summary>
/// Stock movements for the movement table.
/// </summary>
public interface IInventoryMovementsRepository
{
    Task<StockMovementResponseDto> GetMovements(StockMovementQueryDto query, CancellationToken ct);

    /// <summary>
    /// Preise (EK/GRN) und Belegkontext fuer die GRN-Zeilen eines Artikels — fuer die
    /// Bewegungs-Tabelle: der <b>Display</b>-Preis eines Wareneingangs.
    /// </summary>
    Task<List<StockMovementReceiptPriceDto>> GetReceiptPrices(string itemCode, CancellationToken ct);
}
