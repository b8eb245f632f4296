/*
 * Handles booked production time receipts. Reads are no-tracking EF Core projections of the
 * injected context. Creation validates the DTO, posts a one-row JSON array to the legacy booking
 * endpoint, parses the returned booking number, writes user, tool and branch on the new row, then
 * reads it back. Updates edit the tracked entity directly; when the provider is relational, one
 * transaction covers the scrap rows, the operation close flag and the sum recalculation. The
 * duration calculation asks the legacy shift calendar first and falls back to the plain time
 * difference when that call fails.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.TimeReceipt;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts;

/// <summary>
/// Time receipts (booked production times). Reading, updating and deleting
/// work on the database directly; booking and the shift-calendar
/// calculation go through the legacy API.
/// </summary>
public partial class TimeReceiptsService : ITimeReceiptsRepository
{
    /// <summary>
    /// Composable, untracked projection of every stored receipt. GetByKeyAsync filters it, so any
    /// change to the mapper changes every read path.
    /// </summary>
    public IQueryable<TimeReceiptDto> Get() => beasContext.ProductionTimes.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.TimeReceipt.TimeReceiptMapper.FromDbToDto);
    /// <summary>
    /// Untracked projection of work order routings into operation DTOs. It reads a different table
    /// from Get.
    /// </summary>
    public IQueryable<TimeReceiptOperationDto> GetOperations() => beasContext.WorkOrderRoutings.AsNoTracking().Select(TimeReceiptMapper.FromRoutingToOperationDto);
    /// <summary>Resource type "Parallel".</summary>
    private const string ResourceTypeParallel = "A";

    /// <summary>Resource type "Tool".</summary>
    private const string ResourceTypeTool = "W";

    /// <summary>Maximum length of a stored user name.</summary>
    private const int AuditUserLength = 25;

    /// <summary>
    /// The context is used for both reads and tracked writes, so entities loaded in one method stay
    /// tracked for later SaveChangesAsync calls in the same instance.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly ILegacyApiClient legacyApiClient;

    public TimeReceiptsService(BeasDbContext beasContext, ILegacyApiClient legacyApiClient)
    {
        this.beasContext = beasContext;
        this.legacyApiClient = legacyApiClient;
    }

    // ──────────────────────────────────────────────────────────────────
    // READ
    // ──────────────────────────────────────────────────────────────────

    public async Task<TimeReceiptDto?> GetByKeyAsync(int systemNumber)
    {
        // This lookup and the scrap query below pass no cancellation token.
        TimeReceiptDto? header = await Get()
            .FirstOrDefaultAsync(t => t.SystemNumber == systemNumber);

        if (header is null)
        {
            return null;
        }

        // Scrap rows are loaded in a second query and ordered by ScrapId, which gives callers a
        // stable list order.
        header.TimeReceiptScrap = await beasContext.TimeReceiptScraps.AsNoTracking()
            .Where(s => s.SystemNumber == systemNumber)
            .OrderBy(s => s.ScrapId)
            .Select(TimeReceiptMapper.FromScrapDbToDto)
            .ToListAsync();

        return header;
    }

    // ──────────────────────────────────────────────────────────────────
    // CREATE (booking through the legacy API)
    // ──────────────────────────────────────────────────────────────────

    public async Task<TimeReceiptDto> CreateAsync(
        TimeReceiptDto dto, string currentUser, CancellationToken ct = default)
    {
        // Validated here for a clean 400.
        if (dto.DocEntry <= 0 || dto.LineNumber <= 0 || dto.LineNumber2 <= 0)
        {
            throw new RenrizaOperationException(
                "A time receipt needs its work order operation (DocEntry, LineNumber, LineNumber2).",
                (int)HttpStatusCode.BadRequest);
        }

        if (string.IsNullOrWhiteSpace(dto.PersonnelId))
        {
            throw new RenrizaOperationException("A person is required to book a time receipt.",
                (int)HttpStatusCode.BadRequest);
        }

        // A negative duration is rejected when a cost element is assigned.
        if (dto.Duration < 0 && !string.IsNullOrWhiteSpace(dto.CostElementId))
        {
            throw new RenrizaOperationException("A negative duration is not allowed when a cost element is assigned.",
                (int)HttpStatusCode.BadRequest);
        }

        // These shared checks also run in UpdateAsync, so create and update reject the same
        // quantity and time inputs.
        EnsureQuantitiesNotNegative(dto);
        EnsureTimesInOrder(dto);

        // When the company requires a quantity for a booking
        // (bde_mengezwang), a booking without any quantity is rejected —
        // except for external operations, which are allowed without quantity.
        decimal quantityGoodPcs = dto.QuantityGoodRUoM ?? dto.QuantityGood ?? 0;
        decimal quantityScrapPcs = dto.QuantityScrapRUoM ?? dto.QuantityScrap ?? 0;
        // RUoM quantities win over base quantities, and a missing value counts as 0
        // (QuantityGoodRUoM null, QuantityGood 5 gives 5). Because of short-circuiting, the
        // company setup is read only when both quantities are 0. The operation is checked for
        // being external only when the trimmed setting equals "J", ignoring case.
        if (quantityGoodPcs == 0 && quantityScrapPcs == 0
            && string.Equals((await ReadCompanySetupAsync("bde_mengezwang", ct))?.Trim(), "J", StringComparison.OrdinalIgnoreCase)
            && !await IsExternalOperationAsync(dto.DocEntry, dto.LineNumber, dto.LineNumber2, dto.ResourceId, ct))
        {
            throw new RenrizaOperationException(
                "A quantity is required — quantity entry is mandatory in this company (bde_mengezwang).",
                (int)HttpStatusCode.BadRequest);
        }

        // A null or false CloseEntry skips the running-entry check.
        if (dto.CloseEntry == true)
        {
            await EnsureNoRunningEntriesAsync(dto.DocEntry, dto.LineNumber, dto.LineNumber2, ct);
        }

        // The legacy endpoint receives a JSON array that holds this single row.
        Dictionary<string, object?> row = TimeReceiptMapper.BuildLegacyCreatePayload(dto);
        string payload = JsonSerializer.Serialize(new[] { row });

        string body = await PostBookingAsync(payload, ct);

        // A result of 0 means no usable number was found, either because the body was empty or
        // unparseable or because no known shape matched.
        int systemNumber = ParseCreatedSystemNumber(body);

        if (systemNumber == 0)
        {
            throw new RenrizaOperationException(
                $"The legacy TimeReceipt call succeeded but returned no booking number (response: {body}).",
                (int)HttpStatusCode.BadGateway);
        }

        // The attributes the legacy booking doesn't store (tool / branch /
        // user) are written right after the booking. The booking itself
        // already exists at this point, so a failure here is reported as
        // such — the caller must NOT retry the booking.
        try
        {
            // Follow-up writes happen outside any transaction. The booking is already stored
            // whether or not they succeed.
            await ApplyCreateFollowUpsAsync(systemNumber, dto, currentUser, ct);
        }
        catch (Exception ex) when (ex is not RenrizaOperationException)
        {
            // A RenrizaOperationException passes through unchanged. Every other exception,
            // including cancellation, is turned into a 502 that names the existing booking number.
            throw new RenrizaOperationException(
                $"Time receipt {systemNumber} was booked, but storing its user, tool and branch failed " +
                $"({ex.Message}). The booking exists — do not repeat it.",
                (int)HttpStatusCode.BadGateway);
        }

        // The read-back uses the same path as a plain GET, so the caller receives the stored
        // state, not the submitted DTO.
        return await GetByKeyAsync(systemNumber)
            ?? throw new RenrizaOperationException(
                $"Time receipt {systemNumber} was created but could not be read back.",
                (int)HttpStatusCode.BadGateway);
    }

    // ──────────────────────────────────────────────────────────────────
    // UPDATE (direct DB)
    // ──────────────────────────────────────────────────────────────────

    public async Task<TimeReceiptDto?> UpdateAsync(
        int systemNumber, TimeReceiptDto dto, string currentUser, CancellationToken ct = default)
    {
        // Loaded tracked (no AsNoTracking), so the property assignments below are saved by
        // SaveChangesAsync.
        ProductionTimeDB db = await beasContext.ProductionTimes
            .FirstOrDefaultAsync(t => t.BuchNrId == systemNumber, ct)
            ?? throw new RenrizaOperationException($"Time receipt {systemNumber} does not exist.",
                (int)HttpStatusCode.NotFound);

        EnsureNotJournalLinked(db);

        // Only a null or 0 Cancel value counts as not canceled. Any other value is rejected with
        // 409 before any field changes.
        if (db.Cancel is not (null or 0))
        {
            throw new RenrizaOperationException("A canceled time receipt cannot be changed.", (int)HttpStatusCode.Conflict);
        }

        if (dto.Canceled == true)
        {
            // Cancelling is the Cancel endpoint's job.
            throw new RenrizaOperationException(
                $"Canceled cannot be set through the update. Cancel the receipt with POST /api/renriza/TimeReceipts/{systemNumber}/cancel.",
                (int)HttpStatusCode.BadRequest);
        }

        EnsureQuantitiesNotNegative(dto);
        EnsureTimesInOrder(dto);

        if (string.IsNullOrWhiteSpace(dto.PersonnelId))
        {
            throw new RenrizaOperationException("A person is required to book a time receipt.",
                (int)HttpStatusCode.BadRequest);
        }

        if (string.IsNullOrWhiteSpace(dto.ResourceId))
        {
            throw new RenrizaOperationException("A resource is required to book a time receipt.",
                (int)HttpStatusCode.BadRequest);
        }

        bool wasClosed = db.Abgkz == true;
        // A null CloseEntry keeps the stored state. For example, wasClosed true with CloseEntry
        // null leaves closeEntry true, so the operation flag is not touched further down.
        bool closeEntry = dto.CloseEntry ?? wasClosed;

        if (closeEntry && !wasClosed)
        {
            // Running entries are checked only on the transition from open to closed. Re-saving an
            // already closed receipt skips the check.
            await EnsureNoRunningEntriesAsync(db.BelnrId, db.BelposId, db.PosId, ct);
        }

        // A null scrap list leaves the stored scrap rows alone. Any non-null list, even an empty
        // one, replaces all of them in the transaction below.
        List<TimeReceiptScrapDB>? scrapRows = dto.TimeReceiptScrap is null
            ? null
            : await GetScrapDbFromDto(systemNumber, dto, ct);

        // Quantity, duration, end time or resource position changes
        // recalculate the operation sums.
        decimal? rmFaktor = dto.RUoMFactor ?? db.RmFaktor;

        // The effective factor is the submitted RUoMFactor, falling back to the stored one. It is
        // passed with the submitted and stored quantities to derive the base quantities that are
        // stored.
        decimal? quantityGood = ToBaseQuantity(dto.QuantityGoodRUoM, db.MengeGutRm, dto.QuantityGood ?? db.MengeGut, rmFaktor);
        decimal? quantityScrap = ToBaseQuantity(dto.QuantityScrapRUoM, db.MengeSchlechtRm, dto.QuantityScrap ?? db.MengeSchlecht, rmFaktor);

        // This is evaluated before the assignments below overwrite db, so it compares the stored
        // values with the incoming ones.
        bool sumsAffected = db.Zeit != dto.Duration
            || db.MengeGut != quantityGood
            || db.MengeSchlecht != quantityScrap
            || db.MengeGutRm != dto.QuantityGoodRUoM
            || db.MengeSchlechtRm != dto.QuantityScrapRUoM
            || db.EndZeit != dto.EndDateTime
            || db.ResourcenposId != dto.LineNumber3;

        // Most fields are copied as submitted, so a null in the DTO clears the stored value. Only
        // the RUoM quantities and the RUoM unit fall back to the stored values.
        db.PersId = dto.PersonnelId;
        db.APlatzId = dto.ResourceId;
        db.ResourcenposId = dto.LineNumber3;
        db.Typ = dto.TimeType;
        db.AnfZeit = dto.StartDateTime;
        db.EndZeit = dto.EndDateTime;
        // Only the date part of the valuation date is stored.
        db.DocDate = dto.ValuationDate?.Date;
        db.Zeit = dto.Duration;
        db.MengeGut = quantityGood;
        db.MengeSchlecht = quantityScrap;
        db.MengeGutRm = dto.QuantityGoodRUoM ?? db.MengeGutRm;
        db.MengeSchlechtRm = dto.QuantityScrapRUoM ?? db.MengeSchlechtRm;
        db.RmMe = dto.RUoM ?? db.RmMe;
        db.RmFaktor = rmFaktor;
        db.TimeTypeId = dto.CostElementId;
        db.KststId = dto.CostCenter;
        db.ExternalCost = dto.ExternalCosts;
        db.Grund = dto.Remarks;
        db.BatchNum = dto.BatchNum;
        db.WkzId = dto.ToolId;
        db.BplId = dto.BplId;
        db.BplName = dto.BplName;
        db.UDF1 = dto.UDF1;
        db.UDF2 = dto.UDF2;
        db.UDF3 = dto.UDF3;
        db.UDF4 = dto.UDF4;
        db.UDF5 = dto.UDF5;
        db.UDF6 = dto.UDF6;
        db.UDF7 = dto.UDF7;
        db.UDF8 = dto.UDF8;
        db.UDF9 = dto.UDF9;
        db.UDF10 = dto.UDF10;
        db.UDF11 = dto.UDF11;
        db.UDF12 = dto.UDF12;
        db.UDF13 = dto.UDF13;
        db.UDF14 = dto.UDF14;
        db.UDF15 = dto.UDF15;
        db.Abgkz = closeEntry;
        // Local server time, not UTC.
        db.ModifiedTimestamp = DateTime.Now;
        // Cut to the stored column length.
        db.ModifiedUser = ToAuditUser(currentUser);

        // Scrap rows + sums together — never a half-applied update. A
        // non-relational provider simply skips the transaction.
        IDbContextTransaction? tx = beasContext.Database.IsRelational()
            ? await beasContext.Database.BeginTransactionAsync(ct)
            : null;

        // SaveChanges, the operation close flag and the sum recalculation share the transaction.
        // If any of them throws before CommitAsync, the finally block disposes the uncommitted
        // transaction, which rolls it back.
        try
        {
            if (scrapRows is not null)
            {
                List<TimeReceiptScrapDB> existing = await beasContext.TimeReceiptScraps
                    .Where(s => s.SystemNumber == systemNumber)
                    .ToListAsync(ct);

                beasContext.TimeReceiptScraps.RemoveRange(existing);
                beasContext.TimeReceiptScraps.AddRange(scrapRows);
            }

            // The row and scrap changes are written first, inside the transaction, so the steps
            // that follow run after those changes reach the database.
            await beasContext.SaveChangesAsync(ct);

            // The operation flag is written only when the close state actually changes.
            if (closeEntry != wasClosed)
            {
                await SetOperationClosedAsync(db.BelnrId, db.BelposId, db.PosId, closeEntry, ct);
            }

            if (sumsAffected)
            {
                await RecalculateSumsAsync(db.BelnrId, ct);
            }

            if (tx is not null)
            {
                await tx.CommitAsync(ct);
            }

            // The read-back runs after the commit. If it fails, the update is already stored.
            return await GetByKeyAsync(systemNumber)
                ?? throw new RenrizaOperationException(
                    $"Time receipt {systemNumber} was updated but could not be read back.",
                    (int)HttpStatusCode.BadGateway);
        }
        finally
        {
            if (tx is not null)
            {
                await tx.DisposeAsync();
            }
        }
    }

    // ──────────────────────────────────────────────────────────────────
    // DELETE / CANCEL (direct DB)
    // ──────────────────────────────────────────────────────────────────

    public Task DeleteAsync(int systemNumber, CancellationToken ct = default)
        => CancelOrDeleteAsync(systemNumber, hardDelete: true, currentUser: null, ct);

    /// <summary>
    /// Delete and cancel share one routine. Delete passes no user, while cancel passes the caller's
    /// name.
    /// </summary>
    public Task CancelAsync(int systemNumber, string currentUser, CancellationToken ct = default)
        => CancelOrDeleteAsync(systemNumber, hardDelete: false, currentUser, ct);

    // ──────────────────────────────────────────────────────────────────
    // CALCULATION / RUNNING (legacy API)
    // ──────────────────────────────────────────────────────────────────

    public async Task<TimeCalculationResultDto> CalculateAsync(
        TimeCalculationRequestDto request, CancellationToken ct = default)
    {
        // Dates are sent in invariant yyyy-MM-dd form. The times are passed on exactly as
        // received.
        Dictionary<string, object?> parameters = new()
        {
            ["PersonnelId"] = request.PersonnelId,
            ["ResourceId"] = request.ResourceId,
            ["SystemNumberId"] = request.SystemNumber,
            ["StartDate"] = request.FromDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["StartTime"] = request.FromTime,
            ["EndDate"] = request.ToDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            ["EndTime"] = request.ToTime,
        };

        // This holds the reason the legacy calculation was not used. It is appended to the
        // fallback's log text.
        string? failure = null;

        try
        {
            // Null parameters are dropped, and the JSON is URI-escaped into the OData function
            // call's parenthesized argument.
            string json = JsonSerializer.Serialize(TimeReceiptMapper.WithoutNulls(parameters));
            TimeCalculationResultDto? result = ParseTimeCalculationResponse(
                await GetFromLegacyAsync($"/odata4/v1/TimeReceipt/TimeCalculation({Uri.EscapeDataString(json)})", ct));

            if (result is not null)
            {
                return result;
            }

            // A response that parses to no result also leads to the fallback.
            failure = "The legacy shift-calendar calculation returned no duration.";
        }
        catch (RenrizaOperationException ex)
        {
            failure = ex.Message;
        }
        catch (HttpRequestException ex)
        {
            // Only these two exception types trigger the fallback. Any other exception, such as
            // cancellation, propagates to the caller.
            failure = ex.Message;
        }

        // Without the shift calendar the plain difference of the times is used.
        TimeCalculationResultDto fallback = NaiveTimeCalculation(request);
        // The fallback result carries the failure text so callers can see why the shift calendar
        // was not used.
        fallback.LogInfoHtml = "Shift-calendar calculation unavailable, plain difference used: " + failure;
        return fallback;
    }

    public async Task<string> StartRunningAsync(JsonElement payload)
    {
        // The raw JSON is forwarded unchanged, with no validation and no cancellation.
        return await PostToLegacyAsync("/odata4/v1/TimeReceiptRunning", payload.GetRawText(), CancellationToken.None);
    }

    public async Task<string> StopAsync(JsonElement payload)
    {
        // Stopping posts to the same booking call that CreateAsync uses, but skips every
        // validation and follow-up step.
        return await PostBookingAsync(payload.GetRawText(), CancellationToken.None);
    }

    // ──────────────────────────────────────────────────────────────────
    // FORM HELPERS
    // ──────────────────────────────────────────────────────────────────

    private static int ParseCreatedSystemNumber(string body)
    {
        // An empty or whitespace body yields 0, which CreateAsync turns into a 502.
        if (string.IsNullOrWhiteSpace(body))
        {
            return 0;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            JsonElement root = document.RootElement;

            // First shape: {"SystemNumber":[123,...]} gives 123. Only the first element is read,
            // and it must fit in an Int32.
            if (root.TryGetProperty("SystemNumber", out JsonElement number)
                && number.ValueKind == JsonValueKind.Array
                && number.GetArrayLength() > 0
                && number[0].TryGetInt32(out int fromSystemNumber))
            {
                return fromSystemNumber;
            }

            // $format=json envelope: { "@context": ..., "values": [ ... ] }.
            if (root.TryGetProperty("values", out JsonElement values)
                && values.ValueKind == JsonValueKind.Array
                && values.GetArrayLength() > 0
                && values[0].TryGetProperty("TimeReceiptEntry", out JsonElement entry)
                && entry.TryGetInt32(out int fromEnvelope))
            {
                // Second shape: {"values":[{"TimeReceiptEntry":456}]} gives 456, again taken from
                // the first element only.
                return fromEnvelope;
            }
        }
        catch (JsonException)
        {
            // Unparseable body → treated as "no booking number" by the caller.
        }

        // Reached when neither shape matches or the JSON is invalid.
        return 0;
    }

    /// <summary>
    /// Stores the attributes the legacy booking doesn't store — the creating
    /// user, the tool and the branch — right after the booking.
    /// </summary>
    private async Task ApplyCreateFollowUpsAsync(
        int systemNumber, TimeReceiptDto dto, string currentUser, CancellationToken ct)
    {
        bool hasTool = !string.IsNullOrWhiteSpace(dto.ToolId);
        // A branch counts as given when either its id or a non-blank name is present.
        bool hasBranch = dto.BplId.HasValue || !string.IsNullOrWhiteSpace(dto.BplName);

        ProductionTimeDB? created = await beasContext.ProductionTimes
            .FirstOrDefaultAsync(t => t.BuchNrId == systemNumber, ct);

        // If the booked row is not found, nothing is written and creation continues to the
        // read-back.
        if (created is null)
        {
            return;
        }

        created.CreatedUser = ToAuditUser(currentUser);

        if (hasTool)
        {
            created.WkzId = dto.ToolId;
        }

        if (hasBranch)
        {
            // BplId is assigned even when it is null and only a name was sent. For example, BplId
            // 3 with a blank name looks up branch 3's name, and an unknown id stores a null name.
            created.BplId = dto.BplId;
            // Resolve the name from the submitted id when no name was given.
            created.BplName = string.IsNullOrWhiteSpace(dto.BplName) && dto.BplId.HasValue
                ? await beasContext.BusinessPlaces.AsNoTracking()
                    .Where(b => b.BranchId == dto.BplId)
                    .Select(b => b.BranchName)
                    .FirstOrDefaultAsync(ct)
                : dto.BplName;
        }

        created.ModifiedTimestamp = DateTime.Now;
        created.ModifiedUser = ToAuditUser(currentUser);

        // Without tool or branch only the user columns are written: a failure
        // there detaches the row instead of failing the booking.
        if (!hasTool && !hasBranch)
        {
            // With no tool and no branch, a failed save of the user columns is swallowed and the
            // row is detached, so later saves on this context do not retry those changes.
            // Cancellation is still rethrown.
            try
            {
                await beasContext.SaveChangesAsync(ct);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                beasContext.Entry(created).State = EntityState.Detached;
            }

            return;
        }

        // Here a failure propagates, and CreateAsync reports it as a booked-but-incomplete
        // receipt.
        await beasContext.SaveChangesAsync(ct);
    }

    /// <summary>
    /// Cuts a user name to the stored length (keeps its start).
    /// </summary>
    private static string ToAuditUser(string user)
    {
        // For example, a 30-character name is stored as its first 25 characters, and shorter names
        // are stored as given.
        return user.Length <= AuditUserLength ? user : user.Substring(0, AuditUserLength);
    }

    private async Task<bool> IsExternalOperationAsync(
        int docEntry, int lineNumber, int lineNumber2, string? resourceId, CancellationToken ct)
    {
        // The submitted resource wins. The operation's routing resource is used only when none was
        // submitted, matching lineNumber2 against PosId.
        string? code = resourceId?.Trim();

        if (string.IsNullOrWhiteSpace(code))
        {
            code = (await beasContext.WorkOrderRoutings.AsNoTracking()
                    .Where(op => op.DocEntry == docEntry && op.LineNumber == lineNumber && op.PosId == lineNumber2)
                    .Select(op => op.ResourceId)
                    .FirstOrDefaultAsync(ct))
                ?.Trim();
        }

        if (string.IsNullOrWhiteSpace(code))
        {
            // With no resource at all, the operation is treated as not external, so the quantity
            // requirement applies.
            return false;
        }

        // An unknown resource code yields null, which is passed to IsYes as is.
        string? outsourcing = await beasContext.Resources.AsNoTracking()
            .Where(r => r.Code == code)
            .Select(r => r.Outsourcing)
            .FirstOrDefaultAsync(ct);

        return IsYes(outsourcing);
    }
}
