using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using System.Linq;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Position maintenance: CRUD plus lifecycle actions such as close, reopen, copy and print.
/// </summary>
public interface IWorkOrderPositionsRepository {
    IQueryable<WorkOrderPositionDto> Get();
    /// <summary>
    /// Null input or an unknown task yields a null task number.
    /// </summary>
    Task<string?> GetTaskNumberAsync(int? projectTaskUid);
    Task<List<WorkOrderPositionJournalDto>> GetJournalAsync(int docEntry, int lineNumber);

    /// <summary>
    /// Returns the complete field default struct populated by the BEAS custom procedure
    /// (CalculateValuesPositionInsert) against the current database state.
    /// </summary>
    Task<WorkOrderPositionDto> GetCreateDefaultsAsync(int docEntry, CancellationToken ct = default);

    /// <summary>
    /// Applies item-master defaults (default warehouse, current strategy price, ABC class,
    /// weight) to a position DTO when the user selects an item number. Mirrors BEAS
    /// "Artikelnummer ändern": only fills empty fields, scalar overwrites, never overrides
    /// user-set quantities or scrap.
    /// </summary>
    Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(WorkOrderPositionDto dto, CancellationToken ct = default);
    Task<WorkOrderPositionDto> CreateAsync(int docEntry, WorkOrderPositionDto dto, string currentUser, CancellationToken ct = default);
    /// <summary>
    /// Should be checked before DeleteAsync, which does not report why a delete is refused.
    /// </summary>
    Task<WorkOrderPositionDeleteCheckDto> CanDeleteAsync(int docEntry, int lineNumber, CancellationToken ct = default);
    Task DeleteAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);
    Task<WorkOrderPositionDto> UpdateAsync(int docEntry, int lineNumber, WorkOrderPositionDto dto, string currentUser);

    /// <summary>
    /// Computes the cut-off quantity for the supplied gross quantity, using the item master's
    /// PurchasePackagingUnit logic: the next larger multiple of the per-pack quantity, or just
    /// above the gross when no packaging is configured.
    /// </summary>
    Task<decimal> CalculateCutOffQuantityAsync(string itemCode, decimal quantity, CancellationToken ct = default);
    Task<WorkOrderPositionDto> CloseAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);
    /// <summary>
    /// When resetBomAndRouting is true, reopening also resets the position's BOM and routing.
    /// </summary>
    Task<WorkOrderPositionDto> ReopenAsync(int docEntry, int lineNumber, bool resetBomAndRouting, string currentUser, CancellationToken ct = default);
    Task<WorkOrderPositionDto> ClearWipAccountAsync(int docEntry, int lineNumber, CancellationToken ct = default);
    Task<WorkOrderPositionDto> RefreshAssemblyQuantityAsync(int docEntry, int lineNumber, CancellationToken ct = default);
    /// <summary>
    /// setPrintFlag controls whether the position is marked as printed.
    /// </summary>
    Task<WorkOrderPositionDto> PrintAsync(int docEntry, int lineNumber, string outputType, string printer, bool setPrintFlag, CancellationToken ct = default);
    Task<WorkOrderPositionDto> CopyAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);
}
