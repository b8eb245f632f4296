/*
 * Contract for time receipts keyed by an integer system number. It offers queryable reads of
 * receipts and their operations, create, update, delete and cancel, plus helpers that fetch
 * defaults, list shortages and calculate times. Start and stop take raw JSON payloads and return
 * strings.
 */
using BeasBusiness.Models.TimeReceipt;
using System.Text.Json;

namespace BeasBusiness.Services.Repositories.Entities;

public interface ITimeReceiptsRepository {
    IQueryable<TimeReceiptDto> Get();
    Task<TimeReceiptDto> GetByKeyAsync(int systemNumber);
    Task<TimeReceiptDto> CreateAsync(TimeReceiptDto dto, string currentUser, CancellationToken ct = default);
    Task<TimeReceiptDto> UpdateAsync(int systemNumber, TimeReceiptDto dto, string currentUser, CancellationToken ct = default);
    Task DeleteAsync(int systemNumber, CancellationToken ct = default);
    IQueryable<TimeReceiptOperationDto> GetOperations();

    // ================================================================
    // Defaults & Shortages
    // ================================================================
    Task<TimeReceiptDefaultsDto> GetDefaultsAsync(int? docEntry, int? lineNumber, int? lineNumber2, string? barcode, string? resourceId, CancellationToken ct = default);
    /// <summary>
    /// Every locator here is required, unlike in GetDefaultsAsync, where all of them are nullable.
    /// The quantity is part of the input, so results can differ for the same line.
    /// </summary>
    Task<IReadOnlyList<TimeReceiptShortageDto>> GetShortagesAsync(int docEntry, int lineNumber, int lineNumber2, decimal quantity, CancellationToken ct = default);
    /// <summary>
    /// Cancel is a separate call from DeleteAsync, and it takes currentUser, which delete does not.
    /// </summary>
    Task CancelAsync(int systemNumber, string currentUser, CancellationToken ct = default);
    Task<TimeCalculationResultDto> CalculateAsync(TimeCalculationRequestDto request, CancellationToken ct = default);
    /// <summary>
    /// The payload is an untyped JsonElement, so the signature does not check its shape. Callers
    /// must build it to match what the implementation reads.
    /// </summary>
    Task<string> StartRunningAsync(JsonElement payload);
    Task<string> StopAsync(JsonElement payload);
}
