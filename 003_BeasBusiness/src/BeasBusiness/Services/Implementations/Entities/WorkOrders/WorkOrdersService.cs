/*
 * Creates work order headers and holds validation helpers for work order input. CreateHeaderAsync
 * checks the dates, then looks up the customer name, branch name, production type and priority,
 * all outside any transaction. It then opens a serializable transaction (relational providers
 * only), allocates the order number, inserts the row and commits. Only after the commit does it
 * publish the creation. DesktopPriority builds a default priority record in memory, and
 * ValidateQuantities checks the quantity values in a JSON order payload.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.CustomerEquipmentCard;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.BusinessPlace;
using BeasBusiness.Models.Priority;
using BeasBusiness.Models.ProductionType;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.Tool;
using BeasBusiness.Others.Audit;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Mappings.Entities.WorkOrder;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        /// <summary>
        /// Builds an unsaved priority with neutral settings: 100% capacity and transition time,
        /// pool factor 1, and not an immediate order. The description is "Standard" for the
        /// built-in case and otherwise repeats the id.
        /// </summary>
        private static PriorityDB DesktopPriority(string priorityId, bool isDesktopBuiltIn, string currentUser)
        {
            // A single timestamp is used, so the created and modified times come out exactly
            // equal.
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
        /// Returns the DocEntry handed out by AllocateWorkOrderNumberAsync. A lookup that fails
        /// throws before any transaction is opened or any number is allocated.
        /// </summary>
        public async Task<int> CreateHeaderAsync(WorkOrderDto dto, string currentUser, CancellationToken ct = default)
        {
            ValidateForUpdate(dto);
            PlanningWindow.ValidateIfChanged(null, dto.OrderDate, "Order date");
            PlanningWindow.ValidateIfChanged(null, dto.DeliveryDate, "Delivery date");

            // The customer name typed into the DTO is used only when there is no CustomerId. When
            // an id is given, the business partner's CardName replaces it, and an unknown id
            // throws.
            string? customerName = string.IsNullOrWhiteSpace(dto.CustomerId) ? dto.CustomerName : null;
            if (!string.IsNullOrWhiteSpace(dto.CustomerId))
            {
                customerName = await beasContext.BusinessPartners.AsNoTracking()
                    .Where(bp => bp.CardCode == dto.CustomerId)
                    .Select(bp => bp.CardName)
                    .FirstOrDefaultAsync(ct);
                if (customerName == null)
                    throw new ArgumentException($"Customer '{dto.CustomerId}' does not exist.");
            }

            string? bplName = null;
            if (dto.BPLId.HasValue)
            {
                // A branch id that matches no business place throws. A null BPLId leaves both the
                // branch id and the branch name null.
                bplName = await beasContext.BusinessPlaces.AsNoTracking()
                    .Where(bp => bp.BranchId == dto.BPLId.Value)
                    .Select(bp => bp.BranchName)
                    .FirstOrDefaultAsync(ct);
                if (bplName == null)
                    throw new ArgumentException($"Branch '{dto.BPLId.Value}' does not exist.");
            }

            // fttyp is null when Type is empty or when no production type has that code. The
            // header then gets no bitmap and color number 0.
            var fttyp = string.IsNullOrEmpty(dto.Type) ? null
                : await beasContext.ProductionTypes.AsNoTracking().FirstOrDefaultAsync(t => t.Code == dto.Type, ct);

            // Only null or "" counts as missing. A whitespace-only PriorityId is kept as given and
            // is not replaced by a default.
            var priorityId = string.IsNullOrEmpty(dto.PriorityId) ? null : dto.PriorityId;
            if (priorityId == null)
            {
                // The fallback order is the system-wide setup value (the row whose user is blank
                // after trimming), then the alphabetically lowest PriorityId. If both are empty,
                // the create fails.
                priorityId = (await beasContext.BeasSysSetup.AsNoTracking()
                    .Where(s => s.VariableId.Trim() == "auftr_prior_id" && s.User.Trim() == "")
                    .Select(s => s.Value)
                    .FirstOrDefaultAsync(ct))?.Trim();
                if (string.IsNullOrEmpty(priorityId))
                    priorityId = await beasContext.Priorities.AsNoTracking()
                        .OrderBy(p => p.PriorityId)
                        .Select(p => p.PriorityId)
                        .FirstOrDefaultAsync(ct);
                if (string.IsNullOrEmpty(priorityId))
                    throw new InvalidOperationException("No priority is configured; a work order requires a priority.");
            }

            // Non-relational providers such as in-memory stores get no transaction. With a
            // relational database, Serializable keeps number allocation and insert isolated from
            // concurrent creators.
            var tx = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable, ct)
                : null;
            try
            {
                var (docEntry, salesOrder) = await AllocateWorkOrderNumberAsync(ct);

                var now = DateTime.Now;

                // Missing address fields become empty strings, but a missing ship-to code becomes
                // a single space. The boolean flags are stored as 1 or 0. Documents is serialized
                // only for a non-empty list, so both null and an empty list store null.
                var wo = new WorkOrderDB
                {
                    DocEntry = docEntry,
                    SalesOrder = salesOrder,
                    OrderDate = dto.OrderDate,
                    DeliveryDate = dto.DeliveryDate,
                    StartDate = dto.StartDate,
                    EndDate = dto.EndDate,
                    CustomerId = string.IsNullOrWhiteSpace(dto.CustomerId) ? null : dto.CustomerId,
                    CustomerName = customerName,
                    CustomerStreet = dto.CustomerStreet ?? "",
                    CustomerZip = dto.CustomerZip ?? "",
                    CustomerCity = dto.CustomerCity ?? "",
                    CustomerCountry = dto.CustomerCountry ?? "",
                    CustomerPhone = dto.CustomerPhone ?? "",
                    CustomerShipToCode = dto.CustomerShipToCode ?? " ",
                    Item = dto.Item,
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
                    PicturBitmap = fttyp?.BitmapClose,
                    ColorNr = fttyp?.ColorNumber ?? 0,
                    PlannedCosts = dto.PlannedCosts,
                    PlannedHours = dto.PlannedHours,
                    ProjectUser1 = dto.ProjectUser1,
                    ProjectUser2 = dto.ProjectUser2,
                    ProjectState = dto.ProjectState,
                    ProjInfo1 = dto.ProjInfo1,
                    ProjInfo2 = dto.ProjInfo2,
                    Documents = dto.DocumentEntries is { Count: > 0 }
                        ? WorkOrderDocumentsCodec.Serialize(dto.DocumentEntries)
                        : null,
                    CreateDate = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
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

                beasContext.WorkOrders.Add(wo);
                await beasContext.SaveChangesAsync(ct);

                // The commit happens before publishing, so a failure inside PublishCreatedAsync
                // still leaves the committed row in place while the exception propagates.
                if (tx != null) await tx.CommitAsync(ct);
                await PublishCreatedAsync(docEntry);
                return docEntry;
            }
            finally
            {
                // Disposing a transaction that was never committed rolls back the insert when any
                // earlier step threw.
                if (tx != null) await tx.DisposeAsync();
            }
        }

        /// <summary>
        /// Only the date order is checked. Equal start and end dates pass, and a missing start or
        /// end date skips the check entirely.
        /// </summary>
        private static void ValidateForUpdate(WorkOrderDto dto)
        {
            if (dto.StartDate.HasValue && dto.EndDate.HasValue
                && dto.EndDate.Value < dto.StartDate.Value)
                throw new ArgumentException("End date must not be earlier than the start date.");
        }

        /// <summary>
        /// A payload that is not an object, or that lacks a WorkorderPos array, passes silently.
        /// Only the shape of individual lines is checked further.
        /// </summary>
        private static void ValidateQuantities(JsonElement payload)
        {
            if (payload.ValueKind != JsonValueKind.Object
                || !payload.TryGetProperty("WorkorderPos", out var lines)
                || lines.ValueKind != JsonValueKind.Array)
                return;

            foreach (var line in lines.EnumerateArray())
            {
                // Lines that are not objects, or whose Quantity is absent or null, are skipped
                // rather than rejected.
                if (line.ValueKind != JsonValueKind.Object
                    || !line.TryGetProperty("Quantity", out var qty)
                    || qty.ValueKind == JsonValueKind.Null
                    || qty.ValueKind == JsonValueKind.Undefined)
                    continue;

                // A quoted value such as "5" is a JSON string, not a number, so it is rejected
                // here.
                if (qty.ValueKind != JsonValueKind.Number)
                    throw new ArgumentException("Quantity must be a number.");

                // TryGetDecimal fails for numbers outside the decimal range, such as 1e40, and
                // this is reported as too large.
                if (!qty.TryGetDecimal(out var value))
                    throw new ArgumentException("Quantity is too large.");

                // Zero and negative values are rejected, so 0 and -1.5 both fail while 0.001
                // passes.
                if (value <= 0)
                    throw new ArgumentException("Quantity must be greater than zero.");

                // The cap equals 2^53 − 1. For example, 9007199254740992 fails here even though it
                // fits in a decimal.
                if (value > 9_007_199_254_740_991)
                    throw new ArgumentException("Quantity is too large.");
            }
        }
    }
}
