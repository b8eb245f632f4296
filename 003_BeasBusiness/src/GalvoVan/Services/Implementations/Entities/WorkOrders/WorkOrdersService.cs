/*
 * Reads, updates and creates work orders and supplies the defaults and setup master data that
 * creating one needs. Get projects the table into DTOs, and GetByKeyAsync adds the parsed
 * Documents list. UpdateAsync writes the header from a DTO, saves it, then reacts to changes
 * against the stored values: scheduling switched off, a new lock, or changed dates or scheduling
 * switched on, which may reschedule through CanDispatchAsync and DispatchAsync.
 * CreateFromSalesOrder forwards a JSON payload to the legacy API and publishes the returned entry.
 * SeedSetupDefaultsAsync and GetCreateDefaultsAsync resolve the production type and priority named
 * by company setup variables.
 */
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Reservation;
using BeasBusiness.Models.ResourceGroup;
using BeasBusiness.Models.TransferRequest;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanning;
using BeasBusiness.Models.WorkOrder.WorkOrderPlanningLink;
using BeasBusiness.Models.WorkOrder.WorkOrderPool;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionParameter;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using Microsoft.Extensions.Logging;
using System.Globalization;
using Microsoft.EntityFrameworkCore.Storage;

using BeasBusiness.Data;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Priority;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.LegacyApi;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Models.WorkOrder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using System.Net.Http.Json;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Text;
using System.Text.Json;
using static BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMapper;
using Microsoft.AspNetCore.Http;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrdersService : IWorkOrdersRepository
{
    /// <summary>
    /// Untracked and still composable, so callers such as GetByKeyAsync add filters that run in the
    /// database before the mapper's projection is materialised.
    /// </summary>
    public IQueryable<WorkOrderDto> Get() => beasContext.WorkOrders.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderMapper.FromDbToDto);
    private const string DesktopStandardPriorityId = "Std";

    private readonly BeasDbContext beasContext;
    private readonly ILegacyApiClient legacyApiClient;
    private readonly ILogger<WorkOrdersService> logger;
    private readonly IWebhookEventPublisher webhookPublisher;
    private readonly IChangeLogRepository changeLog;
    private readonly ISystemSettingsRepository systemSettings;
    private readonly ILegacyApiFollowUps followUps;

    private const string ChangeLogOrigin = "WorkOrders";
    private const string CapacityPlanningSetupKey = "modul_kapa";
    private const string WorkOrderNumberSetupKey = "workordernumber";
    private const string RetroChargeSetupKey = "retro_charge";
    private const short CalculationMaterialLine = 50;

    public WorkOrdersService(
        BeasDbContext beasContext,
        ILegacyApiClient legacyApiClient,
        ILogger<WorkOrdersService> logger,
        IWebhookEventPublisher webhookPublisher,
        IChangeLogRepository changeLog,
        ISystemSettingsRepository systemSettings,
        ILegacyApiFollowUps followUps = null)
    {
        this.beasContext = beasContext;
        this.legacyApiClient = legacyApiClient;
        this.logger = logger;
        this.webhookPublisher = webhookPublisher;
        this.changeLog = changeLog;
        this.systemSettings = systemSettings;
        this.followUps = followUps;
    }

    public async Task<WorkOrderDto> GetByKeyAsync(int docEntry)
    {
        // A null here means no row has this key, and the Documents query is skipped.
        var dto = await Get().FirstOrDefaultAsync(x => x.DocEntry == docEntry);
        if (dto == null) return null;

        // Documents is read in a second query and its raw text is parsed into DocumentEntries, so
        // the DTO carries both the stored string and its parsed form.
        var documents = await beasContext.WorkOrders
            .AsNoTracking()
            .Where(x => x.DocEntry == docEntry)
            .Select(x => x.Documents)
            .FirstOrDefaultAsync();
        dto.Documents = documents;
        dto.DocumentEntries = Mappings.Entities.WorkOrder.WorkOrderDocumentsCodec.Parse(dto.Documents);
        return dto;
    }

    public async Task<WorkOrderDto> UpdateAsync(int docEntry, WorkOrderDto dto, string currentUser,
        bool applyDeliveryDateToPositions = false)
    {
        // Loaded with tracking, so the assignments below are written by the SaveChangesAsync
        // further down.
        var dbEntity = await beasContext.WorkOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry);
        if (dbEntity == null)
            throw new EntityNotFoundException("WORK_ORDER", docEntry);

        // Runs before any field is written, so a DTO it rejects leaves the tracked entity
        // unchanged.
        ValidateForUpdate(dto);

        // A changed order date or delivery date is checked against the planning window.
        var changed = PlanningWindow.ValidateIfChanged(dbEntity.OrderDate, dto.OrderDate, "Order date");
        var deliveryDayChanged = PlanningWindow.ValidateIfChanged(dbEntity.DeliveryDate, dto.DeliveryDate,
            "Delivery date");

        // Compares start and end while dbEntity still holds the stored values; after the
        // assignments further down every comparison would be equal.
        var datesChanged = changed
                           || deliveryDayChanged
                           || dbEntity.StartDate != dto.StartDate
                           || dbEntity.EndDate != dto.EndDate;

        // Stays null when no reschedule was attempted or it succeeded; otherwise holds a
        // translation key that is returned on the saved DTO.
        string rescheduleReasonKey = null;

        dbEntity.SalesOrder = dto.SalesOrder;
        dbEntity.OrderDate = dto.OrderDate;

        // A blank or whitespace id clears both id and name. Otherwise the id must exist, and the
        // name always comes from the business partner, never from dto.CustomerName.
        if (string.IsNullOrWhiteSpace(dto.CustomerId))
        {
            dbEntity.CustomerId = null;
            dbEntity.CustomerName = null;
        }
        else
        {
            // Existence and name are read in separate queries; a missing partner throws
            // ArgumentException before anything is saved.
            var customerExists = await beasContext.BusinessPartners
                .AsNoTracking()
                .AnyAsync(bp => bp.CardCode == dto.CustomerId);

            if (!customerExists)
                throw new ArgumentException($"Customer '{dto.CustomerId}' does not exist.");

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

        // Null and false both store 0, so a client that omits these flags clears them.
        dbEntity.Overhead = dto.Overhead == true ? 1 : 0;
        dbEntity.PlanningOrder = dto.PlanningOrder == true ? 1 : 0;
        // The stored lock state is kept before overwriting so that only a transition from unlocked
        // to locked removes the plan after the save.
        var wasBlocked = dbEntity.Locked;
        dbEntity.Locked = dto.Locked;
        dbEntity.PrintFlag = dto.PrintFlag;
        dbEntity.ApsStatus = dto.ApsStatus == true ? 1 : 0;
        dbEntity.Unvisible = dto.Unvisible == true ? 1 : 0;

        // The stored flag decides whether scheduling was switched off, which removes the order
        // from capacity planning, or switched on, which triggers a reschedule.
        var wasScheduledAutomatically = dbEntity.TimeCalculate == 1;
        dbEntity.TimeCalculate = dto.TimeCalculate == true ? 1 : 0;
        dbEntity.PlannedCosts = dto.PlannedCosts;
        dbEntity.PlannedHours = dto.PlannedHours;
        dbEntity.Prjuid = dto.Prjuid;
        // A null list leaves the stored Documents text untouched; any non-null list, even an empty
        // one, replaces it.
        if (dto.DocumentEntries != null)
            dbEntity.Documents = Mappings.Entities.WorkOrder.WorkOrderDocumentsCodec.Serialize(dto.DocumentEntries);

        // Same pattern as the customer: null clears id and name, and an unknown branch throws
        // ArgumentException.
        if (dto.BPLId == null)
        {
            dbEntity.BPLId = null;
            dbEntity.BPLName = null;
        }
        else
        {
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

        // Local server time, not UTC.
        dbEntity.ModifiedTimestamp = DateTime.Now;
        dbEntity.ModifiedUser = currentUser;
        // The header is saved before the follow-up steps, so they read the new values, and a
        // failure in any of them leaves the header change already stored.
        await beasContext.SaveChangesAsync();

        if (wasScheduledAutomatically && !dto.TimeCalculate)
        {
            // Scheduling was switched off: the order leaves capacity planning.
            await RemoveFromCapacityPlanningAsync(docEntry);
        }

        // A newly locked order loses its plan.
        if (!wasBlocked && dto.Locked)
            await RemovePlanForBlockedOrderAsync(docEntry);

        // Either trigger on an order that is automatically scheduled causes a
        // re-dispatch, so the positions follow the new state.
        var schedulingTurnedOn = !wasScheduledAutomatically && dto.TimeCalculate;
        // Rescheduling needs the order to end up automatically scheduled. Example: stored flag 0,
        // DTO true and no date change makes schedulingTurnedOn true and dispatches; stored 1, DTO
        // true and unchanged dates do nothing and leave the reason key null.
        if ((datesChanged || schedulingTurnedOn) && dto.TimeCalculate)
        {
            if (!wasScheduledAutomatically || dto.TimeCalculate)
            {
                // The reschedule is skipped, with its reason recorded, unless
                // dispatching is allowed. Checking before the delivery date is
                // propagated keeps a blocked order from getting new position dates
                // that nothing dispatches.
                var check = await CanDispatchAsync(docEntry);
                // When the check gives no key of its own, the generic blocked key is used so that
                // the caller still learns why nothing moved.
                if (!check.CanDispatch)
                    rescheduleReasonKey = check.ReasonKey
                                          ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC";
                else
                {
                    // Delivery dates are pushed to positions only when the caller asked for it and
                    // the header delivery date actually differs from the stored one.
                    var dispatched = await ApplyDeliveryDateAndRescheduleAsync(docEntry, dto,
                        applyDeliveryDateToPositions && deliveryDayChanged, currentUser);
                    // Zero scheduled positions is reported only when scheduling was just switched
                    // on; after a plain date change it leaves the key null.
                    if (!dispatched.Scheduled)
                        rescheduleReasonKey = dispatched.ReasonKey
                                              ?? "WORK_ORDERS.DISPATCH_BLOCKED_GENERIC";
                    else if (schedulingTurnedOn && dispatched.PositionsScheduled == 0)
                        // Scheduling was switched on, but no position was scheduled.
                        rescheduleReasonKey = "WORK_ORDERS.DISPATCH_NOTHING_TO_SCHEDULE";
                }

                // Only skipped or empty reschedules are logged, naming which trigger fired.
                if (rescheduleReasonKey != null)
                    logger.LogInformation(
                        "Work order {DocEntry}: {Trigger} but the positions were not rescheduled ({ReasonKey})",
                        docEntry, schedulingTurnedOn ? "scheduling was switched on" : "header dates changed",
                        rescheduleReasonKey);
            }
        }

        // Re-reading returns the state after every follow-up step, including Documents; if the row
        // cannot be found, the tracked entity is mapped directly with the cached compiled mapper.
        var saved = await GetByKeyAsync(docEntry) ??
                   ExpressionCompileCache.CompileCached<Func<WorkOrderDB, WorkOrderDto>>(
                       Mappings.Entities.WorkOrder.WorkOrderMapper.FromDbToDto)(dbEntity);
        // Set on whichever DTO was returned, so the caller sees the reason in both paths.
        saved.RescheduleReasonKey = rescheduleReasonKey;
        return saved;
    }

    private async Task<WorkOrderDispatchResultDto> ApplyDeliveryDateAndRescheduleAsync(int docEntry,
        WorkOrderDto dto, bool applyDeliveryDate, string currentUser)
    {
        // Only open positions receive the date, and its time of day is dropped.
        if (applyDeliveryDate && dto.DeliveryDate.HasValue)
        {
            // The header delivery date was just checked against the planning window,
            // so propagating it keeps every open position on the window too.
            var positions = await beasContext.WorkOrdersPositions
                .Where(p => p.DocEntry == docEntry && !p.Closed)
                .ToListAsync();
            foreach (var position in positions)
                position.DeliveryDate = dto.DeliveryDate.Value.Date;

            // Saved before dispatching so that the dispatch reads the new position dates from the
            // database.
            await beasContext.SaveChangesAsync();
        }

        return await DispatchAsync(docEntry, currentUser);
    }

    public async Task<int> CreateFromSalesOrder(JsonElement payload, CancellationToken ct = default)
    {
        // Validated before any HTTP call, so a rejected payload never reaches the legacy API.
        ValidateQuantities(payload);

        // The payload is forwarded as its raw JSON text, unchanged, and the same text is logged on
        // failure.
        var rawPayload = payload.GetRawText();
        var content = new StringContent(rawPayload, Encoding.UTF8, "application/json");
        var response = await legacyApiClient.PostAsync("/odata4/v1/Workorder", content, ct);
        var responseBody = await response.Content.ReadAsStringAsync(ct);

        if (!response.IsSuccessStatusCode)
        {
            // Falls back to the whole response body when no error message can be extracted, so
            // detail is never null for the Contains check.
            var detail = ExtractSapErrorMessage(responseBody) ?? responseBody;
            logger.LogError(
                "Legacy /odata4/v1/Workorder POST failed. Status={Status} Body={Body} Payload={Payload}",
                (int)response.StatusCode, responseBody, rawPayload);

            // A "not released" message, matched without regard to case, becomes an
            // InvalidOperationException; every other failure carries the HTTP status in a
            // RenrizaOperationException.
            if (detail.Contains("not released", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException(detail);

            // Keeps the upstream status code, so a 400 from the legacy API surfaces with 400.
            throw new RenrizaOperationException($"RENRIZA Error: {detail}", (int)response.StatusCode);
        }

        // The success body may be a bare integer, for example "123", or a JSON object such as
        // {"value":123}; both return 123 and publish the created event first.
        if (int.TryParse(responseBody, out var direct))
        {
            await PublishCreatedAsync(direct);
            return direct;
        }

        // A body that is neither an integer nor valid JSON makes JsonDocument.Parse throw a
        // JsonException instead of reaching the warning below.
        using var doc = JsonDocument.Parse(responseBody);
        if (doc.RootElement.TryGetProperty("value", out var value) && value.TryGetInt32(out var wrapped))
        {
            await PublishCreatedAsync(wrapped);
            return wrapped;
        }

        logger.LogWarning("Unexpected /odata4/v1/Workorder response. Body={Body} Payload={Payload}",
            responseBody, rawPayload);
        // Reported as 502 because the upstream call succeeded but its body was unusable.
        throw new RenrizaOperationException("Unexpected WorkOrder response, expected numeric value", StatusCodes.Status502BadGateway);
    }

    /// <summary>
    /// Reads the named setup variables in one query.
    /// Trimmed, so a setup value stored with a different column padding still
    /// answers an equality or a key lookup against a table.
    /// </summary>
    private async Task<Dictionary<string, string>> ReadCompanySetupAsync(string[] variableIds)
    {
        var rows = await systemSettings.GetMapAsync(variableIds);
        // Case-insensitive, so callers may look up "AUFTR_TYP" or "auftr_typ". Keys differing only
        // in case overwrite each other, the last one read winning, and null values stay null.
        var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in rows)
            map[pair.Key] = pair.Value?.Trim();

        return map;
    }

    /// <summary>
    /// Creates the production type and the priority named by the setup
    /// variables auftr_typ and auftr_prior_id when their master lists lack them.
    /// </summary>
    public async Task SeedSetupDefaultsAsync(string currentUser, CancellationToken ct = default)
    {
        // A variable absent from setup leaves its local null, and FitsColumn then skips that
        // seeding step.
        var setup = await ReadCompanySetupAsync(["auftr_typ", "auftr_prior_id"]);
        setup.TryGetValue("auftr_typ", out var typeCode);
        setup.TryGetValue("auftr_prior_id", out var priorityId);

        // A production type is created only when the setup code is 1 to 20 characters, absent from
        // the list and carried by at least one open work order.
        if (FitsColumn(typeCode, 20))
            await SeedIfMissingAsync(
                () => FindProductionTypeAsync(typeCode, ct),
                () => CarriedByOpenWorkOrderAsync(w => w.Type == typeCode, w => w.Type, ct),
                code => DesktopProductionType(code, currentUser), "production type", ct);

        if (FitsColumn(priorityId, 20))
        {
            // The desktop built-in "Std" priority needs no open order as evidence; its own id is
            // used to create it.
            var isDesktopBuiltIn =
                string.Equals(priorityId, DesktopStandardPriorityId, StringComparison.OrdinalIgnoreCase);
            await SeedIfMissingAsync(
                () => FindPriorityAsync(priorityId, ct),
                async () => isDesktopBuiltIn
                    ? priorityId
                    : await CarriedByOpenWorkOrderAsync(w => w.PriorityId == priorityId, w => w.PriorityId, ct),
                carried => DesktopPriority(carried, isDesktopBuiltIn, currentUser), "priority", ct);
        }
    }

    /// <summary>
    /// Null or empty gives false; a 21-character value gives false, so it is never written to a
    /// 20-character column.
    /// </summary>
    private static bool FitsColumn(string value, int maxLength)
        => !string.IsNullOrEmpty(value) && value.Length <= maxLength;

    // The caller has already proved the value non-empty and at most 20 characters.
    private Task<ProductionTypeDB> FindProductionTypeAsync(string code, CancellationToken ct)
    {
        // Both sides are uppercased so that the lookup ignores case whatever the database
        // collation.
        var upperCode = code.ToUpper();
        return beasContext.ProductionTypes.AsNoTracking()
            .FirstOrDefaultAsync(t => t.Code.ToUpper() == upperCode, ct);
    }

    private Task<PriorityDB> FindPriorityAsync(string priorityId, CancellationToken ct)
    {
        var upperId = priorityId.ToUpper();
        return beasContext.Priorities.AsNoTracking()
            .FirstOrDefaultAsync(p => p.PriorityId.ToUpper() == upperId, ct);
    }

    /// <summary>
    /// The value <paramref name="code"/> selects from an open work order matching
    /// <paramref name="carries"/>, or null when no open order matches.
    /// </summary>
    private Task<string> CarriedByOpenWorkOrderAsync(
        global::System.Linq.Expressions.Expression<Func<WorkOrderDB, bool>> carries,
        global::System.Linq.Expressions.Expression<Func<WorkOrderDB, string>> code,
        CancellationToken ct)
        => beasContext.WorkOrders.AsNoTracking()
            .Where(w => !w.Closed).Where(carries)
            .Select(code)
            .FirstOrDefaultAsync(ct);

    /// <summary>
    /// Creates the master record a setup points at when the list lacks it and
    /// <paramref name="evidence"/> yields a value to create it from. Returns the
    /// record either way (null only when the list is missing it and there is no
    /// evidence). When the save fails, for instance because the record was created
    /// elsewhere a moment earlier, the record is looked up again.
    /// </summary>
    private async Task<T> SeedIfMissingAsync<T>(
        Func<Task<T>> find,
        Func<Task<string>> evidence,
        Func<string, T> build,
        string what,
        CancellationToken ct)
        where T : class
    {
        var existing = await find();
        if (existing != null) return existing;

        var carried = await evidence();
        // Without evidence nothing is added, and null is returned to the caller.
        if (carried == null) return null;

        var code = carried.Trim(); // the join read can hand back CHAR(n) padding
        var created = build(code);
        beasContext.Add(created);
        try
        {
            await beasContext.SaveChangesAsync(ct);
        }
        catch (DbUpdateException ex)
        {
            // Detaching stops the shared context from retrying the failed insert on its next
            // SaveChangesAsync.
            beasContext.Entry(created).State = EntityState.Detached;
            var recovered = await find();
            if (recovered == null)
                logger.LogWarning(ex, "Could not create the {What} '{Code}' named by setup",
                    what, code);
            return recovered;
        }

        logger.LogInformation(
            "Created the {What} '{Code}' named by setup but missing from its master list", what, code);
        return created;
    }

    /// <summary>
    /// The description repeats the code, the type schedules automatically and is unlocked, and
    /// created and modified stamps share one instant.
    /// </summary>
    private static ProductionTypeDB DesktopProductionType(string code, string currentUser)
    {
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
        /// Builds an unsaved work order for a create form; nothing is written to the database.
        /// </summary>
        public async Task<WorkOrderDto> GetCreateDefaultsAsync(CancellationToken ct = default)
        {
            var setup = await ReadCompanySetupAsync(new[] { "auftr_typ", "auftr_name", "auftr_prior_id" });
            var carriedType = setup.GetValueOrDefault("auftr_typ");
            var nameFromSetup = setup.GetValueOrDefault("auftr_name");
            var priorityFromSetup = setup.GetValueOrDefault("auftr_prior_id");

            string priorityId = null;
            if (FitsColumn(priorityFromSetup, 20))
                priorityId = (await FindPriorityAsync(priorityFromSetup, ct))?.PriorityId.Trim();

            // Without a usable setup priority, the lowest priority id in the database's ordering
            // is taken; with an empty list PriorityId stays null.
            priorityId ??= (await beasContext.Priorities.AsNoTracking().OrderBy(p => p.PriorityId).Select(p => p.PriorityId).FirstOrDefaultAsync(ct))?.Trim();

            ProductionTypeDB productionType = null;
            if (FitsColumn(carriedType, 20))
                productionType = await FindProductionTypeAsync(carriedType, ct);

            var type = productionType?.Code.Trim();

            // Local date at midnight, used for both the order and the delivery date.
            var today = DateTime.Today;

            var defaults = new WorkOrderDto
            {
                DocEntry = 0,
                Type = type,
                PriorityId = priorityId,
                CustomerName = nameFromSetup,
                OrderDate = today,
                DeliveryDate = today,
                Status = "Open",
                Closed = false
            };

            // With no production type, TimeCalculate defaults to true while the other flags
            // default to false.
            defaults.TimeCalculate = (productionType?.TimeCalculate).GetValueOrDefault(1) == 1;
            defaults.Overhead = productionType?.OverheadCosts == 1;
            defaults.PlanningOrder = productionType?.PlanningOrder == 1;
            defaults.Unvisible = productionType?.Invisible == 1;
            defaults.Locked = productionType?.Locked == 1;

            return defaults;
        }
}
