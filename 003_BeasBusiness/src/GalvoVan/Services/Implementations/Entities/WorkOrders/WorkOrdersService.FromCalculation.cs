/*
 * Takes a precalculation's stored cost structure over into an existing, open work order.
 * TakeOverCalculationAsync checks the request, the work order and the structure, writes posted
 * item codes back to the material lines, and hands the lines, settings and lookups to
 * WorkOrderFromCalculationBuilder. It then fills in WIP accounts and line barcodes, rounds
 * decimals to their column scale and inserts positions, materials, routings and tools in one save.
 * On a relational provider with no open transaction, all of these writes run in a serializable
 * transaction of its own. Header totals and an optional follow-up run only after that commit.
 */
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Others.WorkOrders.FromCalculation;
using BeasBusiness.Services.Repositories.Entities;
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Models.System.SystemSetting;
using System.Data;
using System.Runtime.ExceptionServices;
using System.Text.Json;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrdersService : IWorkOrdersRepository
    {
        #region Work order from a Precalculation

        /// <summary>
        /// Fills a work order with positions, materials, routings and tools built from
        /// the stored cost structure of a Precalculation via <see cref="WorkOrderFromCalculationBuilder"/>.
        /// </summary>
        public async Task<WorkOrderFromCalculationResultDto> TakeOverCalculationAsync(
            int docEntry, WorkOrderFromCalculationRequestDto request, string currentUser, CancellationToken ct)
        {
            // A quantity of zero or less is refused before anything is read.
            if (request.Quantity <= 0)
                throw new LocalizedValidationException("WORK_ORDERS.FROM_CALCULATION_QUANTITY_INVALID", "The quantity must be greater than 0.");

            // Only the header fields the take-over needs are read, untracked; an unknown DocEntry
            // raises EntityNotFoundException.
            var existing = await this.beasContext.WorkOrders
                .AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .Select(x => new { x.Closed, x.SalesOrder, x.DeliveryDate, x.SalesOrderDocNum, x.SalesOrderLine, x.BaseEntry })
                .FirstOrDefaultAsync(ct)
                ?? throw new EntityNotFoundException("WORK_ORDER", docEntry);

            // A closed work order blocks the take-over before the precalculation is even loaded.
            if (existing.Closed)
                throw new BusinessRuleException("FROM_CALCULATION_BLOCKED_CLOSED", "WORK_ORDERS.FROM_CALCULATION_BLOCKED_CLOSED", "The work order is closed, so no precalculation can be taken over.");

            // The precalculation is loaded by the request's id alone; nothing here ties it to this
            // work order.
            PrecalculationDB calculation = await this.beasContext.Precalculations
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == request.PrecalculationId, ct)
                ?? throw new EntityNotFoundException("PRECALCULATION", request.PrecalculationId);

            // Lines come ordered by BuchnrId, and the builder receives them in that order.
            List<PrecalculationStructureDB> structure = await this.beasContext.PrecalculationStructures
                .AsNoTracking()
                .Where(x => x.PrecalculationId == request.PrecalculationId)
                .OrderBy(x => x.BuchnrId)
                .ToListAsync(ct);

            // A precalculation with no structure lines is refused, so the builder never gets an
            // empty list.
            if (structure.Count == 0)
                throw new BusinessRuleException("FROM_CALCULATION_EMPTY", "WORK_ORDERS.FROM_CALCULATION_EMPTY", "The precalculation has no structure to take over.");

            // A transaction is opened only on a relational provider when none is active; otherwise
            // this stays null and the writes join the caller's transaction or run without one.
            // Only an owned transaction is committed and disposed here.
            IDbContextTransaction? transaction = this.beasContext.Database.IsRelational()
                && this.beasContext.Database.CurrentTransaction == null
                ? await this.beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable, ct)
                : null;

            WorkOrderFromCalculationResultDto? built = null;
            // Any exception is held until the owned transaction has been disposed, which drops
            // uncommitted writes, and is then rethrown with its original stack trace.
            Exception? capturedException = null;

            try
            {
                // A null ItemCodes list counts as empty. The backfill runs first, so the
                // missing-item-code check below sees the codes just written.
                await this.ApplyCalculationItemCodesAsync(request.PrecalculationId, structure, request.ItemCodes ?? new List<WorkOrderFromCalculationItemCodeDto>(), ct);

                //Every material row must carry an item code before the work order is built.
                if (structure.Any(IsMaterialWithoutItemCode))
                    throw new BusinessRuleException("FROM_CALCULATION_MISSING_ITEM_CODES", "WORK_ORDERS.FROM_CALCULATION_MISSING_ITEM_CODES", "Every material line of the precalculation needs an item code.");

                // LastLineNumber is the highest existing position line, or 0 for a work order
                // without positions. A missing delivery date falls back to today.
                WorkOrderFromCalculationInput input = new WorkOrderFromCalculationInput
                {
                    DocEntry = docEntry,
                    LastLineNumber = await this.beasContext.WorkOrdersPositions
                        .AsNoTracking()
                        .Where(x => x.DocEntry == docEntry)
                        .MaxAsync(x => (int?)x.LineNumber, ct) ?? 0,
                    Quantity = request.Quantity,
                    DeliveryDate = existing.DeliveryDate.HasValue ? existing.DeliveryDate.Value : DateTime.Today,
                    //calculation.ShortVariant is the parent item's 1-char material variant:
                    //only a single A-Z char is passed on, anything else becomes empty.
                    ShortVariant = calculation.ShortVariant is { Length: 1 } variant && variant[0] >= 'A' && variant[0] <= 'Z'
                        ? variant
                        : "",
                    ConfigurationId = calculation.ConfigurationId,
                    Project = calculation.Project,
                    SalesOrderDocNum = existing.SalesOrderDocNum,
                    SalesOrderLine = existing.SalesOrderLine,
                    BaseEntry = existing.BaseEntry,
                    User = currentUser,
                    Now = DateTime.Now,
                    Settings = await this.LoadFromCalculationSettingsAsync()
                };

                // Lookups are loaded for the whole structure and the precalculation before the
                // builder runs.
                WorkOrderFromCalculationLookups lookups = await this.LoadWorkOrderFromCalculationLookupsAsync(structure, calculation, ct);
                // The builder returns the new rows plus WipAccountRequests that point at positions
                // whose accounts are still open.
                WorkOrderFromCalculationResult content = WorkOrderFromCalculationBuilder.Build(structure, input, lookups);

                //Assign the WIP accounts to the built rows before anything is written.
                await this.ResolveWipAccountsAsync(content, ct);

                // The production order is the sales order number, or the DocEntry as text when
                // that is null or empty; DocEntry 4711 without a sales order gives "4711".
                string productionOrder = string.IsNullOrEmpty(existing.SalesOrder)
                    ? docEntry.ToString()
                    : existing.SalesOrder;

                // ExecuteUpdateAsync writes straight to the database, bypassing the change
                // tracker. It is still part of the transaction opened above.
                await this.beasContext.Precalculations
                    .Where(x => x.Id == request.PrecalculationId)
                    .ExecuteUpdateAsync(setter => setter
                        .SetProperty(x => x.ProductionOrder, productionOrder), ct);

                // The header's change stamp; its cost values are rebuilt later by the totals refresh.
                await this.beasContext.WorkOrders
                    .Where(x => x.DocEntry == docEntry)
                    .ExecuteUpdateAsync(setter => setter
                        .SetProperty(x => x.ModifiedTimestamp, input.Now)
                        .SetProperty(x => x.ModifiedUser, input.User), ct);

                // Materials and routings each get consecutive numbers from their own sequence; if
                // NextMaterialAsync returns 500, three materials get 500, 501 and 502.
                int nextBarcode = await WorkOrderLineBarcode.NextMaterialAsync(this.beasContext);
                foreach (var mat in content.Materials)
                    mat.Number = nextBarcode++;
                nextBarcode = await WorkOrderLineBarcode.NextRoutingAsync(this.beasContext);
                foreach (var rt in content.Routings)
                    rt.Number = nextBarcode++;

                // All four row kinds are gathered so that one rounding pass covers them before
                // they are tracked.
                List<object> allRows = new List<object>();
                foreach (WorkOrderPositionDB pos in content.Positions)
                    allRows.Add(pos);
                foreach (WorkOrderMaterialDB mat in content.Materials)
                    allRows.Add(mat);
                foreach (WorkOrderRoutingDB rt in content.Routings)
                    allRows.Add(rt);
                foreach (WorkOrderRoutingTUPADB tool in content.Tools)
                    allRows.Add(tool);
                // Rounding must happen before SaveChangesAsync so the stored values match the
                // column scale.
                this.RoundDecimalsToColumnScale(allRows);

                this.beasContext.WorkOrdersPositions.AddRange(content.Positions);
                this.beasContext.WorkOrderMaterials.AddRange(content.Materials);
                this.beasContext.WorkOrderRoutings.AddRange(content.Routings);
                this.beasContext.WorkOrderRoutingTools.AddRange(content.Tools);

                // One save inserts positions, materials, routings and tools together.
                await this.beasContext.SaveChangesAsync(ct);

                // Only an owned transaction is committed; a caller's transaction is left for the
                // caller.
                if (transaction != null)
                    await transaction.CommitAsync(ct);

                //Header totals are recalculated after the commit from the persisted rows.
                if (content.Positions.Count > 0)
                {
                    // Totals are computed from the committed rows. An exception here still reaches
                    // the caller even though the rows are already committed.
                    await new AssemblyQuantityRefresher(this.beasContext)
                        .RecalculateTotalsAfterCommitAsync(docEntry, this.logger, ct);
                }

                //Follow-up run for the new positions after the commit.
                if (this.followUps != null && content.Positions.Count > 0)
                {
                    // The follow-up is optional, limited by FromCalculationFollowUpBudget and
                    // pointed at the work order's serial number reservation path.
                    await this.followUps.RunAsync(
                        [$"/odata4/v1/WorkorderPos/SerialNumberReservation({docEntry},0)"],
                        WorkOrdersService.FromCalculationFollowUpBudget,
                        "From Calculation follow-up");
                }

                // The result reports the new position line numbers and how many materials,
                // routings and tools were inserted.
                built = new WorkOrderFromCalculationResultDto
                {
                    DocEntry = docEntry,
                    LineNumbers = content.Positions.Select(p => p.LineNumber).ToList(),
                    BomLineCount = content.Materials.Count,
                    OperationCount = content.Routings.Count,
                    ResourceCount = content.Tools.Count
                };
            }
            catch (Exception ex)
            {
                // The exception is stored rather than thrown so the finally block can dispose the
                // transaction asynchronously first.
                capturedException = ex;
            }
            finally
            {
                if (transaction != null)
                    await transaction.DisposeAsync();
            }

            // ExceptionDispatchInfo keeps the original stack trace instead of restarting it here.
            if (capturedException != null)
                ExceptionDispatchInfo.Capture(capturedException).Throw();

            // built is non-null here, because the try either completed and assigned it or an
            // exception was rethrown above.
            return built!;
        }

        /// <summary>
        /// Time budget in seconds handed to the follow-up run after a take-over.
        /// </summary>
        private static readonly TimeSpan FromCalculationFollowUpBudget = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Fills AccountWip and AccountVariance on the positions named by WipAccountRequests, with
        /// a single item master query for all item codes.
        /// </summary>
        private async Task ResolveWipAccountsAsync(
            WorkOrderFromCalculationResult built,
            CancellationToken ct)
        {
            // Only the empty string is dropped; Distinct compares case-sensitively, so codes that
            // differ only in case are both queried.
            var itemCodes = built.WipAccountRequests
                .Select(r => r.ItemCode)
                .Where(c => c != "")
                .Distinct()
                .ToList();

            // With no item codes the item master is not queried at all.
            var items = itemCodes.Count == 0
                ? []
                : await beasContext.Items.AsNoTracking()
                    .Where(i => itemCodes.Contains(i.ItemCode))
                    .Select(i => new { i.ItemCode, i.SetGlAccountsBy, i.ItemsGroupCode })
                    .ToListAsync(ct);

            foreach (var request in built.WipAccountRequests)
            {
                // The master code is trimmed and compared case-insensitively; when no item
                // matches, null group settings go to the resolver.
                var item = items.FirstOrDefault(i =>
                    string.Equals(i.ItemCode.Trim(), request.ItemCode, StringComparison.OrdinalIgnoreCase));

                // The resolver runs once per request, including repeated item codes, and a null
                // warehouse is passed as empty.
                var (wipAccount, varianceAccount) = await WorkOrderWipAccounts.ResolveAsync(
                    beasContext, request.ItemCode, request.Warehouse ?? "",
                    item?.SetGlAccountsBy, item?.ItemsGroupCode, ct);

                // Position is the built entity itself, so the accounts end up in the rows inserted
                // by the later save.
                var position = request.Position;
                position.AccountWip = wipAccount;
                position.AccountVariance = varianceAccount;
            }
        }

        /// <summary>
        /// Writes the item numbers the stock bookings page assigned back to the calculation lines.
        /// Without that step a later take-over builds a work order line whose number is empty, cannot resolve it to a
        /// BOM line and refuses to take the calculation over. Only the item number is written, the calculation
        /// number stays untouched.
        /// </summary>
        private async Task ApplyCalculationItemCodesAsync(int precalculationId, List<PrecalculationStructureDB> structure, List<WorkOrderFromCalculationItemCodeDto> itemCodes, CancellationToken ct)
        {
            // Match the posted lines to their target lines and keep only those that are still materials without
            // an item code; other or disappeared lines are ignored here.
            var assigned = itemCodes
                .Where(x => !string.IsNullOrWhiteSpace(x.ItemCode))
                .GroupBy(x => x.LineId)
                .Select(group => group.Last())
                .Select(x => (Line: structure.FirstOrDefault(line => line.BuchnrId == x.LineId && IsMaterialWithoutItemCode(line)),
                    ItemCode: x.ItemCode.Trim()))
                .Where(x => x.Line is not null)
                .Select(x => (x.Line!, x.ItemCode))
                .ToList();
            // assigned holds at most one entry per LineId, the last one posted, so two postings
            // "A" then "B" for one line keep "B". An empty result leaves the database untouched.
            if (assigned.Count == 0)
                return;

            // Item codes are matched case-insensitively against the item master, so the backfill writes the
            // exact master code and the later work order build finds it. Assigning a material that has no item
            // master entry is an error instead.
            var typed = assigned.Select(x => x.ItemCode).Distinct().ToList();
            // Every distinct typed code is checked against the item master in one query.
            var existingItems = await beasContext.Items.AsNoTracking()
                .Where(i => typed.Contains(i.ItemCode))
                .Select(i => i.ItemCode)
                .ToListAsync(ct);
            // Keys and values are the trimmed master codes. TryAdd keeps the first of several
            // codes that differ only in case, and any casing of a typed code finds it.
            var itemCodeOf = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var existing in existingItems)
                itemCodeOf.TryAdd(existing.Trim(), existing.Trim());

            // Any typed code without a master entry throws before a single line is updated.
            var unknown = typed.FirstOrDefault(code => !itemCodeOf.ContainsKey(code));
            if (unknown is not null)
                throw new EntityNotFoundException("ITEM", unknown);

            foreach (var (line, typedCode) in assigned)
            {
                var itemCode = itemCodeOf[typedCode];
                // Each line is updated by precalculation and BuchnrId with the exact master
                // spelling.
                await beasContext.PrecalculationStructures
                    .Where(x => x.PrecalculationId == precalculationId && x.BuchnrId == line.BuchnrId)
                    .ExecuteUpdateAsync(s => s.SetProperty(x => x.ItemCode, itemCode), ct);
                // The in-memory line is updated too, so the caller's later check and the builder
                // see the new code.
                line.ItemCode = itemCode;
            }
        }

        /// <summary>
        /// Rounds every decimal property that is persisted with a fixed scale to that column's scale using
        /// MidpointRounding.AwayFromZero, so the work order hand-over doesn't carry extra precision into the work order.
        /// </summary>
        private void RoundDecimalsToColumnScale(IEnumerable<object> rows)
        {
            // Rows whose CLR type is not an entity type in the model are skipped.
            foreach (var row in rows)
            {
                var entity = beasContext.Model.FindEntityType(row.GetType());
                foreach (var property in entity?.GetProperties() ?? [])
                {
                    // Properties without a CLR property, such as shadow properties, cannot be read
                    // here and are skipped.
                    var pi = property.PropertyInfo;
                    if (pi is null)
                        continue;
                    // Only decimals with a configured scale and more fractional digits are
                    // rounded: 1.23456 at scale 4 becomes 1.2346, and 2.5 at scale 0 becomes 3.
                    if (pi.GetValue(row) is decimal value && property.GetScale() is { } scale && value.Scale > scale)
                        pi.SetValue(row, Math.Round(value, scale, MidpointRounding.AwayFromZero));
                }
            }
        }

        /// <summary>
        /// Step widths, cost basis, inactive operations, scrap behaviour and renumbering for the take-over,
        /// read from the system settings.
        /// </summary>
        private async Task<BeasBusiness.Others.WorkOrders.FromCalculation.WorkOrderFromCalculationSettings> LoadFromCalculationSettingsAsync()
        {
            // All eight keys are read in one call; missing keys fall back below.
            var values = await systemSettings.GetMapAsync([
                "st_stl_schritt", "st_apl_schritt", "arbplatz_kstje",
                "wonew_inactivwo",
                "RoutingMatScrapBehavior", "MatScrapCalculation",
                "auftr_stleigen", "auftr_apleigen"
            ]);

            // Step widths and the cost basis go through IntSetting, so 0 falls back. The two scrap
            // settings use Int directly, so a stored 0 is kept.
            return new BeasBusiness.Others.WorkOrders.FromCalculation.WorkOrderFromCalculationSettings
            {
                BomStep = IntSetting(values, "st_stl_schritt", 10),
                RoutingStep = IntSetting(values, "st_apl_schritt", 10),
                CostPer = IntSetting(values, "arbplatz_kstje", 1),
                TakeInactiveOperations = BoolSetting(values, "wonew_inactivwo"),
                RoutingMaterialScrapBehavior = values.Int("RoutingMatScrapBehavior", 1),
                MaterialScrapCalculation = values.Int("MatScrapCalculation", 1),
                RenumberBom = BoolSetting(values, "auftr_stleigen"),
                RenumberRouting = BoolSetting(values, "auftr_apleigen")
            };
        }

        internal static int IntSetting(IReadOnlyDictionary<string, string> settings, string key, int fallback)
        {
            // Gets settings.Int's result for the key, with fallback as its default.
            var value = settings.Int(key, fallback);
            // Zero is treated like a missing value; "st_stl_schritt" stored as "0" yields the
            // fallback of 10.
            return value == 0 ? fallback : value;
        }

        /// <summary>
        /// True only for "J" after trimming, case-sensitive; a missing key, a null value or "j"
        /// give false.
        /// </summary>
        internal static bool BoolSetting(IReadOnlyDictionary<string, string> settings, string key)
            => settings.TryGetValue(key, out var raw) && raw?.Trim() == "J";

        #endregion
    }
}
