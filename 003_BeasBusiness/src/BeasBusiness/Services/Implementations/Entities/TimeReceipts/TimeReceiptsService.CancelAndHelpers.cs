/*
 * Cancels or deletes production time receipts and keeps work order totals in step with them. It
 * also provides validation, defaulting, quantity conversion and duration helpers, and calls to the
 * Beas server. CancelOrDeleteAsync loads the receipt and refuses journal-linked rows. It then
 * either zeroes the row or removes it with its scrap lines, depending on a company setup flag. It
 * saves the change and calls RecalculateSumsAsync inside one transaction when the provider is
 * relational. Every legacy GET and POST goes through ReadLegacyBodyAsync, which turns a
 * non-success response into a RenrizaOperationException carrying the HTTP status. PostBookingAsync
 * can replace that exception with a mapped refusal.
 */
using System.Globalization;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using BeasBusiness.Data;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderTimeReceipt;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.TimeReceipts
{
    public partial class TimeReceiptsService : ITimeReceiptsRepository
    {
        // ---------------------------------------------------------------------
        // Cancel / delete
        // ---------------------------------------------------------------------

        private async Task CancelOrDeleteAsync(
            int systemNumber,
            bool hardDelete,
            string currentUser,
            CancellationToken ct)
        {
            // A receipt is identified by BuchNrId; an unknown number makes the whole call a silent
            // no-op rather than an error.
            ProductionTimeDB? db = await beasContext.ProductionTimes
                .FirstOrDefaultAsync(t => t.BuchNrId == systemNumber, ct);

            if (db is null)
            {
                return;
            }

            // The journal check runs before anything is tracked as changed, so a refused receipt
            // leaves the context untouched.
            EnsureNotJournalLinked(db);

            // When the company setting asks for it, a cancelled row is kept
            // with its quantities and time zeroed; otherwise the row and its
            // scrap lines are removed.
            string editLock = await ReadCompanySetupAsync("fert_bdedellock", ct) ?? "N";

            // Only a trimmed "J" selects the soft cancel, and an explicit hardDelete always
            // removes the row. A missing setting defaults to "N", which also means removal.
            if (!hardDelete && editLock.Trim() == "J")
            {
                // Cancel = 1 is what excludes this row from the totals, because
                // RecalculateSumsAsync only sums rows with Cancel != 1.
                db.Cancel = 1;
                db.MengeGut = 0;
                db.MengeGutRm = 0;
                db.MengeSchlecht = 0;
                db.MengeSchlechtRm = 0;
                db.Zeit = 0;
                db.ModifiedTimestamp = DateTime.Now;
                db.ModifiedUser = currentUser;
            }
            else
            {
                beasContext.ProductionTimes.Remove(db);

                // Scrap lines share the receipt's system number, so they are removed with it and
                // do not outlive the deleted row.
                var scraps = await beasContext.TimeReceiptScraps
                    .Where(s => s.SystemNumber == systemNumber)
                    .ToListAsync(ct);

                beasContext.TimeReceiptScraps.RemoveRange(scraps);
            }

            // The transaction starts before the first SaveChanges so that the row change and the
            // header totals commit together. Non-relational providers get no transaction, and the
            // two saves are then independent.
            IDbContextTransaction? transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            try
            {
                await beasContext.SaveChangesAsync(ct);
                // BelnrId is read from the tracked object, which stays usable in memory even after
                // Remove and SaveChanges.
                await RecalculateSumsAsync(db.BelnrId, ct);

                if (transaction is not null)
                {
                    await transaction.CommitAsync(ct);
                }
            }
            finally
            {
                if (transaction is not null)
                {
                    // Disposing a transaction that was never committed rolls it back, so an
                    // exception in either save discards both.
                    await transaction.DisposeAsync();
                }
            }
        }

        private async Task EnsureNoRunningEntriesAsync(
            int docEntry,
            int lineNumber,
            int posId,
            CancellationToken ct)
        {
            // Any time receipt row for this docEntry, line and position counts as a running entry,
            // and the 409 blocks confirming completion.
            bool anyEntry = await beasContext.WorkOrderTimeReceipts
                .AsNoTracking()
                .AnyAsync(r => r.DocEntry == docEntry
                               && r.LineNumber == lineNumber
                               && r.PosId == posId, ct);

            if (anyEntry)
            {
                throw new RenrizaOperationException(
                    "The operation still has running time entries. Stop them before confirming completion.",
                    409);
            }
        }

        private static void EnsureNotJournalLinked(ProductionTimeDB db)
        {
            // JournalEntry is compared with true, so a null flag is treated as not linked.
            if (db.JournalEntry == true)
            {
                throw new RenrizaOperationException(
                    "The time receipt has a journal posting. Cancel it in the Beas desktop client.",
                    409);
            }
        }

        private async Task RecalculateSumsAsync(int docEntry, CancellationToken ct)
        {
            // Grouping on a constant key gives one aggregate row in a single query. With no
            // uncancelled rows the result is null, so Worktime becomes 0 and IstZeit null.
            var summary = await beasContext.ProductionTimes
                .AsNoTracking()
                .Where(t => t.BelnrId == docEntry && t.Cancel != 1)
                .GroupBy(t => 1)
                .Select(g => new
                {
                    WorkTime = g.Sum(t => t.Zeit),
                    LastTime = g.Max(t => t.EndZeit)
                })
                .FirstOrDefaultAsync(ct);

            var header = await beasContext.WorkOrders
                .FirstOrDefaultAsync(h => h.DocEntry == docEntry, ct);

            // A missing header skips the update. Any changes saved earlier by the caller stay in
            // place.
            if (header is null)
            {
                return;
            }

            header.Worktime = summary?.WorkTime ?? 0;
            // IstZeit takes the latest EndZeit among the remaining receipts, not a sum.
            header.IstZeit = summary?.LastTime;
            header.ModifiedTimestamp = DateTime.Now;

            await beasContext.SaveChangesAsync(ct);
        }

        private async Task SetOperationClosedAsync(
            int docEntry,
            int lineNumber,
            int posId,
            bool closed,
            CancellationToken ct)
        {
            // An unknown operation is ignored silently; otherwise only the Closed flag is changed
            // and saved.
            WorkOrderRoutingDB? operation = await beasContext.WorkOrderRoutings
                .FirstOrDefaultAsync(o => o.DocEntry == docEntry
                                          && o.LineNumber == lineNumber
                                          && o.PosId == posId, ct);
            if (operation is null)
            {
                return;
            }

            operation.Closed = closed;
            await beasContext.SaveChangesAsync(ct);
        }

        // ---------------------------------------------------------------------
        // Defaulting
        // ---------------------------------------------------------------------

        private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct)
        {
            // The company-wide value is the row whose User is blank after trimming. The result is
            // null when no such row exists, which callers replace with their own default.
            return beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
        }

        private static bool IsYes(string? flag)
        {
            // Both "J" and "Y" count as yes, compared case-sensitively after trimming, so "j" and
            // null are no.
            return flag is not null && (flag.Trim() == "J" || flag.Trim() == "Y");
        }

        // ---------------------------------------------------------------------
        // Validation helpers
        // ---------------------------------------------------------------------

        private static void EnsureTimesInOrder(TimeReceiptDto dto)
        {
            // The order is checked only when both ends are present; a receipt with one open end
            // passes.
            if (dto.StartDateTime.HasValue
                && dto.EndDateTime.HasValue
                && dto.EndDateTime.Value < dto.StartDateTime.Value)
            {
                throw new RenrizaOperationException(
                    "The end of a time receipt cannot be before its start.", 400);
            }
        }

        private static void EnsureQuantitiesNotNegative(TimeReceiptDto dto)
        {
            // Null quantities pass, because a lifted comparison of null with 0 is false.
            if ((dto.QuantityGood < 0) || (dto.QuantityGoodRUoM < 0))
            {
                throw new RenrizaOperationException("A negative production quantity is not allowed.", 400);
            }

            if ((dto.QuantityScrap < 0) || (dto.QuantityScrapRUoM < 0))
            {
                throw new RenrizaOperationException("A negative scrap quantity is not allowed.", 400);
            }
        }

        // ---------------------------------------------------------------------
        // Calculation
        // ---------------------------------------------------------------------

        // Converts a quantity reported in another UoM into the warehouse base
        // UoM. A missing or unchanged quantity keeps the booked value.
        private static decimal? ToBaseQuantity(
            decimal? reported,
            decimal? storedReported,
            decimal? bookedFallback,
            decimal? factor)
        {
            // For example, reported 5 with stored 5 returns the booked value unchanged. Reported 5
            // with factor 12 returns 60.
            if (reported is null || reported == storedReported)
            {
                return bookedFallback;
            }

            // A null, zero or negative factor counts as 1, so reported 5 then returns 5.
            decimal factorValue = factor is > 0 ? factor.Value : 1;

            return reported.Value * factorValue;
        }

        // ---------------------------------------------------------------------
        // Time calculation + Beas server proxy
        // ---------------------------------------------------------------------

        // Parses the time calculation envelope; a negative status yields no
        // result.
        private static TimeCalculationResultDto? ParseTimeCalculationResponse(string? body)
        {
            if (string.IsNullOrWhiteSpace(body))
            {
                return null;
            }

            try
            {
                using JsonDocument document = JsonDocument.Parse(body);
                JsonElement root = document.RootElement;
                // The response may wrap the result in an object under "value". Otherwise the root
                // itself is read.
                JsonElement result = root.ValueKind == JsonValueKind.Object
                                     && root.TryGetProperty("value", out JsonElement value)
                                     && value.ValueKind == JsonValueKind.Object
                    ? value
                    : root;

                if (result.ValueKind != JsonValueKind.Object
                    || !result.TryGetProperty("Duration", out JsonElement duration))
                {
                    return null;
                }

                // Inside the result object a numeric "value" is a status, and any negative status
                // discards the result even when Duration is present.
                if (result.TryGetProperty("value", out JsonElement status)
                    && status.ValueKind == JsonValueKind.Number
                    && status.GetInt32() < 0)
                {
                    return null;
                }

                // Duration may arrive as a number or as a string. A string such as "1,234.5"
                // parses to 1234.5 under invariant culture. LogInfo_Html is preferred over
                // LogInfoHtml.
                return new TimeCalculationResultDto
                {
                    Duration = duration.ValueKind == JsonValueKind.Number
                        ? duration.GetDecimal()
                        : decimal.Parse(duration.GetString() ?? "0", NumberStyles.Number, CultureInfo.InvariantCulture),
                    LogInfoHtml = result.TryGetProperty("LogInfo_Html", out JsonElement logInfo)
                                  || result.TryGetProperty("LogInfoHtml", out logInfo)
                        ? logInfo.GetString()
                        : null
                };
            }
            catch (Exception exception) when (exception is JsonException or FormatException)
            {
                // Malformed JSON or an unparsable duration string yields null, the same as a
                // missing Duration.
                return null;
            }
        }

        private static TimeCalculationResultDto NaiveTimeCalculation(TimeCalculationRequestDto request)
        {
            // Each date is combined with its parsed time of day, and a bad time raises a 400
            // naming the field.
            DateTime fromDate = request.FromDate.ToDateTime(ParseTimeOfDay(request.FromTime, nameof(request.FromTime)));
            DateTime toDate = request.ToDate.ToDateTime(ParseTimeOfDay(request.ToTime, nameof(request.ToTime)));

            // An end earlier than the start on the same date is read as crossing midnight. For
            // example, 22:00 to 02:00 becomes 240 minutes. With different dates no day is added,
            // and a negative span is clamped to 0.
            if (toDate < fromDate && request.ToDate == request.FromDate)
            {
                toDate = toDate.AddDays(1);
            }

            return new TimeCalculationResultDto
            {
                Duration = Math.Max(0, Math.Round((decimal)(toDate - fromDate).TotalMinutes, 2)),
                LogInfoHtml = null
            };
        }

        private static TimeOnly ParseTimeOfDay(string value, string field)
        {
            // Parsing uses invariant culture, so both "08:30" and "08:30:15" are accepted.
            if (!TimeOnly.TryParse(value, CultureInfo.InvariantCulture, out TimeOnly result))
            {
                throw new RenrizaOperationException($"'{value}' is not a valid time for {field} (expected HH:mm or HH:mm:ss).", 400);
            }

            return result;
        }

        private async Task<string?> GetFromLegacyAsync(string endpoint, CancellationToken ct)
        {
            // GET responses share the same error handling as POSTs through ReadLegacyBodyAsync.
            var response = await legacyApiClient.GetAsync(endpoint, ct);
            return await ReadLegacyBodyAsync(response, ct);
        }

        // A booking refused by the engine is rethrown as a localized
        // validation error.
        private async Task<string?> PostBookingAsync(string rawJson, CancellationToken ct)
        {
            try
            {
                // The filter only catches when FromEngine recognises the message. Any other error
                // propagates unchanged with its original status.
                return await PostToLegacyAsync("/odata4/v1/TimeReceipt", rawJson, ct);
            }
            catch (RenrizaOperationException engine)
                when (TimeReceiptRefusals.FromEngine(engine.Message) is { } refusal)
            {
                throw refusal;
            }
        }

        private async Task<string?> PostToLegacyAsync(string endpoint, string rawJson, CancellationToken ct)
        {
            // The raw JSON is sent as-is, UTF-8 encoded with a JSON content type.
            var content = new StringContent(rawJson, Encoding.UTF8, "application/json");
            var response = await legacyApiClient.PostAsync(endpoint, content, ct);
            return await ReadLegacyBodyAsync(response, ct);
        }

        private static async Task<string?> ReadLegacyBodyAsync(HttpResponseMessage response, CancellationToken ct)
        {
            // The body is read before the status check so that the error text is available for the
            // exception.
            string? body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                // When no SAP message can be extracted, the whole body becomes the message, and
                // the HTTP status code is passed on as the exception's code.
                string? message = LegacyApiError.ExtractSapMessage(body) ?? body;
                throw new RenrizaOperationException(
                    "RENRIZA Error: " + message,
                    (int)response.StatusCode);
            }

            return body;
        }
    }
}
