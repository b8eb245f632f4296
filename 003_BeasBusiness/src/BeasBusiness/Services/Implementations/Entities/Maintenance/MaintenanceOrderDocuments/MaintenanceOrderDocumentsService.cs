/*
 * Creates and closes the documents that belong to a maintenance order: an engine work order,
 * service calls and activities posted through the Service Layer client, and resource downtimes
 * that act as interruptions. Every create path starts with LoadAsync, which fetches the tracked
 * order together with its plan and maintenance object. It then rejects a closed order through
 * EnsureOpen and checks the plan's create mode for that kind of document. After the document
 * exists, the path appends a history row and saves the context once. CloseLinkedDocumentsAsync
 * uses different lookups per document: service calls and activities come from those history rows,
 * interruptions from their mtc base type, and the work order from the id stored on the order.
 */
using System.Globalization;
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Models.Maintenance.MaintenancePlan;
using BeasBusiness.Models.Maintenance.MaintenanceSapDocument;
using BeasBusiness.Models.Resource.MaintenanceObject;
using BeasBusiness.Models.Resource.MaintenanceOrder;
using BeasBusiness.Models.Resource.ResourceDowntime;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.Maintenance;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Maintenance.MaintenanceOrderDocuments;

public class MaintenanceOrderDocumentsService : IMaintenanceOrderDocumentsRepository
{
    /// <summary>
    /// A plan create mode of zero blocks that kind of document, and so does a null mode, because
    /// the checks read it through GetValueOrDefault.
    /// </summary>
    private const int NeverCreate = 0;
    /// <summary>
    /// An order whose Status equals this value is rejected by EnsureOpen; a null status or any
    /// other value counts as open.
    /// </summary>
    private const int ClosedOrderStatus = 2;
    private const string WorkOrderBaseType = "m";
    private const int WorkOrderQuantity = 1;
    /// <summary>
    /// The setting row is matched after trimming and lowercasing its id, and its value is compared
    /// with SettingOn after trimming and uppercasing.
    /// </summary>
    private const string BomlessWarningSetting = "auftr_stllos";
    private const string SettingOn = "J";
    /// <summary>
    /// Every downtime created here is stamped with this base type, and CompleteInterruptionsAsync
    /// uses the same value to find them again.
    /// </summary>
    private const string InterruptionBaseType = "mtc";
    private const int InterruptionPlannedStatus = 1;
    private const int InterruptionCompletedStatus = 2;
    /// <summary>
    /// These limits are checked after the request text has been trimmed, so surrounding spaces do
    /// not count towards the length.
    /// </summary>
    private const int ReasonIdMaxLength = 20;
    private const int ReasonInfoMaxLength = 255;
    private const int PersonnelIdMaxLength = 20;
    /// <summary>
    /// A personnel row counts as active when Aktiv is null or equal to this value.
    /// </summary>
    private const short ActivePersonnel = 1;
    private const int OpenEndedInterruptionYear = 2050;
    /// <summary>
    /// Both origins are compared with the object's base type after it has been trimmed and
    /// lowercased.
    /// </summary>
    private const string ToolOrigin = "tool";
    private const string ResourceOrigin = "resource";
    private const string CustomerCardType = "C";
    private const string SapYes = "tYES";
    /// <summary>
    /// The same value is sent to the Service Layer to close a call and used to skip calls already
    /// closed in the local table.
    /// </summary>
    private const int SapServiceCallClosedStatus = -1;
    private const string SapServiceCallClosedResolution = "Closed by Maintenance Order";
    /// <summary>
    /// The order loaded through this context is tracked, so changes made to it are written by the
    /// same SaveChangesAsync that writes the history row.
    /// </summary>
    private readonly BeasDbContext beasContext;
    private readonly IWorkOrdersRepository workOrders;
    private readonly IResourceDowntimesRepository downtimes;
    private readonly ISapServiceLayerClient sapClient;

    public MaintenanceOrderDocumentsService(
        BeasDbContext beasContext,
        IWorkOrdersRepository workOrders,
        IResourceDowntimesRepository downtimes,
        ISapServiceLayerClient sapClient)
    {
        this.beasContext = beasContext;
        this.workOrders = workOrders;
        this.downtimes = downtimes;
        this.sapClient = sapClient;
    }

