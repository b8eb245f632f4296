/*
 * Creates a manual QC order for one item, warehouse and number, and every check runs before
 * CreateOrdersAsync is called. The quantity is validated and the codes trimmed. Item header fields
 * and the warehouse lock are then read without tracking, the number is resolved, the supplier is
 * checked and the quantity is capped by stock. An inspection plan is searched for or matched, and
 * a header-building callback is passed to CreateOrdersAsync, which supplies the key, plan and
 * date.
 */
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderCreation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderCreation
{
    /// <summary>
    /// A hand-entered inspection order: one stock cell
    /// (item x warehouse x DistNumber).
    /// </summary>
    public partial class QcOrderCreationService : IQcOrderCreationRepository
    {
        public async Task<QcOrderFromBatchResultDto> CreateManualAsync(
            QcOrderManualRequestDto request,
            string? currentUser)
        {
            // Zero and negative quantities are rejected before any database lookup.
            if (request.Quantity <= 0m)
                throw new ValidationException("The quantity of a manual QC order must be greater than zero.");

            var itemCode = request.ItemCode.Trim();
            // A null CardCode becomes an empty string, which EnsureActiveSupplierAsync treats as
            // "no supplier" and skips.
            var cardCode = (request.CardCode ?? "").Trim();
            var whsCode = request.WhsCode.Trim();

            // The header of the report comes from the item master,
            // not from the client.
            var item = await beasContext.Items.AsNoTracking()
                .Where(i => i.ItemCode == itemCode)
                .Select(i => new ItemHeaderFields(
                    i.ItemName, i.InventoryUoMCode,
                    i.DrawingNumber, i.IVersionCode))
                .FirstOrDefaultAsync()
                ?? throw new EntityNotFoundException("ITEM", itemCode);

            var warehouse = await beasContext.Warehouses.AsNoTracking()
                .Where(w => w.WhsCode == whsCode)
                .Select(w => new WarehouseLock(w.BeasLocked))
                .FirstOrDefaultAsync()
                ?? throw new EntityNotFoundException("WAREHOUSE", whsCode);

            // The resolved number feeds both the stock check and the header, so they refer to the
            // same stock cell.
            var distNumber = await ResolveRequestedNumberAsync(itemCode, request.DistNumber);

            await EnsureActiveSupplierAsync(cardCode);

            // A null available quantity means no cap is applied.
            var available = await GetAvailableQuantityAsync(itemCode, whsCode, distNumber);
            // Only a strictly larger request fails: with stock 5, a request of 5 passes and 7
            // throws.
            if (available.Quantity is decimal stock && request.Quantity > stock)
                throw new ValidationException(
                    $"At most {stock:0.######} can be inspected: that is the stock of the item in warehouse {whsCode}.");

            var inspectionOrder = (request.InspectionOrder ?? "").Trim();
            // An empty or null InspectionOrder triggers a plan search by item, warehouse,
            // quantity, version, order type and supplier; otherwise the supplied plan must match
            // those same values.
            var plan = inspectionOrder == ""
                ? await FindInspectionPlanAsync(
                    itemCode, whsCode, request.Quantity,
                    request.Version, ManualOrderType, cardCode)
                : await MatchSuppliedPlanAsync(
                    inspectionOrder, itemCode, whsCode,
                    request.Quantity, request.Version, cardCode);

            // A locked ("W") warehouse or a plan that transfers on all
            // warehouses makes the order move the stock.
            var transfers = (warehouse.BeasLocked ?? "").Trim() == QcWarehouseLock
                || plan.Plan.TransferOnAllWhs == 1;

            // The header is filled from the request, the item master and the plan.
            return await CreateOrdersAsync(
                ManualOrderType, plan, request.Quantity, cardCode, currentUser,
                null,
                (key, orderPlan, today) => BuildManualHeader(
                    key, request, itemCode, distNumber, cardCode, whsCode,
                    item, plan.Reference, orderPlan, transfers, currentUser, today));
        }
            /// <summary>
            /// Checks that the business partner exists and is a supplier that
            /// is valid and not frozen today; an empty code skips the check.
            /// </summary>
            private async Task EnsureActiveSupplierAsync(string cardCode)
            {
                // An empty code means the order has no supplier, so there is nothing to check.
                if (cardCode == "") return;

                var supplier = await beasContext.BusinessPartners.AsNoTracking()
                    .Where(b => b.CardCode == cardCode)
                    .Select(b => new
                    {
                        b.CardType,
                        b.ValidFor, b.ValidFrom, b.ValidTo,
                        b.FrozenFor, b.FrozenFrom, b.FrozenTo
                    })
                    .FirstOrDefaultAsync()
                    ?? throw new EntityNotFoundException("BUSINESS_PARTNER", cardCode);

                // Today is read once, so both windows are judged against the same day.
                var today = DateTime.Today;
                // A null bound leaves that side open, and only dates are compared, so both ends
                // are inclusive. A ValidTo of today at 15:00 still counts as in range.
                bool InRange(DateTime? from, DateTime? to)
                    => (from == null || from.Value.Date <= today)
                    && (to == null || to.Value.Date >= today);

                // The validity window only applies when ValidFor is Yes; otherwise the partner
                // counts as valid.
                var validOpen = supplier.ValidFor != Yes || InRange(supplier.ValidFrom, supplier.ValidTo);
                // A partner is frozen only when FrozenFor is Yes and today falls inside the frozen
                // window.
                var frozen = supplier.FrozenFor == Yes && InRange(supplier.FrozenFrom, supplier.FrozenTo);

                // Any one of a wrong card type, a closed validity window or an active freeze
                // rejects the partner.
                if (supplier.CardType != SupplierCardType || !validOpen || frozen)
                    throw new ValidationException(
                        $"Business partner {cardCode} is not an active supplier. "
                        + "A QC order takes a supplier that is valid and not frozen.");
            }
    }
}
