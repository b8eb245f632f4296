/*
 * Runs the release, close and mark-as-printed actions on one QC order, found by charge id,
 * document number and node id. Each action loads the order as a tracked entity and loads its
 * inspection plan read-only, checks the plan's rules against the order, and then sets flags and
 * stamps on the tracked entity. One SaveChangesAsync call writes those changes. The result is then
 * fetched again through the injected orders service, so callers get the stored state as a DTO.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderStatus
{
    /// <summary>
    /// Release, Close and mark-as-Printed for QC Orders. Backs the QC Order detail
    /// view's action buttons.
    /// </summary>
    public class QcOrderStatusService : IQcOrderStatusRepository
    {
        /// <summary>
        /// Written to ClosedFlag by ApplyClose; closed state is read back through
        /// QcOrderFlags.IsClosed.
        /// </summary>
        private const string ClosedYes = "J";
        private const string PrintedYes = "J";

        private const int CloseManuallyIfOk = 1;

        /// <summary>
        /// Used for lookups and for saving; the order entity loaded here is change-tracked, so
        /// edits to it are persisted by SaveChangesAsync.
        /// </summary>
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Only used to rebuild the returned DTO after a save.
        /// </summary>
        private readonly IQcOrdersRepository qcOrdersService;

        public QcOrderStatusService(BeasDbContext beasContext, IQcOrdersRepository qcOrdersService)
        {
            this.beasContext = beasContext;
            this.qcOrdersService = qcOrdersService;
        }

        // ---------------------------------------------------------------------
        // Release
        // ---------------------------------------------------------------------
        public async Task<QcOrderDto> ReleaseAsync(string chargeId, int documentNumber, string nodeId, string currentUser)
        {
            // Throws EntityNotFoundException when no order matches all three key parts.
            var order = await LoadAsync(chargeId, documentNumber, nodeId);
            var plan = await LoadPlanAsync(order);

            // Checks run in a fixed order, so the first failing rule decides the message; for
            // example, a closed order with no plan reports the closed error.
            if (IsClosed(order))
                throw new InvalidOperationException($"QC Order '{chargeId}': QC Order closed. Not possible to release.");

            // A null Release counts as 0, so only values of 1 or more count as released.
            if (order.Release.GetValueOrDefault() >= 1)
                throw new InvalidOperationException($"QC Order '{chargeId}' is already released.");

            if (plan == null)
                throw new InvalidOperationException($"Inspection plan '{order.InspectionOrder}' of QC Order '{chargeId}' not found.");

            // OrderRelease = 0 automatically releases when every sample result is released,
            // so a manual release is not allowed.
            if (plan.OrderRelease.GetValueOrDefault() == 0)
                throw new InvalidOperationException($"QC Order '{chargeId}': its inspection plan '{order.InspectionOrder}' " +
                    "releases the order automatically once all its samples are released, so it cannot be released by hand.");

            // Blocks release while any order pointing to this charge through ParentChargeId still
            // has a null or zero Release.
            if (await beasContext.QcOrders.AnyAsync(p => p.ParentChargeId == chargeId && (p.Release ?? 0) == 0))
                throw new InvalidOperationException($"QC Order '{chargeId}': Not closed parallel order existing. Release not possible");

            // Both this id and the stored Code are trimmed before comparing, so padding on either
            // side does not prevent a match.
            string blockReasonId = (order.BlockReasonId ?? "").Trim();
            if (blockReasonId != "")
            {
                var blockReason = await beasContext.QcBlockageReasons.AsNoTracking()
                    .FirstOrDefaultAsync(r => r.Code.Trim() == blockReasonId);
                if (blockReason == null)
                    throw new InvalidOperationException($"Block Reason '{blockReasonId}' not found.");
                // Only ReleaseBlock 1 stops the release; any other value, including null, lets it
                // continue.
                if (blockReason.ReleaseBlock.GetValueOrDefault() == 1)
                    throw new InvalidOperationException($"QC Order '{chargeId}': Release blocked by Block Reason {blockReasonId}");
            }

            // Example: with OrderRelease 2, a measurement whose Release is null becomes 0, which
            // is not 1, so the release fails; it succeeds only when every measurement of this
            // charge and document has Release 1.
            if (plan.OrderRelease.GetValueOrDefault() == 2)
            {
                bool anyNotReleased = await beasContext.QcOrderMeasurements
                    .AnyAsync(m => m.ChargeId == chargeId
                                && m.DocumentNumber == documentNumber
                                && (m.Release ?? 0) != 1);
                if (anyNotReleased)
                    throw new InvalidOperationException($"QC Order '{chargeId}': Release only possible if all samples ok");
            }

            // A value that is only whitespace counts as missing, because it is trimmed before the
            // check.
            if (plan.OrderEvaluationMandatory.GetValueOrDefault() == 2 && (order.Valuation ?? "").Trim() == "")
                throw new InvalidOperationException($"QC Order '{chargeId}': Valuation is mandatory. Valuation missing");

            // One timestamp is shared by the release stamp and any automatic close, so both dates
            // match.
            var now = DateTime.Now;
            string personName = await QcOrderPersonName.ResolveAsync(beasContext, currentUser);
            QcOrderReleaseStamp.Apply(order, currentUser, personName, now);

            // CloseOrderAutomatic = 0 together with MaterialTransfer = 1 and
            // TransferMandatory = 1 also closes the order on release. Otherwise it
            // stays open until the user closes it explicitly.
            if (plan.CloseOrderAutomatic.GetValueOrDefault() == 0
                && order.MaterialTransfer.GetValueOrDefault() == 1
                && plan.TransferMandatory.GetValueOrDefault() == 1)
            {
                // The close fields are set on the same tracked entity, so the single save below
                // writes the release and the close together.
                ApplyClose(order, personName, now);
            }

            await beasContext.SaveChangesAsync();
            // The DTO is fetched after the save so it shows the values as stored.
            return await ReloadAsync(chargeId, documentNumber, nodeId);
        }

        // ---------------------------------------------------------------------
        // Close
        // ---------------------------------------------------------------------
        public async Task<QcOrderDto> CloseAsync(string chargeId, int documentNumber, string nodeId, string currentUser)
        {
            var order = await LoadAsync(chargeId, documentNumber, nodeId);
            var plan = await LoadPlanAsync(order);

            if (IsClosed(order))
                throw new InvalidOperationException($"QC Order '{chargeId}' is already closed.");

            if (plan == null)
                throw new InvalidOperationException($"Inspection plan '{order.InspectionOrder}' of QC Order '{chargeId}' not found.");

            // The order can only be closed once it has been released or blocked.
            if (plan.CloseOrderAutomatic.GetValueOrDefault() == 1
                && (order.BlockReasonId ?? "").Trim() == ""
                && order.Release.GetValueOrDefault() < 1)
            {
                // Example: with CloseOrderAutomatic 1, an order with an empty Block Reason and
                // Release 0 is rejected; setting either one lets it close. With any other
                // CloseOrderAutomatic value this check is skipped.
                throw new InvalidOperationException(
                    $"QC Order '{chargeId}': Define Block Reason or release the QC order before you close it.");
            }

            var now = DateTime.Now;
            var personName = await QcOrderPersonName.ResolveAsync(beasContext, currentUser);
            ApplyClose(order, personName, now);
            // Close sets the modified stamp here; Release leaves it to QcOrderReleaseStamp.
            Stamp(order, currentUser, now);

            await beasContext.SaveChangesAsync();
            return await ReloadAsync(chargeId, documentNumber, nodeId);
        }

        // ---------------------------------------------------------------------
        // Mark printed
        // ---------------------------------------------------------------------
        public async Task<QcOrderDto> MarkPrintedAsync(string chargeId, int documentNumber, string nodeId)
        {
            var order = await LoadAsync(chargeId, documentNumber, nodeId);
            // Calling this again is harmless: an order already flagged makes no database write but
            // is still reloaded and returned.
            if (order.PrintFlag != PrintedYes)
            {
                order.PrintFlag = PrintedYes;
                await beasContext.SaveChangesAsync();
            }
            return await ReloadAsync(chargeId, documentNumber, nodeId);
        }

        // ---------------------------------------------------------------------
        // Helpers
        // ---------------------------------------------------------------------
        private async Task<QcOrderDB> LoadAsync(string chargeId, int documentNumber, string nodeId)
        {
            // No AsNoTracking here, because callers change the returned entity and rely on the
            // context to save it.
            var order = await beasContext.QcOrders.FirstOrDefaultAsync(o =>
                o.ChargeId == chargeId
                && o.DocumentNumber == documentNumber
                && o.NodeId == nodeId);
            if (order == null)
                throw new EntityNotFoundException("QC_ORDER", chargeId, documentNumber, nodeId);
            return order;
        }

        private Task<QcInspectionPlanDB> LoadPlanAsync(QcOrderDB order)
        {
            // Read-only, since the plan is never changed. Only a plan row with an empty CustomerId
            // qualifies, and the result is null when none exists, which the callers turn into an
            // error.
            return beasContext.QcInspectionPlans.AsNoTracking().FirstOrDefaultAsync(p =>
                p.ItemCode == order.InspectionOrder && p.CustomerId == "");
        }

        private static bool IsClosed(QcOrderDB order) => QcOrderFlags.IsClosed(order.ClosedFlag);

        /// <summary>
        /// Sets the flag, the person and the date but does not save; the caller's SaveChangesAsync
        /// persists them.
        /// </summary>
        private static void ApplyClose(QcOrderDB order, string personName, DateTime now)
        {
            order.ClosedFlag = ClosedYes;
            order.CloseOrderPersonName = personName;
            order.CloseOrderDate = now;
        }

        private static void Stamp(QcOrderDB order, string currentUser, DateTime now)
        {
            order.ModifiedTimestamp = now;
            order.ModifiedUser = currentUser;
        }

        private async Task<QcOrderDto> ReloadAsync(string chargeId, int documentNumber, string nodeId)
        {
            var dto = await qcOrdersService.GetByKeyAsync(chargeId, documentNumber, nodeId);
            // A null result after a successful save becomes a KeyNotFoundException instead of a
            // null DTO.
            return dto ?? throw new KeyNotFoundException(
                $"QC Order with ChargeId '{chargeId}', DocumentNumber '{documentNumber}' and NodeId '{nodeId}' not found.");
        }
    }
}
