/*
 * Work order headers are read, updated, created, copied and closed against one shared tracked
 * database context. Updates overwrite the header from the DTO, save it, and then adjust scheduling
 * in a fixed order: capacity is released, planning is removed for a newly blocked order, and the
 * order is dispatched again. New orders come from the legacy API or from a direct insert, and
 * copies come from an existing order with its position tree. Direct inserts and copies allocate
 * the number inside a transaction, and a tracked setup counter advanced during allocation is
 * persisted by the caller's own save. Created and closed events are published to webhooks only
 * after commit.
 */
using BeasBusiness.Data;
using BeasBusiness.Helpers.Linq;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderCapacityScheduling;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Others.AccessControl;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// Serves as the origin of the change-log entries for closed positions and as the source
        /// name in the created and closed webhook events.
        /// </summary>
        private const string ChangeLogOrigin = "WorkOrders";
        /// <summary>
        /// A priority setup value equal to this, in any letter case, is seeded without needing an
        /// open order that carries it, and gets the description "Standard".
        /// </summary>
        private const string DesktopStandardPriorityId = "Std";

        /// <summary>
        /// Every method reads and writes through this one context, so a SaveChangesAsync also
        /// persists any tracked change made earlier in the same call, such as the counter row
        /// advanced by AllocateWorkOrderNumberAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Used only by CreateFromSalesOrder, which hands the whole creation to the legacy
        /// endpoint.
        /// </summary>
        private readonly ILegacyApiClient legacyApiClient;
        private readonly ILogger<WorkOrdersService> logger;
        /// <summary>
        /// Receives "workorders.created" after a create or copy has been committed, and
        /// "workorders.closed" after a close has been committed.
        /// </summary>
        private readonly IWebhookEventPublisher webhookPublisher;
        /// <summary>
        /// Takes one entry per position closed by CloseAsync.
        /// </summary>
        private readonly IChangeLogRepository changeLog;
        /// <summary>
        /// Read only through ReadCompanySetupAsync; the number settings are queried directly on
        /// BeasSysSetup.
        /// </summary>
        private readonly ISystemSettingsRepository systemSettings;

        // The switch "work order capacity planning" (ModuleSetup modul_kapa) and
        // work order numbering (BEAS_SYSSETUP workordernumber)
        private const string CapacityPlanningSetupKey = "modul_kapa";
        /// <summary>
        /// Must stay lower case: SetNextDocumentNumberAsync and ReadNumberSetupAsync compare it
        /// against the lower-cased column, so an upper-case letter here would never match a row.
        /// </summary>
        private const string WorkOrderNumberSetupKey = "workordernumber";

        /// <summary>
        /// Only stores the injected services; nothing is read from the database until a method
        /// runs.
        /// </summary>
        public WorkOrdersService(BeasDbContext beasContext, ILegacyApiClient legacyApiClient, ILogger<WorkOrdersService> logger, IWebhookEventPublisher webhookPublisher, IChangeLogRepository changeLog, ISystemSettingsRepository systemSettings)
        {
            this.beasContext = beasContext;
            this.legacyApiClient = legacyApiClient;
            this.logger = logger;
            this.webhookPublisher = webhookPublisher;
            this.changeLog = changeLog;
            this.systemSettings = systemSettings;
        }

        /// <summary>
        /// Returns null when no header has this DocEntry. Otherwise two queries run: the mapped
        /// header, then the raw Documents column for the same key.
        /// </summary>
        public async Task<WorkOrderDto> GetByKeyAsync(int docEntry)
        {
            var dto = await Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry);

            if (dto == null)
                return null;

            // The plain repository mapping never reads the optional Documents column, so the
            // raw column is read here and parsed into its entries.
            dto.Documents = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => x.Documents)
                .FirstOrDefaultAsync();

            // Both the raw text and its parsed entries are returned, so a caller can send
            // DocumentEntries back to UpdateAsync unchanged.
            dto.DocumentEntries = WorkOrderDocumentsCodec.Parse(dto.Documents);

            return dto;
        }

        /// <summary>
        /// Replaces the header with the DTO field by field, so a null in the DTO clears the column.
        /// The one exception is DocumentEntries, which must be non-null to overwrite anything.
        /// Scheduling follow-ups run only after the save.
        /// </summary>
        public async Task<WorkOrderDto> UpdateAsync(int docEntry, WorkOrderDto dto, string currentUser, bool applyDeliveryDateToPositions = false)
        {
            var dbEntity = await beasContext.WorkOrders
                .FirstOrDefaultAsync(x => x.DocEntry == docEntry);

            // A missing order fails before any validation, so the caller sees not-found rather
            // than a date error.
            if (dbEntity == null)
                throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

            // Rejects an end date before the start date while the tracked entity is still
            // untouched.
            ValidateForUpdate(dto);

            // The returned flags tell whether the order day and the delivery day differ from the
            // stored ones. They must be taken here, before the assignments below overwrite the
            // stored values.
            var orderDayChanged = PlanningWindow.ValidateIfChanged(dbEntity.OrderDate, dto.OrderDate, "Order date");
            var deliveryDayChanged = PlanningWindow.ValidateIfChanged(dbEntity.DeliveryDate, dto.DeliveryDate, "Delivery date");

            // Start and end are compared as whole DateTime? values, so a change of time alone also
            // counts as a date change.
            var datesChanged = orderDayChanged || deliveryDayChanged
                || dbEntity.StartDate != dto.StartDate || dbEntity.EndDate != dto.EndDate;

            // Remains null when no reschedule was needed or when it succeeded. It is set only when
            // dates were saved but the positions were not rescheduled, and it then travels back in
            // the returned DTO.
            string rescheduleReasonKey = null;

            dbEntity.SalesOrder = dto.SalesOrder;
            dbEntity.OrderDate = dto.OrderDate;

            // FKCUST / CardName derivation.
            // Only validate when a non-empty value is provided.
            if (string.IsNullOrWhiteSpace(dto.CustomerId))
            {
                // A null, empty or whitespace customer clears both the code and the derived name.
                dbEntity.CustomerId = null;
                dbEntity.CustomerName = null;
            }
            else
            {
                // An unknown code throws ArgumentException before SaveChangesAsync, so nothing of
                // this update reaches the database.
                var customerExists = await beasContext.BusinessPartners
                    .AsNoTracking()
                    .AnyAsync(bp => bp.CardCode == dto.CustomerId);

                if (!customerExists)
                    throw new ArgumentException($"Customer '{dto.CustomerId}' does not exist.");

                // The stored name is always taken from the business partner; CustomerName in the
                // DTO is ignored on update.
                dbEntity.CustomerId = dto.CustomerId;
                dbEntity.CustomerName = await beasContext.BusinessPartners
                    .AsNoTracking()
                    .Where(bp => bp.CardCode == dto.CustomerId)
                    .Select(bp => bp.CardName)
                    .FirstOrDefaultAsync();
            }
            dbEntity.CustomerStreet = dto.CustomerStreet;
            dbEntity.CustomerZip = dto.CustomerZip;
            dbEntity.CustomerCity = dto.CustomerCity;
            dbEntity.CustomerCountry = dto.CustomerCountry;
            dbEntity.CustomerPhone = dto.CustomerPhone;
            dbEntity.CustomerShipToCode = dto.CustomerShipToCode;
            dbEntity.AdditionalText = dto.AdditionalText;
            dbEntity.StartDate = dto.StartDate;
            dbEntity.EndDate = dto.EndDate;
            dbEntity.DeliveryDate = dto.DeliveryDate;
            dbEntity.Item = dto.Item;
            dbEntity.Type = dto.Type;
            dbEntity.PriorityId = dto.PriorityId;
            dbEntity.Project = dto.Project;
            dbEntity.StatusId = dto.StatusId;
            dbEntity.Overhead = dto.Overhead ? 1 : 0;
            dbEntity.PlanningOrder = dto.PlanningOrder ? 1 : 0;
            // Captured before the overwrite, so the transition from unblocked to blocked can be
            // detected after the save.
            var wasBlocked = dbEntity.Locked;
            dbEntity.Locked = dto.Locked;
            dbEntity.PrintFlag = dto.PrintFlag;
            dbEntity.ApsStatus = dto.ApsStatus ? 1 : 0;
            dbEntity.Unvisible = dto.Unvisible ? 1 : 0;
            // Detect a switch from "nicht planen" (0) to "einplanen" (1) before overwriting.
            var wasScheduledAutomatically = dbEntity.TimeCalculate == 1;
            // Booleans are stored as 1 or 0, which is why the switch was read as an integer
            // comparison one line earlier.
            dbEntity.TimeCalculate = dto.TimeCalculate ? 1 : 0;
            dbEntity.PlannedCosts = dto.PlannedCosts;
            dbEntity.PlannedHours = dto.PlannedHours;
            dbEntity.Prjuid = dto.Prjuid;

            // Only a non-null list replaces the stored column. A null list keeps the existing
            // documents, unlike every other field here.
            if (dto.DocumentEntries != null)
                dbEntity.Documents = WorkOrderDocumentsCodec.Serialize(dto.DocumentEntries);

            // FKBPL / BPLName derivation.
            if (dto.BPLId == null)
            {
                // A null branch clears both the id and the derived branch name.
                dbEntity.BPLId = null;
                dbEntity.BPLName = null;
            }
            else
            {
                // This follows the customer pattern: an unknown branch id throws before anything
                // is saved, and the name is always taken from BusinessPlaces.
                var branchExists = await beasContext.BusinessPlaces
                    .AsNoTracking()
                    .AnyAsync(bp => bp.BranchId == dto.BPLId.Value);

                if (!branchExists)
                    throw new ArgumentException($"Branch '{dto.BPLId}' does not exist.");

                dbEntity.BPLId = dto.BPLId;
                dbEntity.BPLName = await beasContext.BusinessPlaces
                    .AsNoTracking()
                    .Where(bp => bp.BranchId == dto.BPLId.Value)
                    .Select(bp => bp.BranchName)
                    .FirstOrDefaultAsync();
            }

            dbEntity.UDF1 = dto.UDF1;
            dbEntity.UDF2 = dto.UDF2;
            dbEntity.UDF3 = dto.UDF3;
            dbEntity.UDF4 = dto.UDF4;
            dbEntity.UDF5 = dto.UDF5;
            dbEntity.UDF6 = dto.UDF6;
            dbEntity.UDF7 = dto.UDF7;
            dbEntity.UDF8 = dto.UDF8;
            dbEntity.UDF9 = dto.UDF9;
            dbEntity.UDF10 = dto.UDF10;
            dbEntity.UDF11 = dto.UDF11;
            dbEntity.UDF12 = dto.UDF12;
            dbEntity.UDF13 = dto.UDF13;
            dbEntity.UDF14 = dto.UDF14;
            dbEntity.UDF15 = dto.UDF15;
            dbEntity.ProjectUser1 = dto.ProjectUser1;
            dbEntity.ProjectUser2 = dto.ProjectUser2;
            dbEntity.ProjectState = dto.ProjectState;
            dbEntity.ProjInfo1 = dto.ProjInfo1;
            dbEntity.ProjInfo2 = dto.ProjInfo2;
            dbEntity.ProjUDF1 = dto.ProjUDF1;
            dbEntity.ProjUDF2 = dto.ProjUDF2;
            dbEntity.ProjUDF3 = dto.ProjUDF3;
            dbEntity.ProjUDF4 = dto.ProjUDF4;

            // Local server time, the same clock used for the created and closed timestamps
            // elsewhere in this class.
            dbEntity.ModifiedTimestamp = DateTime.Now;
            dbEntity.ModifiedUser = currentUser;

            // The header is saved before any scheduling step, so those steps read the new values.
            // A failure in a later step leaves this save in place.
            await beasContext.SaveChangesAsync();

            // Release the calendar hours when the scheduling switch (AUTRKZ) is turned off.
            if (wasScheduledAutomatically && !dto.TimeCalculate)
                await RemoveFromCapacityPlanningAsync(docEntry);

            // Blocked: header dates stay, reservations and planning rows are deleted.
            if (!wasBlocked && dto.Locked)
                await RemovePlanForBlockedOrderAsync(docEntry);

            // True only for a 0-to-1 transition of the scheduling switch. An order that was
            // already scheduled automatically does not count.
            var schedulingTurnedOn = !wasScheduledAutomatically && dto.TimeCalculate;

            // A dispatch runs only when the switch is on after the save and either some date
            // changed or the switch was just turned on. For example, if TimeCalculate stays on and
            // only AdditionalText changes, nothing is dispatched and the reason key stays null.
            if ((datesChanged || schedulingTurnedOn) && dto.TimeCalculate)
            {
                if (!wasScheduledAutomatically || dto.TimeCalculate)
                {
                    // Dispatch against the freed calendar (RENRIZA 010180, the PPF entlasten).
                    // The precondition is checked first: Start/EndDate may hold the no-schedule
                    // sentinel, which the dispatch must not read as a real window.
                    var check = await CanDispatchAsync(docEntry);
                    // When the precondition fails, its own reason key is used, or the generic
                    // blocked key when it gives none.
                    if (!check.CanDispatch)
                    {
                        rescheduleReasonKey = check.ReasonKey ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC";
                    }
                    else
                    {
                        // Positions get the new delivery date only when the caller asked for it
                        // and the delivery day really changed. A time-only change does not move
                        // them.
                        var result = await ApplyDeliveryDateAndRescheduleAsync(docEntry, dto, applyDeliveryDateToPositions && deliveryDayChanged, currentUser);
                        // A failed dispatch yields its reason key. A successful dispatch that
                        // scheduled zero positions is reported only when scheduling was just
                        // switched on; a date change with nothing to schedule leaves the key null.
                        if (!result.Scheduled)
                            rescheduleReasonKey = result.ReasonKey ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC";
                        else if (schedulingTurnedOn && result.PositionsScheduled == 0)
                            rescheduleReasonKey = "WORK_ORDERS.DISPATCH_NOTHING_TO_SCHEDULE";
                    }

                    // Dates saved, schedule not rebuilt: the header must say so.
                    if (rescheduleReasonKey != null)
                    {
                        // Logged at information level because the header save itself succeeded.
                        logger.LogInformation(
                            "Work order {DocEntry}: {Trigger} but the positions were not rescheduled ({ReasonKey})",
                            docEntry, schedulingTurnedOn ? "scheduling was switched on" : "header dates changed", rescheduleReasonKey);
                    }
                }
            }

            // The reload also brings back Documents and its parsed entries. If the reload finds
            // nothing, the tracked entity is mapped instead, and that compiles the mapping
            // expression on every call.
            var wo = await GetByKeyAsync(docEntry)
                ?? WorkOrderMapper.FromDbToDto.Compile()(dbEntity);

            // The reason key lives only on the returned DTO and is never stored.
            wo.RescheduleReasonKey = rescheduleReasonKey;

            return wo;
        }

        // A changed delivery date moves every open position onto it first; the order is then
        // dispatched again (RENRIZA 010190 Setze ERTERMIN)
        private async Task<WorkOrderDispatchResultDto> ApplyDeliveryDateAndRescheduleAsync(int docEntry, WorkOrderDto dto, bool applyDeliveryDate, string currentUser)
        {
            // Only open positions are moved, and they get the date part of the delivery date with
            // the time dropped. They are saved before DispatchAsync so the dispatch reads the new
            // dates.
            if (applyDeliveryDate && dto.DeliveryDate.HasValue)
            {
                foreach (var position in await beasContext.WorkOrdersPositions
                    .Where(p => p.DocEntry == docEntry && !p.Closed)
                    .ToListAsync())
                {
                    position.DeliveryDate = dto.DeliveryDate.Value.Date;
                }

                await beasContext.SaveChangesAsync();
            }

            return await DispatchAsync(docEntry, currentUser);
        }

        /// <summary>
        /// Quantities are checked locally first. The raw JSON is then forwarded unchanged to the
        /// legacy endpoint, and the new DocEntry is returned and announced by webhook.
        /// </summary>
        public async Task<int> CreateFromSalesOrder(JsonElement payload, CancellationToken ct = default)
        {
            ValidateQuantities(payload);

            // The raw text serves both as the request body and as the payload in log entries on
            // failure.
            var rawPayload = payload.GetRawText();
            using var content = new StringContent(rawPayload, Encoding.UTF8, "application/json");
            var response = await legacyApiClient.PostAsync("/odata4/v1/Workorder", content, ct);

            var body = await response.Content.ReadAsStringAsync(ct);

            if (!response.IsSuccessStatusCode)
            {
                // When the body has no recognised error structure, the whole body becomes the
                // message.
                var message = ExtractSapErrorMessage(body) ?? body;
                logger.LogError("Legacy /odata4/v1/Workorder POST failed. Status={Status} Body={Body} Payload={Payload}",
                    (int)response.StatusCode, body, rawPayload);

                // Business rule violations should reach the client with their message, not as 500.
                if (message.Contains("not released", StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(message);

                // Any other failure is wrapped with the HTTP status code of the legacy response.
                throw new RenrizaOperationException($"RENRIZA Error: {message}", (int)response.StatusCode);
            }

            // Two response shapes are accepted: a bare number, such as 42, is read directly, and
            // an object such as {"value":42} is read below.
            if (int.TryParse(body, out var direct))
            {
                await PublishCreatedAsync(direct);
                return direct;
            }

            // A body that is neither an integer nor valid JSON makes Parse throw a JsonException,
            // which is not caught here.
            using var doc = JsonDocument.Parse(body);
            if (doc.RootElement.TryGetProperty("value", out var v) && v.TryGetInt32(out var wrapped))
            {
                await PublishCreatedAsync(wrapped);
                return wrapped;
            }

            // Valid JSON without an integer "value" is reported as a 502 with the body and payload
            // logged.
            logger.LogWarning("Unexpected /odata4/v1/Workorder response. Body={Body} Payload={Payload}",
                body, rawPayload);
            throw new RenrizaOperationException("Unexpected WorkOrder response, expected numeric value", 502);
        }

        /// <summary>
        /// Keys are matched case-insensitively and values are trimmed, with null staying null. A
        /// requested variable that is absent simply has no key, so GetValueOrDefault returns null
        /// for it.
        /// </summary>
        private async Task<Dictionary<string, string>> ReadCompanySetupAsync(string[] variableIds)
        {
            var stored = await systemSettings.GetMapAsync(variableIds);
            var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (var entry in stored)
                values[entry.Key] = entry.Value?.Trim();

            return values;
        }

        /// <summary>
        /// Header defaults for a new order: type and priority from the setup, pre-planning switches from the order
        /// type. Carried codes are not proven to match their master list, so they are checked first and left out
        /// when they do not - a preset the user cannot type back in is worse than an empty field.
        /// No counters are consumed: the real number is taken at save.
        /// </summary>

        /// <summary>
        /// Seeding only fills what is missing and overwrites nothing.
        /// </summary>
        public async Task SeedSetupDefaultsAsync(string currentUser, CancellationToken ct = default)
        {
            // Both codes come from the company setup; an absent or over-long value skips its
            // branch entirely.
            var setup = await ReadCompanySetupAsync(new[] { "auftr_typ", "auftr_prior_id" });
            var type = setup.GetValueOrDefault("auftr_typ");
            var priorityId = setup.GetValueOrDefault("auftr_prior_id");

            // Over-long codes fit in neither master list, so there is nothing to repair there.
            if (FitsColumn(type, 20))
            {
                // The production type is seeded only when no type matches case-insensitively and
                // an open order carries exactly this code.
                await SeedIfMissingAsync(
                    () => FindProductionTypeAsync(type, ct),
                    () => CarriedByOpenWorkOrderAsync(w => w.Type == type, w => w.Type, ct),
                    carried => DesktopProductionType(carried, currentUser),
                    what: "production type", ct);
            }

            if (FitsColumn(priorityId, 20))
            {
                // The built-in desktop priority is its own evidence. It is created even when no
                // open order uses it yet, while every other priority code needs an open order
                // carrying it.
                var isDesktopBuiltIn = string.Equals(priorityId, DesktopStandardPriorityId, StringComparison.OrdinalIgnoreCase);

                await SeedIfMissingAsync(
                    () => FindPriorityAsync(priorityId, ct),
                    () => isDesktopBuiltIn
                        ? Task.FromResult<string>(priorityId)
                        : CarriedByOpenWorkOrderAsync(w => w.PriorityId == priorityId, w => w.PriorityId, ct),
                    carried => DesktopPriority(carried, isDesktopBuiltIn, currentUser),
                    what: "priority", ct);
            }
        }

        /// <summary>
        /// False for null, for empty strings and for anything longer than the limit, so a
        /// 21-character code fails a limit of 20.
        /// </summary>
        private static bool FitsColumn(string value, int maxLength) =>
            !string.IsNullOrEmpty(value) && value.Length <= maxLength;

        // Desktop tooling compares these codes case-insensitively.
        private Task<ProductionTypeDB> FindProductionTypeAsync(string code, CancellationToken ct)
        {
            // Both sides are upper-cased, so the setup value "std" finds a stored "Std" or "STD".
            var upperCode = code.ToUpper();

            return beasContext.ProductionTypes
                .AsNoTracking()
                .FirstOrDefaultAsync(t => t.Code.ToUpper() == upperCode, ct);
        }

        private Task<PriorityDB> FindPriorityAsync(string priorityId, CancellationToken ct)
        {
            var upperId = priorityId.ToUpper();

            return beasContext.Priorities
                .AsNoTracking()
                .FirstOrDefaultAsync(p => p.PriorityId.ToUpper() == upperId, ct);
        }

        // An open order carrying the code is the evidence that the code is in use.
        private Task<string> CarriedByOpenWorkOrderAsync(System.Linq.Expressions.Expression<Func<WorkOrderDB, bool>> carries, System.Linq.Expressions.Expression<Func<WorkOrderDB, string>> code, CancellationToken ct) =>
            beasContext.WorkOrders
                .AsNoTracking()
                .Where(w => !w.Closed)
                .Where(carries)
                .Select(code)
                .FirstOrDefaultAsync(ct);

        /// <summary>
        /// Returns the existing row when find succeeds. It returns null without creating anything
        /// when no open order carries the code. Otherwise it builds, adds and saves a new row.
        /// </summary>
        private async Task<T> SeedIfMissingAsync<T>(Func<Task<T>> find, Func<Task<string>> evidence, Func<string, T> build, string what, CancellationToken ct)
            where T : class
        {
            var existing = await find();
            if (existing != null)
                return existing;

            var carried = await evidence();
            if (carried == null)
                return null;

            // The evidence query matched the untrimmed column value; only the new master row gets
            // the trimmed code.
            var code = carried.Trim();
            var created = build(code);

            // The new row joins the shared context, so the save below also writes any other
            // pending tracked changes.
            beasContext.Add(created);

            try
            {
                await beasContext.SaveChangesAsync(ct);
            }
            catch (DbUpdateException ex)
            {
                // Another writer may have created the row in the meantime; its row is the
                // expected answer, not an error.
                beasContext.Entry(created).State = EntityState.Detached;

                // A concurrent row found on the second lookup is returned as the result. If there
                // is still none, a warning is logged and null is returned instead of an exception
                // being thrown.
                var concurrent = await find();
                if (concurrent == null)
                    logger.LogWarning(ex, "Could not create the {What} '{Code}' named by setup", what, code);

                return concurrent;
            }

            logger.LogInformation("Created the {What} '{Code}' named by setup but missing from its master list", what, code);

            return created;
        }

        // Defaults of a production type created from a setup code.
        private static ProductionTypeDB DesktopProductionType(string code, string currentUser)
        {
            // The new type is scheduled automatically, not locked, free of overhead costs, and may
            // be created for a locked version. The code doubles as its description.
            var now = DateTime.Now;

            return new ProductionTypeDB
            {
                Code = code,
                Description = code,

                TimeCalculate = 1,
                Locked = 0,
                OverheadCosts = 0,
                CanCreateForLockedVersion = 1,

                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
        }

        /// <summary>
        /// The new priority gets full capacity utilisation and transition time, pool factor 1, and
        /// no immediate order.
        /// </summary>
        private static PriorityDB DesktopPriority(string priorityId, bool isDesktopBuiltIn, string currentUser)
        {
            var now = DateTime.Now;

            return new PriorityDB
            {
                PriorityId = priorityId,
                Description = isDesktopBuiltIn ? "Standard" : priorityId,
                CapacityUtilizationPercent = 100m,
                TransitionTimePercent = 100m,
                PoolFactor = 1,
                ImmediateOrder = "N",

                CreatedTimestamp = now,
                CreatedUser = currentUser,
                ModifiedTimestamp = now,
                ModifiedUser = currentUser
            };
        }

        /// <summary>
        /// The header is inserted directly with a number allocated inside one transaction, and the
        /// new DocEntry is returned. Customer, branch and priority are resolved before the
        /// transaction starts, so lookup errors leave no open transaction.
        /// </summary>
        public async Task<int> CreateHeaderAsync(WorkOrderDto dto, string currentUser, CancellationToken ct = default)
        {
            ValidateForUpdate(dto);
            // There is no stored date on create, so null is passed as the previous value; the
            // returned flags are not needed here.
            PlanningWindow.ValidateIfChanged(null, dto.OrderDate, "Order date");
            PlanningWindow.ValidateIfChanged(null, dto.DeliveryDate, "Delivery date");

            // Without a customer code, the free-text name from the DTO is kept. With a code, the
            // name always comes from the business partner.
            var customerName = string.IsNullOrWhiteSpace(dto.CustomerId) ? dto.CustomerName : null;
            if (!string.IsNullOrWhiteSpace(dto.CustomerId))
            {
                customerName = await beasContext.BusinessPartners.AsNoTracking()
                    .Where(bp => bp.CardCode == dto.CustomerId)
                    .Select(bp => bp.CardName)
                    .FirstOrDefaultAsync(ct);

                // This single query checks existence and reads the name, so an unknown code throws
                // ArgumentException.
                if (customerName == null)
                    throw new ArgumentException($"Customer '{dto.CustomerId}' does not exist.");
            }

            string bplName = null;
            // An unknown branch id throws. Without a branch, both BPLId and BPLName stay null.
            if (dto.BPLId.HasValue)
            {
                bplName = await beasContext.BusinessPlaces.AsNoTracking()
                    .Where(bp => bp.BranchId == dto.BPLId.Value)
                    .Select(bp => bp.BranchName)
                    .FirstOrDefaultAsync(ct);

                if (bplName == null)
                    throw new ArgumentException($"Branch '{dto.BPLId.Value}' does not exist.");
            }

            // The FTTYP defaults come from the chosen production type.
            ProductionTypeDB fttyp = null;
            // The code must match exactly here, unlike the case-insensitive lookup used for
            // seeding. Without a match, the picture is null and the colour is 0.
            if (!string.IsNullOrEmpty(dto.Type))
            {
                fttyp = await beasContext.ProductionTypes.AsNoTracking()
                    .FirstOrDefaultAsync(t => t.Code == dto.Type, ct);
            }

            // Column FPRIORITY is 'not null', so an order needs a priority: an explicit value first,
            // then the preferred priority BEAS_SYSSETUP 'auftr_prior_id' (user ''), then the first
            // priority present. If none is found, fail explicitly.
            var priorityId = string.IsNullOrEmpty(dto.PriorityId) ? null : dto.PriorityId;

            // Example: an empty PriorityId and a setup value " Std " give "Std". If the setup row
            // is missing or blank, the alphabetically first priority id is used.
            if (priorityId == null)
            {
                var preferred = await beasContext.BeasSysSetup.AsNoTracking()
                    .Where(s => s.VariableId.Trim() == "auftr_prior_id" && s.User.Trim() == "")
                    .Select(s => s.Value)
                    .FirstOrDefaultAsync(ct);

                priorityId = preferred?.Trim();

                if (string.IsNullOrEmpty(priorityId))
                {
                    priorityId = await beasContext.Priorities.AsNoTracking()
                        .OrderBy(p => p.PriorityId)
                        .Select(p => p.PriorityId)
                        .FirstOrDefaultAsync(ct);
                }

                if (string.IsNullOrEmpty(priorityId))
                    throw new InvalidOperationException("No priority is configured; a work order requires a priority.");
            }

            // Number allocation and insert run in one serializable transaction on relational
            // providers; the InMemory provider does not support transactions.
            IDbContextTransaction tx = null;

            // With serializable isolation, a concurrent allocation that reads the same DocEntry
            // range conflicts with this transaction rather than going unnoticed.
            if (beasContext.Database.IsRelational())
            {
                tx = await beasContext.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable, ct);
            }

            try
            {
                // The next number lies above the highest number in use and never below 'workordernumber'.
                var (docEntry, orderNumber) = await AllocateWorkOrderNumberAsync(ct);

                // One timestamp is shared by the creation and modification fields, so both show
                // the same instant.
                var today = DateTime.Now;

                // The DocEntry is set explicitly from the allocation. SalesOrder takes the counter
                // value, or the DocEntry as text when no counter row exists.
                var newOrder = new WorkOrderDB
                {
                    DocEntry = docEntry,
                    SalesOrder = orderNumber,
                    OrderDate = dto.OrderDate,
                    DeliveryDate = dto.DeliveryDate,
                    StartDate = dto.StartDate,
                    EndDate = dto.EndDate,
                    CustomerId = string.IsNullOrWhiteSpace(dto.CustomerId) ? null : dto.CustomerId,
                    CustomerName = customerName,
                    // The address columns are 'Not null': empty string, not null, when the customer is unknown.
                    CustomerStreet = dto.CustomerStreet ?? "",
                    CustomerZip = dto.CustomerZip ?? "",
                    CustomerCity = dto.CustomerCity ?? "",
                    CustomerCountry = dto.CustomerCountry ?? "",
                    CustomerPhone = dto.CustomerPhone ?? "",
                    // Likewise a blank, not null.
                    CustomerShipToCode = dto.CustomerShipToCode ?? " ",
                    Type = dto.Type,
                    PriorityId = priorityId,
                    Project = dto.Project,
                    StatusId = dto.StatusId,
                    AdditionalText = dto.AdditionalText,
                    Prjuid = dto.Prjuid,
                    BPLId = dto.BPLId,
                    BPLName = bplName,
                    Closed = false,
                    Locked = dto.Locked,
                    PrintFlag = dto.PrintFlag,
                    Overhead = dto.Overhead ? 1 : 0,
                    PlanningOrder = dto.PlanningOrder ? 1 : 0,
                    TimeCalculate = dto.TimeCalculate ? 1 : 0,
                    ApsStatus = dto.ApsStatus ? 1 : 0,
                    Unvisible = dto.Unvisible ? 1 : 0,
                    // Picture and colour from the production type.
                    PicturBitmap = fttyp?.BitmapClose,
                    ColorNr = fttyp?.ColorNumber ?? 0,
                    PlannedCosts = dto.PlannedCosts,
                    PlannedHours = dto.PlannedHours,
                    ProjectUser1 = dto.ProjectUser1,
                    ProjectUser2 = dto.ProjectUser2,
                    ProjectState = dto.ProjectState,
                    ProjInfo1 = dto.ProjInfo1,
                    ProjInfo2 = dto.ProjInfo2,
                    CreateDate = today,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = today,
                    ModifiedUser = currentUser,
                    UDF1 = dto.UDF1,
                    UDF2 = dto.UDF2,
                    UDF3 = dto.UDF3,
                    UDF4 = dto.UDF4,
                    UDF5 = dto.UDF5,
                    UDF6 = dto.UDF6,
                    UDF7 = dto.UDF7,
                    UDF8 = dto.UDF8,
                    UDF9 = dto.UDF9,
                    UDF10 = dto.UDF10,
                    UDF11 = dto.UDF11,
                    UDF12 = dto.UDF12,
                    UDF13 = dto.UDF13,
                    UDF14 = dto.UDF14,
                    UDF15 = dto.UDF15,
                };

                // A single save writes the header and the advanced counter together.
                beasContext.WorkOrders.Add(newOrder);
                await beasContext.SaveChangesAsync(ct);
                if (tx != null)
                    await tx.CommitAsync(ct);

                // The event is sent only after commit. If publishing throws, the order stays
                // created but the exception reaches the caller.
                await PublishCreatedAsync(docEntry);

                return docEntry;
            }
            finally
            {
                // Disposing an uncommitted transaction rolls it back, so an exception before
                // commit undoes both the number allocation and the insert.
                if (tx != null)
                    await tx.DisposeAsync();
            }
        }

        // Header validations that hold for saves and creates
        private static void ValidateForUpdate(WorkOrderDto dto)
        {
            // The check applies only when both dates are present; either one missing passes.
            if (dto.StartDate.HasValue && dto.EndDate.HasValue && dto.EndDate.Value < dto.StartDate.Value)
                throw new ArgumentException("End date must not be earlier than the start date.");
        }

        // Largest integer a JSON number carries without loss of precision (2^53 - 1).
        private static readonly decimal MaxSafeQuantity = 9007199254740991m;

        /// <summary>
        /// Returns silently when the payload is not an object or has no WorkorderPos array.
        /// Positions that are not objects, or whose Quantity is missing or null, are skipped. For
        /// example, 0 fails as not positive, "5" fails as not a number, and 1e30 fails as too large
        /// because it does not fit in a decimal.
        /// </summary>
        private static void ValidateQuantities(JsonElement payload)
        {
            if (payload.ValueKind != JsonValueKind.Object
                || !payload.TryGetProperty("WorkorderPos", out var positions)
                || positions.ValueKind != JsonValueKind.Array)
                return;

            foreach (var position in positions.EnumerateArray())
            {
                if (position.ValueKind != JsonValueKind.Object
                    || !position.TryGetProperty("Quantity", out var quantity)
                    || quantity.ValueKind is JsonValueKind.Null or JsonValueKind.Undefined)
                    continue;

                if (quantity.ValueKind != JsonValueKind.Number)
                    throw new ArgumentException("Quantity must be a number.");

                if (!quantity.TryGetDecimal(out var value))
                    throw new ArgumentException("Quantity is too large.");

                if (value <= 0)
                    throw new ArgumentException("Quantity must be greater than zero.");

                // Values that fit a decimal but exceed the safe JSON integer are rejected as well,
                // for example 1e20.
                if (value > MaxSafeQuantity)
                    throw new ArgumentException("Quantity is too large.");
            }
        }

        /// <summary>
        /// Copies the header and all its positions, materials, routings, tools and parameters into
        /// a new order. It renumbers lines, resets progress and dates, and dispatches the copy when
        /// it is scheduled automatically.
        /// </summary>
        public async Task<int> CopyAsync(int sourceDocEntry, string currentUser, CancellationToken ct = default)
        {
            var header = await beasContext.WorkOrders
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.DocEntry == sourceDocEntry, ct)
                ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{sourceDocEntry}' not found.");

            // Only the company-wide row (user '') is read for the line step.
            var stepSetting = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == "auftr_pos_schritt" && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            var step = int.TryParse(stepSetting?.Trim(), out var parsedStep) && parsedStep > 0 ? parsedStep : 10;

            // Closed positions are copied too. Every source row is read without tracking, so each
            // instance can be re-added below as a new row once its keys change.
            var positions = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == sourceDocEntry)
                .OrderBy(x => x.LineNumber)
                .ToListAsync(ct);

            var materials = await beasContext.WorkOrderMaterials.AsNoTracking()
                .Where(x => x.DocEntry == sourceDocEntry)
                .ToListAsync(ct);

            var routings = await beasContext.WorkOrderRoutings.AsNoTracking()
                .Where(x => x.DocEntry == sourceDocEntry)
                .ToListAsync(ct);

            var tools = await beasContext.WorkOrderRoutingTools.AsNoTracking()
                .Where(x => x.DocEntry == sourceDocEntry)
                .ToListAsync(ct);

            var parameters = await beasContext.WorkOrderPositionParameters.AsNoTracking()
                .Where(x => x.DocEntry == sourceDocEntry)
                .ToListAsync(ct);

            // The transaction starts only after the source reads, so those reads are not part of
            // it.
            IDbContextTransaction tx = null;

            if (beasContext.Database.IsRelational())
            {
                tx = await beasContext.Database.BeginTransactionAsync(System.Data.IsolationLevel.Serializable, ct);
            }

            try
            {
                var (newDocEntry, orderNumber) = await AllocateWorkOrderNumberAsync(ct);
                var now = DateTime.Now;
                var openedOn = DateTime.Today;

                // Positions, operations and components follow the same rule as a new entry: open, zero output, relevant today.
                header.DocEntry = newDocEntry;
                // The untracked source header is reused as the new row, so every field not reset
                // below, including customer, priority, type and TimeCalculate, carries over.
                header.SalesOrder = orderNumber;
                header.Closed = false;
                header.ClosedDate = null;

                // Relevant today, at both levels (RENRIZA: obere und untere Periode gehen auf das heutige Datum).
                header.OrderDate = openedOn;
                // A null start or end on the source header is also replaced by today here, unlike
                // the position dates below.
                header.StartDate = openedOn;
                header.EndDate = openedOn;

                // Print state and the receipt and worktime counters start from zero, as for a new
                // order.
                header.PrintFlag = "N";
                header.ApsStatus = 0;
                header.ReceiptCount = 0;
                header.Worktime = 0;

                header.CreateDate = now;
                header.CreatedUser = currentUser;
                header.ModifiedTimestamp = now;
                header.ModifiedUser = currentUser;

                // Adding the untracked instance under its new key makes EF insert it as a new row.
                beasContext.WorkOrders.Add(header);

                // Parents must come before their children so that every parent already has its new
                // number when the map below is read.
                var orderedPositions = OrderPositionsForCopy(positions);

                // Line numbers move to the 10-step grid. Without the re-stamp all copies keep their source line
                // numbers and collapse into one group once the parents are re-pointed below.
                var lineMap = new Dictionary<int, int>();
                var nextLine = 0;
                foreach (var position in orderedPositions)
                    lineMap[position.LineNumber] = nextLine += step;

                foreach (var position in orderedPositions)
                {
                    var newLineNumber = lineMap[position.LineNumber];

                    position.DocEntry = newDocEntry;
                    position.LineNumber = newLineNumber;

                    // Only a positive parent present in the map is re-pointed. A null or 0 parent
                    // stays as it is, and a parent line missing from the source keeps its old
                    // number.
                    if (position.ParentLineNumber is int parent && parent > 0 && lineMap.TryGetValue(parent, out var newParent))
                        position.ParentLineNumber = newParent;

                    position.Closed = false;
                    position.ClosedDate = null;
                    position.ClosedUser = null;

                    // RENRIZA: QTYABL, MANABLMTG und COMPLETE raus
                    position.QuantityMade = 0;
                    position.ManualFinishedQty = 0;
                    position.Complete = 0;

                    // RENRIZA: PRECALCID immer raus - die Vorkalkulation kopiert die App nicht
                    position.PrecalculationId = 0;

                    // RENRIZA: PRINTFLAG, DDRUCKEN, ERTERMIN, DSTART, DSTART1, DSTART2 und SWZTSTR eigens
                    // hinschreiben; BAARCODE je Position neu.
                    position.PrintFlag = "N";
                    position.PrintDate = null;

                    // The delivery date is always set to today. The other dates become today only
                    // when they were set, and a null stays null.
                    position.DeliveryDate = openedOn;
                    position.StartDate = position.StartDate == null ? (DateTime?)null : openedOn;
                    position.EndDate = position.EndDate == null ? (DateTime?)null : openedOn;
                    position.StartStructureDate = position.StartStructureDate == null ? (DateTime?)null : openedOn;
                    position.StartDatePlanned = position.StartDatePlanned == null ? (DateTime?)null : openedOn;

                    // The barcode is rebuilt from the new entry and line so that it does not
                    // repeat the source's.
                    position.Barcode = WorkOrderBarcode.For(newDocEntry, newLineNumber);

                    position.CreatedTimestamp = now;
                    position.CreatedUser = currentUser;
                    position.ModifiedTimestamp = now;
                    position.ModifiedUser = currentUser;

                    beasContext.WorkOrdersPositions.Add(position);
                }

                // CBARCODE: ein gemeinsamer Zaehler je Positionstyp, die Quelltabelle wird nicht gefragt.
                var nextMaterialNumber = await WorkOrderLineBarcode.NextMaterialAsync(beasContext);

                foreach (var material in materials)
                {
                    if (!lineMap.TryGetValue(material.LineNumber, out var newLineNumber))
                        continue;   // orphan within the source: not part of the copy

                    material.DocEntry = newDocEntry;
                    material.LineNumber = newLineNumber;
                    material.Closed = false;
                    // Skipped orphans do not consume a number, so the copied materials get
                    // consecutive numbers.
                    material.Number = nextMaterialNumber++;
                    // Provision is reset and no quantity counts as booked on the copy.
                    material.Provided = "N";
                    material.BookedQuantity = 0;
                    material.CreatedTimestamp = now;
                    material.CreatedUser = currentUser;
                    material.ModifiedTimestamp = now;
                    material.ModifiedUser = currentUser;

                    beasContext.WorkOrderMaterials.Add(material);
                }

                // RBARCODE, same single counter rule as for materials.
                var nextRoutingNumber = await WorkOrderLineBarcode.NextRoutingAsync(beasContext);

                // Routings whose line is not in the copy are dropped like orphan materials, and
                // the remaining ones get consecutive numbers from the routing counter.
                foreach (var routing in routings)
                {
                    if (!lineMap.TryGetValue(routing.LineNumber, out var newLineNumber))
                        continue;

                    routing.DocEntry = newDocEntry;
                    routing.LineNumber = newLineNumber;
                    routing.Closed = false;
                    routing.Number = nextRoutingNumber++;
                    // Receipts of the source operation are not carried over.
                    routing.ReceiptCount = 0;
                    routing.CreatedTimestamp = now;
                    routing.CreatedUser = currentUser;
                    routing.ModifiedTimestamp = now;
                    routing.ModifiedUser = currentUser;

                    beasContext.WorkOrderRoutings.Add(routing);
                }

                // Tools change only their document entry and line; all other fields, timestamps
                // included, stay as in the source.
                foreach (var tool in tools)
                {
                    if (!lineMap.TryGetValue(tool.LineNumber, out var newLineNumber))
                        continue;

                    tool.DocEntry = newDocEntry;
                    tool.LineNumber = newLineNumber;

                    beasContext.WorkOrderRoutingTools.Add(tool);
                }

                // Parameters follow their position to its new line number and get fresh creation
                // and modification stamps.
                foreach (var parameter in parameters)
                {
                    if (!lineMap.TryGetValue(parameter.LineNumber, out var newLineNumber))
                        continue;

                    parameter.DocEntry = newDocEntry;
                    parameter.LineNumber = newLineNumber;
                    parameter.CreatedTimestamp = now;
                    parameter.CreatedUser = currentUser;
                    parameter.ModifiedTimestamp = now;
                    parameter.ModifiedUser = currentUser;

                    beasContext.WorkOrderPositionParameters.Add(parameter);
                }

                // One save writes the header, every child row and the advanced order counter
                // together.
                await beasContext.SaveChangesAsync(ct);

                if (tx != null)
                    await tx.CommitAsync(ct);

                await PublishCreatedAsync(newDocEntry);

                // A copy that is scheduled automatically is dispatched right away.
                if (header.TimeCalculate == 1)
                {
                    // Dispatch runs after commit, so a copy that cannot be scheduled remains saved
                    // and the outcome is only logged. An exception thrown by the dispatch still
                    // reaches the caller.
                    var result = await DispatchAsync(newDocEntry, currentUser, ct);
                    if (!result.Scheduled)
                        logger.LogInformation(
                            "Work order {DocEntry} copied from {SourceDocEntry} but not scheduled ({ReasonKey})",
                            newDocEntry, sourceDocEntry, result.ReasonKey);
                }

                return newDocEntry;
            }
            finally
            {
                if (tx != null)
                    await tx.DisposeAsync();
            }
        }

        // RENRIZA copies positions in PARENTPOS order and re-points PARENTPOS to copied parents. The copy keeps that order and
        // walks the tree explicitly, so parents are guaranteed to arrive before their children.
        private static List<WorkOrderPositionDB> OrderPositionsForCopy(List<WorkOrderPositionDB> positions)
        {
            // Groups positions by parent line number, with a null parent counting as 0. Each
            // bucket keeps the incoming order, which is ascending line number in CopyAsync.
            var childrenOf = new Dictionary<int, List<WorkOrderPositionDB>>();
            foreach (var position in positions)
            {
                var parent = position.ParentLineNumber.GetValueOrDefault();
                // A position naming itself as parent would otherwise be reachable only from
                // itself.
                if (parent == position.LineNumber)
                    parent = 0;   // self-reference is treated like an orphan

                if (!childrenOf.TryGetValue(parent, out var children))
                    childrenOf[parent] = children = new List<WorkOrderPositionDB>();

                children.Add(position);
            }

            var ordered = new List<WorkOrderPositionDB>();
            var visited = new HashSet<int>();

            void Walk(WorkOrderPositionDB position)
            {
                // A line number already visited is skipped, so each position appears at most once
                // even inside a cycle.
                if (!visited.Add(position.LineNumber))
                    return;   // cycle cut: copy the node once

                ordered.Add(position);

                if (childrenOf.TryGetValue(position.LineNumber, out var children))
                    foreach (var child in children)
                        Walk(child);
            }

            // Roots are walked depth-first, each parent before its children. Example: 10 (root),
            // 20 (parent 30) and 30 (parent 10) come out as 10, 30, 20.
            foreach (var root in childrenOf.TryGetValue(0, out var roots) ? roots : new List<WorkOrderPositionDB>())
                Walk(root);

            // The second pass picks up positions no root reaches. For 40 with parent 50 and 50
            // with parent 40, walking 40 adds 40 and then its child 50, and the return to 40 is
            // cut.
            foreach (var position in positions)   // orphans and cycles unreachable from a root
                Walk(position);

            return ordered;
        }

        /// <summary>
        /// Returns the next DocEntry and the order number shown to users. It runs within the
        /// caller's transaction and changes the tracked counter row without saving it.
        /// </summary>
        private async Task<(int DocEntry, string OrderNumber)> AllocateWorkOrderNumberAsync(CancellationToken ct)
        {
            var numberSetting = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim() == WorkOrderNumberSetupKey && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            // A missing or unparsable floor counts as 0, which leaves the floor without effect.
            var woNumberFloor = int.TryParse(numberSetting?.Trim(), out var parsed) ? parsed : 0;

            // Only entries at or above the floor count. With floor 1000 and existing entries 5 to
            // 120, the result is 1000; with 1000 to 1005 present, it is 1006.
            var highestInUse = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(w => w.DocEntry >= woNumberFloor)   // a number below the floor was never handed out
                .MaxAsync(w => (int?)w.DocEntry, ct) ?? 0;

            var docEntry = Math.Max(highestInUse + 1, woNumberFloor);

            // 'auftr_stand' (user '') is the next document number the desktop applications offer.
            // Without the row the order number follows the document entry; only a present row is advanced here.
            var standSetting = await beasContext.BeasSysSetup
                .FirstOrDefaultAsync(s => s.VariableId.Trim() == "auftr_stand" && s.User.Trim() == "", ct);

            if (standSetting == null)
            {
                return (docEntry, docEntry.ToString());
            }

            // An unparsable or empty value counts as 0 and yields "1". The stored value " 41 "
            // yields 42.
            var nextNumber = (long.TryParse(standSetting.Value?.Trim(), out var parsedNumber) ? parsedNumber : 0) + 1;
            standSetting.Value = nextNumber.ToString();

            return (docEntry, nextNumber.ToString());
        }

        /// <summary>
        /// Returns the close verdict together with the open position lines. It throws when the
        /// order does not exist.
        /// </summary>
        public async Task<WorkOrderCloseCheckDto> CanCloseAsync(int docEntry, CancellationToken ct = default)
        {
            // Projecting to bool? separates a missing order (null) from an open one (false).
            var alreadyClosed = await beasContext.WorkOrders
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => (bool?)x.Closed)
                .FirstOrDefaultAsync(ct);

            if (alreadyClosed == null)
                throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");

            var closed = alreadyClosed.Value;

            // Open lines are collected before any gate, so the result carries them whatever the
            // verdict is.
            var result = new WorkOrderCloseCheckDto
            {
                OpenLineNumbers = await beasContext.WorkOrdersPositions
                    .AsNoTracking()
                    .Where(x => x.DocEntry == docEntry && !x.Closed)
                    .OrderBy(x => x.LineNumber)
                    .Select(x => x.LineNumber)
                    .ToListAsync(ct)
            };

            if (closed)
            {
                result.CanClose = false;
                result.Blocker = WorkOrderCloseBlocker.AlreadyClosed;
                result.ReasonKey = "WORK_ORDERS.CLOSE_BLOCKED_ALREADY_CLOSED";
                return result;
            }

            // Any transfer request line linked to this order counts, whatever its state.
            var hasTransferRequests = await beasContext.TransferRequestLines
                .AsNoTracking()
                .AnyAsync(x => x.WoId == docEntry, ct);

            if (hasTransferRequests)
            {
                // With transfer requests still raised, the dialog asks before it closes.
                // No cascade, no setting: the user decides per close.
                result.CanClose = true;
                result.RequiresConfirmation = true;
                result.Blocker = WorkOrderCloseBlocker.HasTransferRequests;
                result.ReasonKey = "WORK_ORDERS.CLOSE_CONFIRM_TRANSFER_REQUESTS";
                return result;
            }

            // No other gate: open positions are closed together with the header.
            result.CanClose = true;
            // With no blocker, the order can be closed without asking.
            result.Blocker = WorkOrderCloseBlocker.None;
            return result;
        }

        /// <summary>
        /// Closes open positions, their materials and routings, converts planned reservations to
        /// actual ones, logs each closed line, and closes the header in one transaction. The
        /// refreshed order is returned.
        /// </summary>
        public async Task<WorkOrderDto> CloseAsync(int docEntry, string currentUser, bool force = false, CancellationToken ct = default)
        {
            var check = await CanCloseAsync(docEntry, ct);

            // The reason key serves as the exception message, so the client receives a
            // translatable key.
            if (!check.CanClose)
                throw new InvalidOperationException(check.ReasonKey ?? $"WorkOrder {docEntry} cannot be closed ({check.Blocker}).");

            // force overrides only the confirmation case; an already closed order still throws
            // above.
            if (check.RequiresConfirmation && !force)
                throw new InvalidOperationException(check.ReasonKey ?? $"WorkOrder {docEntry} needs confirmation before it can be closed.");

            IDbContextTransaction tx = null;

            if (beasContext.Database.IsRelational())
            {
                // This transaction uses the default isolation level, unlike the serializable one
                // used for number allocation.
                tx = await beasContext.Database.BeginTransactionAsync(ct);
            }

            try
            {
                var now = DateTime.Now;

                // The open positions are closed first.
                if (check.OpenLineNumbers.Count > 0)
                {
                    // These line numbers were collected by CanCloseAsync before the transaction
                    // began.
                    var open = check.OpenLineNumbers;

                    // ExecuteUpdateAsync writes directly to the database and bypasses the change
                    // tracker. Materials and routings below only get the Closed flag, without a
                    // date or user.
                    await beasContext.WorkOrdersPositions
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(s => s
                            .SetProperty(x => x.Closed, true)
                            .SetProperty(x => x.ClosedDate, now)
                            .SetProperty(x => x.ClosedUser, currentUser), ct);

                    await beasContext.WorkOrderMaterials
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(s => s
                            .SetProperty(x => x.Closed, true), ct);

                    await beasContext.WorkOrderRoutings
                        .Where(x => x.DocEntry == docEntry && open.Contains(x.LineNumber))
                        .ExecuteUpdateAsync(s => s
                            .SetProperty(x => x.Closed, true), ct);

                    // RENRIZA RESDLOG: the planned reservations (type P) of the closed lines become type A.
                    await beasContext.Reservations
                        .Where(x => x.ReservationType == "P" && x.LinkType == "wo" && x.LinkDocEntry == docEntry
                            && x.LinkLineNum != null && open.Contains(x.LinkLineNum.Value))
                        .ExecuteUpdateAsync(s => s
                            .SetProperty(x => x.ReservationType, "A"), ct);

                    // One change-log entry per closed line, written before the header update and
                    // the commit.
                    await changeLog.WriteInfoRangeAsync([.. open.Select(lineNumber =>
                        WorkOrderPositionChangeLog.Closed(docEntry, lineNumber, currentUser, ChangeLogOrigin))], ct);
                }

                // The header is closed (RENRIZA 071100).
                await beasContext.WorkOrders
                    .Where(x => x.DocEntry == docEntry)
                    .ExecuteUpdateAsync(s => s
                        .SetProperty(x => x.Closed, true)
                        .SetProperty(x => x.ClosedDate, now), ct);

                if (tx != null)
                    await tx.CommitAsync(ct);

                // The event goes out only after commit.
                var entityId = docEntry.ToString();
                await webhookPublisher.PublishAsync(
                    "workorders.closed",
                    entityId,
                    new WebhookEventData(ChangeLogOrigin, "closed", entityId));

                // The order is read again so the returned DTO reflects the closed state, including
                // its documents.
                var workOrder = await GetByKeyAsync(docEntry);

                return workOrder ?? throw new KeyNotFoundException($"WorkOrder with DocEntry '{docEntry}' not found.");
            }
            finally
            {
                if (tx != null)
                    await tx.DisposeAsync();
            }
        }

        /// <summary>
        /// Shared by CreateFromSalesOrder, CreateHeaderAsync and CopyAsync, and always called after
        /// the order exists.
        /// </summary>
        private async Task PublishCreatedAsync(int docEntry)
        {
            var entityId = docEntry.ToString();

            await webhookPublisher.PublishAsync(
                "workorders.created",
                entityId,
                new WebhookEventData(ChangeLogOrigin, "created", entityId));
        }

        /// <summary>
        /// Reads either {"error":{"message":"…"}} or {"error":{"message":{"value":"…"}}}. Any other
        /// shape returns null, and invalid JSON is logged at debug level before null is returned.
        /// </summary>
        private string ExtractSapErrorMessage(string body)
        {
            if (string.IsNullOrWhiteSpace(body))
                return null;

            try
            {
                using var doc = JsonDocument.Parse(body);

                if (!doc.RootElement.TryGetProperty("error", out var error))
                    return null;

                if (!error.TryGetProperty("message", out var msg))
                    return null;

                if (msg.ValueKind == JsonValueKind.String)
                    return msg.GetString();

                if (msg.ValueKind == JsonValueKind.Object && msg.TryGetProperty("value", out var value))
                    return value.GetString();
            }
            catch (JsonException ex)
            {
                logger.LogDebug(ex, "Failed to parse SAP error response body");
            }

            return null;
        }

        /// <summary>
        /// Only reads and changes nothing.
        /// </summary>
        public async Task<WorkOrderNextNumberDto> GetNextDocumentNumberAsync(CancellationToken ct = default)
        {
            // The number CreateHeaderAsync would allocate, without allocating it: the highest number
            // already used is covered too, so a stale or wrong counter cannot wind the numbering back.
            var highestInUse = await beasContext.WorkOrders
                .AsNoTracking()
                .Select(w => (int?)w.DocEntry)
                .MaxAsync(ct) ?? 0;

            var current = await ReadNumberSetupAsync(ct);

            return new WorkOrderNextNumberDto
            {
                Current = current,
                HighestInUse = highestInUse,
                Suggested = Math.Max(highestInUse + 1, current)
            };
        }

        /// <summary>
        /// Stores a new floor for document numbers and returns the recomputed view. Zero or
        /// negative values throw before any query runs.
        /// </summary>
        public async Task<WorkOrderNextNumberDto> SetNextDocumentNumberAsync(int number, CancellationToken ct = default)
        {
            if (number <= 0)
                throw new ArgumentException("The next document number must be greater than zero.", nameof(number));

            // The floor for new document numbers (workordernumber).
            const string variableId = WorkOrderNumberSetupKey;

            var setting = await beasContext.BeasSysSetup.FirstOrDefaultAsync(
                x => x.VariableId.Trim().ToLower() == variableId && x.User.Trim() == "", ct);

            // A missing row is created company-wide (user '') under the lower-case key so that
            // later lookups find it.
            if (setting == null)
            {
                beasContext.BeasSysSetup.Add(new BeasSysSetupDB
                {
                    User = "",
                    VariableId = variableId,
                    Value = number.ToString(CultureInfo.InvariantCulture)
                });
            }
            else
            {
                setting.Value = number.ToString(CultureInfo.InvariantCulture);
            }

            await beasContext.SaveChangesAsync(ct);
            logger.LogInformation("Next work order document number set to {Number}.", number);

            // Setting a floor below numbers already in use does not lower the suggestion. With
            // number 500 and highest 1005, the suggestion is still 1006.
            return await GetNextDocumentNumberAsync(ct);
        }

        /// <summary>
        /// Three bulk deletes run directly against the database without their own transaction; the
        /// header and its dates are left unchanged.
        /// </summary>
        public async Task RemovePlanForBlockedOrderAsync(int docEntry, CancellationToken ct = default)
        {
            await beasContext.ResourceAllocations.Where(r => r.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlannings.Where(p => p.DocEntry == docEntry).ExecuteDeleteAsync(ct);
            await beasContext.WorkOrderPlanningLinks.Where(l => l.DocEntry == docEntry).ExecuteDeleteAsync(ct);

            logger.LogInformation("Work order {DocEntry} blocked: time reservations and planning rows deleted, schedule left as is.", docEntry);
        }

        /// <summary>
        /// A missing or non-integer value gives 0. Parsing uses the invariant culture, so the
        /// server locale does not affect it.
        /// </summary>
        private async Task<int> ReadNumberSetupAsync(CancellationToken ct)
        {
            // Stale or wrong counter cannot wind the numbering back (RENRIZA NUMBER >= WORKORDERNUMBER).
            var numberSetting = await beasContext.BeasSysSetup
                .AsNoTracking()
                .Where(s => s.VariableId.Trim().ToLower() == WorkOrderNumberSetupKey && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            return int.TryParse(numberSetting?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed)
                ? parsed
                : 0;
        }
    }
}
