using System.Text.Json;
using BeasBusiness.Models.TimeReceipt;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// Time receipts keyed by system number; writes and running-time operations accept cancellation.
/// </summary>
public interface ITimeReceiptsRepository
{
    IQueryable<TimeReceiptDto> Get();
    Task<TimeReceiptDto?> GetByKeyAsync(int systemNumber);
    Task<TimeReceiptDto> CreateAsync(TimeReceiptDto dto, string currentUser, CancellationToken ct = default);
    Task<TimeReceiptDto> UpdateAsync(int systemNumber, TimeReceiptDto dto, string currentUser, CancellationToken ct = default);
    /// <summary>
    /// Deletion takes no acting user, unlike cancellation.
    /// </summary>
    Task DeleteAsync(int systemNumber, CancellationToken ct = default);

    // operations
    IQueryable<TimeReceiptOperationDto> GetOperations();

    /// <summary>Resolves lookup values (docEntry/lineNumbers from the barcode) and attaches the operation lines.</summary>
    Task<TimeReceiptDefaultsDto> GetDefaultsAsync(int? docEntry, int? lineNumber, int? lineNumber2, string? barcode, string? resourceId, CancellationToken ct = default);

    /// <summary>Shortages of the resource components of an operation (quantity > on-hand minus reserved).</summary>
    Task<IReadOnlyList<TimeReceiptShortageDto>> GetShortagesAsync(int docEntry, int lineNumber, int lineNumber2, decimal quantity, CancellationToken ct = default);

    /// <summary>
    /// Cancellation is separate from deletion and records the acting user.
    /// </summary>
    Task CancelAsync(int systemNumber, string currentUser, CancellationToken ct = default);

    // calculation + final receipt
    Task<TimeCalculationResultDto> CalculateAsync(TimeCalculationRequestDto request, CancellationToken ct = default);

    /// <summary>RunOPRD_A: writes running time receipts. payload = RequestHeaders.
    /// Returns the status serialized as JSON (empty string = error message in includedContent).</summary>
    Task<string> StartRunningAsync(JsonElement payload);

    /// <summary>StopOPRD: finalizes OPRD running entries. payload = { systemNumber: <number>[] }.</summary>
    Task<string> StopAsync(JsonElement payload);
}