    public async Task<MaintenanceOrderDocumentResultDto> CreateWorkOrderAsync(
        int maintenanceNumber, string planId, int docEntry, string currentUser)
    {
        var (order, plan, _) = await LoadAsync(maintenanceNumber, planId, docEntry).ConfigureAwait(false);
        EnsureOpen(order);

        // A null mode reads as zero here, so a plan that leaves the mode unset refuses work
        // orders.
        if (plan.WorkOrderCreateMode.GetValueOrDefault() == NeverCreate)
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_WORK_ORDER", plan, "does not create work orders");
        }

        if (string.IsNullOrWhiteSpace(plan.WorkOrderItemCode))
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_WORK_ORDER_ITEM", plan, "has no work order item");
        }

        // A WorkOrderId of zero or less is treated as no link, so a new work order may still be
        // created for that order.
        if (order.WorkOrderId is { } existingWorkOrder && existingWorkOrder > 0)
        {
            throw new BusinessRuleException(
                "MAINTENANCE_ORDER_HAS_WORK_ORDER",
                MessageKey("MAINTENANCE_ORDER_HAS_WORK_ORDER"),
                $"Maintenance order {order.DocEntry} is already linked to work order {existingWorkOrder}.")
            {
                Params = new Dictionary<string, object>
                {
                    ["docEntry"] = order.DocEntry,
                    ["workOrder"] = existingWorkOrder
                },
                MessageParams = new Dictionary<string, object>
                {
                    ["docEntry"] = order.DocEntry,
                    ["workOrder"] = existingWorkOrder
                }
            };
        }

        // The work order is created before the order is touched. The number it returns is stored
        // on the tracked order below and also becomes the history row's document number.
        var workOrder = await CreateEngineWorkOrderAsync(order, plan).ConfigureAwait(false);

        order.WorkOrderId = workOrder;
        order.ModifiedTimestamp = DateTime.Now;
        order.ModifiedUser = currentUser;
        // History type 4 records the work order number. Closing does not read it back, because it
        // uses order.WorkOrderId instead.
        await MaintenanceHistoryWriter.AddAsync(
                beasContext,
                order.MaintenanceNumber,
                order.PlanId,
                order.DocEntry,
                4,
                workOrder,
                $"Created wo {workOrder}",
                currentUser)
            .ConfigureAwait(false);
        await beasContext.SaveChangesAsync().ConfigureAwait(false);

        // The BOM check runs after the save, against the newly created work order number.
        return new MaintenanceOrderDocumentResultDto
        {
            DocumentNumber = workOrder,
            ItemsWithoutBom = await ItemsWithoutBomAsync(workOrder).ConfigureAwait(false)
        };
    }

    public async Task<MaintenanceOrderDocumentResultDto> CreateServiceCallAsync(
        int maintenanceNumber, string planId, int docEntry, string currentUser)
    {
        var (order, plan, maintenanceObject) = await LoadAsync(maintenanceNumber, planId, docEntry).ConfigureAwait(false);
        EnsureOpen(order);

        if (plan.ServiceCallCreateMode.GetValueOrDefault() == NeverCreate)
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_SERVICE_CALL", plan, "does not create service calls");
        }

        // A service call is attached to a business partner, and only a customer can own
        // one; the maintenance carries that partner on its object.
        var cardCode = await RequireBusinessPartnerAsync(maintenanceObject, mustBeCustomer: true).ConfigureAwait(false);

        // The response document is disposed when the method ends. GetProperty throws if the reply
        // has no ServiceCallID, and in that case no history row is written.
        using var created = await sapClient
            .PostAndReadAsync("ServiceCalls", new SapServiceCallCreateBody(cardCode, plan.ServiceCallSubject ?? string.Empty))
            .ConfigureAwait(false);
        var callId = created.RootElement.GetProperty("ServiceCallID").GetInt32();

        // History type 2 with the call id is what CloseServiceCallsAsync later reads to find the
        // calls to close.
        await MaintenanceHistoryWriter.AddAsync(
                beasContext,
                order.MaintenanceNumber,
                order.PlanId,
                order.DocEntry,
                2,
                callId,
                $"Created Service Call {callId}",
                currentUser)
            .ConfigureAwait(false);
        await beasContext.SaveChangesAsync().ConfigureAwait(false);

        return new MaintenanceOrderDocumentResultDto { DocumentNumber = callId };
    }

    public async Task<MaintenanceOrderDocumentResultDto> CreateActivityAsync(
        int maintenanceNumber, string planId, int docEntry, string currentUser)
    {
        var (order, plan, maintenanceObject) = await LoadAsync(maintenanceNumber, planId, docEntry).ConfigureAwait(false);
        EnsureOpen(order);

        if (plan.ActivityCreateMode.GetValueOrDefault() == NeverCreate)
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_ACTIVITY", plan, "does not create activities");
        }

        // An activity is free text: the plan holds the summary that becomes its subject, so
        // one without it has nothing to register.
        if (string.IsNullOrWhiteSpace(plan.ActivityDetails))
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_ACTIVITY_DETAILS", plan, "has no activity subject");
        }

        // An activity, like a service call, is opened on behalf of a business partner; a
        // customer is not required, only that there is one to open it against.
        var cardCode = await RequireBusinessPartnerAsync(maintenanceObject, mustBeCustomer: false).ConfigureAwait(false);

        // The subject sent is the plan's trimmed ActivityDetails, which the check above has
        // already proved non-blank.
        using var created = await sapClient
            .PostAndReadAsync("Activities", new SapActivityCreateBody(cardCode, plan.ActivityDetails.Trim()))
            .ConfigureAwait(false);
        var activityCode = created.RootElement.GetProperty("ActivityCode").GetInt32();

        // History type 5 with the activity code is what CloseActivitiesAsync later reads to find
        // the activities to close.
        await MaintenanceHistoryWriter.AddAsync(
                beasContext,
                order.MaintenanceNumber,
                order.PlanId,
                order.DocEntry,
                5,
                activityCode,
                $"Created Activity {activityCode}",
                currentUser)
            .ConfigureAwait(false);
        await beasContext.SaveChangesAsync().ConfigureAwait(false);

        return new MaintenanceOrderDocumentResultDto { DocumentNumber = activityCode };
    }

    /// <summary>
    /// Takes the reason and subject from the plan as they are, without the length and reference
    /// checks that the request overload applies, and sets no personnel.
    /// </summary>
    public async Task<MaintenanceOrderDocumentResultDto> CreateInterruptionAsync(
        int maintenanceNumber, string planId, int docEntry, string currentUser)
    {
        var (order, plan, maintenanceObject) = await LoadInterruptionSourceAsync(maintenanceNumber, planId, docEntry)
            .ConfigureAwait(false);

        // PlanInterruptionAsync overwrites ResourceCode and the other key, date and status fields,
        // so only the reason and personnel fields set here survive.
        return await PlanInterruptionAsync(order, plan, maintenanceObject,
                new ResourceDowntimeDto
                {
                    ResourceCode = string.Empty,
                    ReasonId = plan.InterruptionReasonId,
                    ReasonInfo = plan.InterruptionSubject
                },
                currentUser)
            .ConfigureAwait(false);
    }

    public async Task<MaintenanceOrderDocumentResultDto> CreateInterruptionAsync(
        int maintenanceNumber, string planId, int docEntry, MaintenanceOrderInterruptionRequestDto request, string currentUser)
    {
        var (order, plan, maintenanceObject) = await LoadInterruptionSourceAsync(maintenanceNumber, planId, docEntry)
            .ConfigureAwait(false);

        // A null request field becomes an empty string, so CheckText reports it as Required rather
        // than failing on null.
        var reasonId = (request.ReasonId ?? string.Empty).Trim();
        var reasonInfo = (request.ReasonInfo ?? string.Empty).Trim();
        var personnelId = (request.PersonnelId ?? string.Empty).Trim();

        // All three fields are checked before anything is thrown, so the caller receives every
        // field problem in one exception.
        var problems = new List<FieldError>();
        problems.AddRange(CheckText("ReasonId", reasonId, ReasonIdMaxLength));
        problems.AddRange(CheckText("ReasonInfo", reasonInfo, ReasonInfoMaxLength));
        problems.AddRange(CheckText("PersonnelId", personnelId, PersonnelIdMaxLength));
        if (problems.Count > 0)
        {
            throw new FieldValidationException(problems);
        }

        // The reason must exist, and the lookup compares against the trimmed id.
        var reasonKnown = await beasContext.InterruptionReasons.AsNoTracking()
            .AnyAsync(x => x.ReasonId == reasonId)
            .ConfigureAwait(false);
        if (!reasonKnown)
        {
            throw FieldValidationException.ReferenceNotFound("ReasonId", "INTERRUPTION_REASON", reasonId);
        }

        // Only active personnel match. The name falls back to PersId when DisplayName is null, so
        // a null result means no active person has that id.
        var personnelName = await beasContext.Personnel.AsNoTracking()
            .Where(x => x.PersId == personnelId && (x.Aktiv == null || x.Aktiv == ActivePersonnel))
            .Select(x => x.DisplayName ?? x.PersId)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);
        if (personnelName == null)
        {
            throw FieldValidationException.ReferenceNotFound("PersonnelId", "PERSONNEL", personnelId);
        }

        return await PlanInterruptionAsync(order, plan, maintenanceObject,
                new ResourceDowntimeDto
                {
                    ResourceCode = string.Empty,
                    ReasonId = reasonId,
                    ReasonInfo = reasonInfo,
                    PersonnelId = personnelId,
                    PersonnelName = personnelName
                },
                currentUser)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Yields at most one error per field. An empty value gives Required, and a 21-character
    /// ReasonId against a limit of 20 gives MaxLength with Max 20 and ActualLength 21.
    /// </summary>
    private static IEnumerable<FieldError> CheckText(string field, string value, int maxLength)
    {
        if (value.Length == 0)
        {
            yield return new FieldError(field, FieldRule.Required);
        }
        else if (value.Length > maxLength)
        {
            yield return new FieldError(field, FieldRule.MaxLength)
            {
                Max = maxLength,
                ActualLength = value.Length
            };
        }
    }

    /// <summary>
    /// Shared by both CreateInterruptionAsync overloads. The order of failures is: missing records,
    /// closed order, wrong origin, then a plan that refuses interruptions.
    /// </summary>
    private async Task<(MaintenanceOrderDB Order, MaintenancePlanDB Plan, MaintenanceObjectDB MaintenanceObject)>
        LoadInterruptionSourceAsync(int maintenanceNumber, string planId, int docEntry)
    {
        var (order, plan, maintenanceObject) = await LoadAsync(maintenanceNumber, planId, docEntry).ConfigureAwait(false);
        EnsureOpen(order);

        // Only maintenance of a tool or a resource is worked against a resource downtime;
        // for anything else there is nothing to take the interruption.
        var baseObjectType = (maintenanceObject.BaseObjectType ?? string.Empty).Trim().ToLowerInvariant();
        // Because && binds tighter than ||, a blank BaseObjectId fails whatever the type is. A
        // type of " Tool " trims and lowercases to tool and passes.
        if ((maintenanceObject.BaseObjectId ?? string.Empty).Trim().Length == 0
            || baseObjectType != ToolOrigin && baseObjectType != ResourceOrigin)
        {
            throw new BusinessRuleException(
                "MAINTENANCE_ORIGIN_NOT_RESOURCE",
                MessageKey("MAINTENANCE_ORIGIN_NOT_RESOURCE"),
                "Interruptions can only be created for a maintenance of a tool or a resource.");
        }

        if (plan.InterruptionCreateMode.GetValueOrDefault() == NeverCreate)
        {
            throw PlanRefuses("MAINTENANCE_PLAN_NO_INTERRUPTION", plan, "does not create interruptions");
        }

        return (order, plan, maintenanceObject);
    }

    /// <summary>
    /// Builds the downtime from the order's day and the plan's clock times, creates it through the
    /// downtimes repository, then records history and saves.
    /// </summary>
    private async Task<MaintenanceOrderDocumentResultDto> PlanInterruptionAsync(
        MaintenanceOrderDB order,
        MaintenancePlanDB plan,
        MaintenanceObjectDB maintenanceObject,
        ResourceDowntimeDto entry,
        string currentUser)
    {
        // A null order date falls back to today, and .Date drops any time of day so the plan's
        // clock times are added to midnight.
        var date = (order.Date ?? DateTime.Today).Date;
        // With InterruptionFrom "8:30" and InterruptionTo "7:00", from is 08:30 and to is 07:00,
        // which the clamp below raises to 08:30. If both strings are unparsable, both become
        // midnight and the interval has zero length.
        var dateFrom = date + ParseClockTime(plan.InterruptionFrom);
        var dateTo = date + ParseClockTime(plan.InterruptionTo);
        // A to before its own from is not a real interval, so it is clamped to the from.
        if (dateTo < dateFrom)
        {
            dateTo = dateFrom;
        }

        // LoadInterruptionSourceAsync has already proved BaseObjectId non-blank and BaseObjectType
        // to be tool or resource, so neither Trim call sees null here.
        entry.ResourceCode = maintenanceObject.BaseObjectId.Trim();
        // The number returned to the caller comes from the object the repository hands back, not
        // from this zero.
        entry.InternalNumber = 0;
        entry.ResourceType = maintenanceObject.BaseObjectType.Trim().ToLowerInvariant();
        entry.BaseType = InterruptionBaseType;
        entry.BaseDocumentNumber = order.DocEntry;
        entry.DateFrom = dateFrom;
        entry.DateTo = dateTo;
        entry.StatusId = InterruptionPlannedStatus;

        var interruption = await downtimes.CreateAsync(entry, currentUser).ConfigureAwait(false);

        // History type 6 stores the order's DocEntry rather than the interruption number. Closing
        // does not use this row; it finds interruptions by base type and document number instead.
        await MaintenanceHistoryWriter.AddAsync(
                beasContext,
                order.MaintenanceNumber,
                order.PlanId,
                order.DocEntry,
                6,
                order.DocEntry,
                $"Created Interruption {InterruptionBaseType}({order.DocEntry})",
                currentUser)
            .ConfigureAwait(false);
        await beasContext.SaveChangesAsync().ConfigureAwait(false);

        return new MaintenanceOrderDocumentResultDto { DocumentNumber = interruption.InternalNumber };
    }

    /// <summary>
    /// Does not call EnsureOpen, so it also works on an order that is already closed. The four
    /// steps run one after another, and an exception in any of them stops the steps that follow.
    /// </summary>
    public async Task CloseLinkedDocumentsAsync(
        int maintenanceNumber, string planId, int docEntry, string currentUser)
    {
        var (order, _, _) = await LoadAsync(maintenanceNumber, planId, docEntry).ConfigureAwait(false);

        await CompleteInterruptionsAsync(order.DocEntry, currentUser).ConfigureAwait(false);
        await CloseWorkOrderAsync(order.WorkOrderId, currentUser).ConfigureAwait(false);
        await CloseServiceCallsAsync(order).ConfigureAwait(false);
        await CloseActivitiesAsync(order).ConfigureAwait(false);
    }

    /// <summary>
    /// Builds the JSON payload for the workOrders repository: a head with the due dates and an
    /// optional Type, and exactly one position with the item, optional routing and BOM item, base
    /// link and quantity.
    /// </summary>
    private async Task<int> CreateEngineWorkOrderAsync(MaintenanceOrderDB order, MaintenancePlanDB plan)
    {
        // The order's date, or today if it has none, is formatted as invariant yyyy-MM-dd and used
        // as both DeliveryDate and EndDate.
        var dueDate = (order.Date ?? DateTime.Today)
            .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        // CreateWorkOrderAsync has already checked WorkOrderItemCode for blank before calling
        // this, which is what the null-forgiving operator relies on.
        var position = new Dictionary<string, object>
        {
            ["ItemCode"] = plan.WorkOrderItemCode!.Trim()
        };
        if (!string.IsNullOrWhiteSpace(plan.RoutingId))
        {
            position["RoutingId"] = plan.RoutingId.Trim();
        }
        // The plan's BomItemCode is sent under the key StlItemCode, and only when it is non-blank.
        if (!string.IsNullOrWhiteSpace(plan.BomItemCode))
        {
            position["StlItemCode"] = plan.BomItemCode.Trim();
        }

        // The order ties the finished item's production back to this maintenance.
        position["BaseType"] = WorkOrderBaseType;
        // The base document number is sent as invariant text, so DocEntry 123 becomes "123".
        position["BaseDocEntry"] = order.DocEntry.ToString(CultureInfo.InvariantCulture);
        position["Quantity"] = WorkOrderQuantity;

        var values = new Dictionary<string, object>
        {
            ["DeliveryDate"] = dueDate,
            ["EndDate"] = dueDate
        };
        if (!string.IsNullOrWhiteSpace(plan.WorkOrderType))
        {
            values["Type"] = plan.WorkOrderType.Trim();
        }
        values["WorkorderPos"] = new[] { position };

        // SerializeToElement turns the nested dictionaries into a JSON object, and the int
        // returned is the new work order number.
        return await workOrders.CreateFromSalesOrder(JsonSerializer.SerializeToElement(values))
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Lists the distinct item codes of work order positions that have no material lines, or an
    /// empty list when the warning setting has a value other than J.
    /// </summary>
    private async Task<List<string>> ItemsWithoutBomAsync(int workOrder)
    {
        // The setting is the operator's own warning about order lines without a BOM.
        // When it is switched off there is nothing to report.
        var warnings = await beasContext.BeasSysSetup.AsNoTracking()
            .Where(s => s.VariableId.Trim().ToLower() == BomlessWarningSetting && s.User.Trim() == "")
            .Select(s => s.Value)
            .FirstOrDefaultAsync()
            .ConfigureAwait(false);
        if (!string.IsNullOrWhiteSpace(warnings) && warnings.Trim().ToUpperInvariant() != SettingOn)
        {
            return new List<string>();
        }

        // Positions that already have materials are not reported.
        var positionsWithMaterials = await beasContext.WorkOrderMaterials.AsNoTracking()
            .Where(x => x.DocEntry == workOrder)
            .Select(x => x.LineNumber)
            .Distinct()
            .ToListAsync()
            .ConfigureAwait(false);

        var positions = await beasContext.WorkOrdersPositions.AsNoTracking()
            .Where(x => x.DocEntry == workOrder)
            .OrderBy(x => x.LineNumber)
            .Select(x => new { x.LineNumber, x.ItemCode })
            .ToListAsync()
            .ConfigureAwait(false);

        return positions
            .Where(x => !positionsWithMaterials.Contains(x.LineNumber) && !string.IsNullOrWhiteSpace(x.ItemCode))
            .Select(x => x.ItemCode.Trim())
            .Distinct()
            .ToList();
    }

    /// <summary>
    /// Keys are read without tracking. Each downtime is then reloaded and written back through the
    /// downtimes repository, so the update goes through that repository rather than this context. A
    /// null status counts as not completed.
    /// </summary>
    private async Task CompleteInterruptionsAsync(int docEntry, string currentUser)
    {
        // mtc downtimes link to the maintenance by its document number.
        var keys = await beasContext.ResourceDowntimes.AsNoTracking()
            .Where(x => x.BaseType != null && x.BaseType.Trim() == InterruptionBaseType
                        && x.BaseDocumentNumber == docEntry
                        && (x.StatusId == null || x.StatusId != InterruptionCompletedStatus))
            .Select(x => new { x.ResourceCode, x.InternalNumber })
            .ToListAsync()
            .ConfigureAwait(false);

        var now = DateTime.Now;
        foreach (var key in keys)
        {
            var interruption = await downtimes.GetByKeyAsync(key.ResourceCode, key.InternalNumber).ConfigureAwait(false);
            // A downtime that can no longer be found by its key is skipped rather than failing the
            // whole close.
            if (interruption == null)
            {
                continue;
            }

            // A downtime without an end, or planned to run on indefinitely (year 2050), is
            // closed at this moment. Any other end date is left alone.
            if (interruption.DateTo is null or { Year: OpenEndedInterruptionYear })
            {
                // If the downtime starts later than now, its end becomes the start, so the end is
                // never set before the start.
                interruption.DateTo = interruption.DateFrom is { } from && from > now ? from : now;
            }

            interruption.StatusId = InterruptionCompletedStatus;
            await downtimes.UpdateAsync(key.ResourceCode, key.InternalNumber, interruption, currentUser)
                .ConfigureAwait(false);
        }
    }

    private async Task CloseWorkOrderAsync(int? workOrderId, string currentUser)
    {
        // A null work order id, or one of zero or less, means there is nothing to close.
        if (workOrderId is not { } workOrder || workOrder <= 0)
        {
            return;
        }

        // An order that is already closed is left alone.
        var open = await beasContext.WorkOrders.AsNoTracking()
            .AnyAsync(x => x.DocEntry == workOrder && x.Closed == false)
            .ConfigureAwait(false);
        if (!open)
        {
            return;
        }

        // Only an order still open is closed.
        await workOrders.CloseAsync(workOrder, currentUser).ConfigureAwait(false);
    }

    private async Task CloseServiceCallsAsync(MaintenanceOrderDB order)
    {
        // The call numbers are read from the maintenance history.
        var callIds = await DocumentNumbersAsync(order, 2).ConfigureAwait(false);
        if (callIds.Count == 0)
        {
            return;
        }

        // Only calls still open are asked SAP to close; a call closed by hand since is left as is.
        var open = await beasContext.ServiceCalls.AsNoTracking()
            .Where(x => callIds.Contains(x.CallId) && x.Status != SapServiceCallClosedStatus)
            .Select(x => new { x.CallId, x.Resolution })
            .ToListAsync()
            .ConfigureAwait(false);

        // Each open call is patched on its own, so an exception partway through leaves the earlier
        // calls closed and the later ones open.
        foreach (var call in open)
        {
            // The fixed resolution text is sent only when the stored resolution is blank, so
            // existing resolution text is not replaced.
            await sapClient.PatchAsync($"ServiceCalls({call.CallId})",
                    new SapServiceCallCloseBody(
                        SapServiceCallClosedStatus,
                        string.IsNullOrWhiteSpace(call.Resolution) ? SapServiceCallClosedResolution : null))
                .ConfigureAwait(false);
        }
    }

    private async Task CloseActivitiesAsync(MaintenanceOrderDB order)
    {
        var activityCodes = await DocumentNumbersAsync(order, 5).ConfigureAwait(false);
        if (activityCodes.Count == 0)
        {
            return;
        }

        // Only activities still open are asked SAP to close; one closed by hand since is left as is.
        var open = await beasContext.Activities.AsNoTracking()
            .Where(x => activityCodes.Contains(x.ClgCode) && (x.Closed == null || x.Closed != "Y"))
            .Select(x => x.ClgCode)
            .ToListAsync()
            .ConfigureAwait(false);

        foreach (var activityCode in open)
        {
            await sapClient.PatchAsync($"Activities({activityCode})", new SapActivityCloseBody(SapYes)).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Matches history rows on MaintenanceNumber, DocEntry and type, but not on PlanId. Distinct
    /// ensures that a repeated number produces only one close request.
    /// </summary>
    private async Task<List<int>> DocumentNumbersAsync(MaintenanceOrderDB order, int historyType)
    {
        var numbers = await beasContext.MaintenanceHistories.AsNoTracking()
            .Where(x => x.MaintenanceNumber == order.MaintenanceNumber
                        && x.DocEntry == order.DocEntry
                        && x.HistoryType == historyType
                        && x.DocumentNumber != null)
            .Select(x => x.DocumentNumber!.Value)
            .ToListAsync()
            .ConfigureAwait(false);
        return numbers.Distinct().ToList();
    }

    // Service calls and activities are opened on behalf of a business partner, and the
    // maintenance is its own record: it carries the partner on its object. A call needs that
    // partner to be a customer; an activity only needs one to exist.
    private async Task<string> RequireBusinessPartnerAsync(MaintenanceObjectDB maintenanceObject, bool mustBeCustomer)
    {
        // A blank card code skips the query, and an unknown code makes FirstOrDefaultAsync return
        // null; both end in the same no-partner error.
        var cardCode = (maintenanceObject.CardCode ?? string.Empty).Trim();
        var cardType = cardCode.Length == 0
            ? null
            : await beasContext.BusinessPartners.AsNoTracking()
                .Where(x => x.CardCode == cardCode)
                .Select(x => x.CardType)
                .FirstOrDefaultAsync()
                .ConfigureAwait(false);
        if (cardType == null)
        {
            throw new BusinessRuleException(
                "MAINTENANCE_NO_BUSINESS_PARTNER",
                MessageKey("MAINTENANCE_NO_BUSINESS_PARTNER"),
                "The maintenance has no business partner.");
        }
        // The card type is compared after trimming, and only C passes when a customer is required.
        if (mustBeCustomer && cardType.Trim() != CustomerCardType)
        {
            throw new BusinessRuleException(
                "MAINTENANCE_BUSINESS_PARTNER_NOT_CUSTOMER",
                MessageKey("MAINTENANCE_BUSINESS_PARTNER_NOT_CUSTOMER"),
                $"Business partner {cardCode} must be a customer to create a service call.")
            {
                Params = new Dictionary<string, object> { ["cardCode"] = cardCode },
                MessageParams = new Dictionary<string, object> { ["cardCode"] = cardCode }
            };
        }

        return cardCode;
    }

    /// <summary>
    /// Throws EntityNotFoundException with the key values for whichever record is missing, checking
    /// the order first, then the plan, then the object.
    /// </summary>
    private async Task<(MaintenanceOrderDB Order, MaintenancePlanDB Plan, MaintenanceObjectDB MaintenanceObject)>
        LoadAsync(int maintenanceNumber, string planId, int docEntry)
    {
        // The order is queried without AsNoTracking, so the create paths can change it and have
        // SaveChangesAsync write the change.
        var order = await beasContext.MaintenanceOrders.FirstOrDefaultAsync(
                x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId && x.DocEntry == docEntry)
            .ConfigureAwait(false)
            ?? throw new EntityNotFoundException("MAINTENANCE_ORDER", [maintenanceNumber, planId, docEntry]);

        var plan = await beasContext.MaintenancePlans.AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber && x.PlanId == planId)
            .ConfigureAwait(false)
            ?? throw new EntityNotFoundException("MAINTENANCE_PLAN", [maintenanceNumber, planId]);

        // The maintenance object is found by maintenance number alone, and the first match is
        // taken.
        var maintenanceObject = await beasContext.MaintenanceObjects.AsNoTracking()
            .FirstOrDefaultAsync(x => x.MaintenanceNumber == maintenanceNumber)
            .ConfigureAwait(false)
            ?? throw new EntityNotFoundException("MAINTENANCE_OBJECT", [maintenanceNumber]);

        return (order, plan, maintenanceObject);
    }

    private static void EnsureOpen(MaintenanceOrderDB order)
    {
        if (order.Status != ClosedOrderStatus)
        {
            return;
        }

        throw new BusinessRuleException(
            "MAINTENANCE_ORDER_CLOSED",
            MessageKey("MAINTENANCE_ORDER_CLOSED"),
            $"Maintenance order {order.DocEntry} is closed.")
        {
            Params = new Dictionary<string, object> { ["docEntry"] = order.DocEntry },
            MessageParams = new Dictionary<string, object> { ["docEntry"] = order.DocEntry }
        };
    }

    /// <summary>
    /// Returns the exception instead of throwing it, so callers write throw PlanRefuses(...). For
    /// plan P1 and the reason "does not create work orders", the message is "Maintenance plan P1
    /// does not create work orders."
    /// </summary>
    private static BusinessRuleException PlanRefuses(string code, MaintenancePlanDB plan, string reason)
    {
        return new BusinessRuleException(
            code,
            MessageKey(code),
            $"Maintenance plan {plan.PlanId} {reason}.")
        {
            Params = new Dictionary<string, object> { ["planId"] = plan.PlanId },
            MessageParams = new Dictionary<string, object> { ["planId"] = plan.PlanId }
        };
    }

    // The interruption times are wall-clock text from the maintenance plan. An unparsable
    // value falls back to midnight rather than failing the whole operation.
    private static TimeSpan ParseClockTime(string? value)
    {
        // "7:05" parses to 07:05 and "07:05:30" keeps its seconds. Text in any other form, such as
        // "7.05", as well as null or blank, returns TimeSpan.Zero.
        return TimeSpan.TryParseExact((value ?? string.Empty).Trim(),
                   new[] { @"h\:mm", @"hh\:mm", @"h\:mm\:ss", @"hh\:mm\:ss" },
                   CultureInfo.InvariantCulture,
                   out var parsed)
            ? parsed
            : TimeSpan.Zero;
    }

    /// <summary>
    /// Prefixes the error code, so MAINTENANCE_ORDER_CLOSED becomes
    /// SYSTEM.MESSAGES.ERRORS.MAINTENANCE_ORDER_CLOSED.
    /// </summary>
    private static string MessageKey(string code)
    {
        return "SYSTEM.MESSAGES.ERRORS." + code;
    }
}
