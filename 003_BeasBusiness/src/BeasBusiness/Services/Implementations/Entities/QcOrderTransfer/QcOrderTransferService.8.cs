using BeasBusiness.Data.Context;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService(BeasBusinessContext beasContext) : IQcOrderTransferRepository {

    /// <summary>Resolve and validate the target item and number of a changed line: the
    /// item must exist and be an inventory item; a batch- or serial-managed item needs a
    /// target number no longer than the allowed length, and a serial moves one piece.</summary>
    private async Task<ChangeTarget> ResolveChangeTargetAsync(QcOrderTransferLineRequestDto line, string prefix) {
        // A missing or all-blank item code is treated as absent, so whitespace alone never reaches
        // the lookup.
        string toItem = (line.ToItemCode ?? "").Trim();
        if (toItem == "") {
            throw new ArgumentException(prefix + "A target item is required.");
        }
        var item = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == toItem)
            .Select(i => new { i.ItemCode, i.ManageBatchNumbers, i.ManageSerialNumbers, i.InventoryItem })
            .FirstOrDefaultAsync();
        if (item is null) {
            throw new ArgumentException(prefix + "Target item '" + toItem + "' does not exist.");
        }
        // Only an explicit "N" rejects the item; any other flag value, including null, passes as
        // an inventory item.
        if (item.InventoryItem == "N") {
            throw new ArgumentException(prefix + "Target item '" + toItem + "' is not an inventory item.");
        }
        bool managesBatches = item.ManageBatchNumbers == "Y";
        bool managesSerials = item.ManageSerialNumbers == "Y";
        bool managed = managesBatches || managesSerials;
        string toNumber = (line.ToBatchNumber ?? "").Trim();
        // When an item is flagged for both, serial rules win: messages say "serial" and the
        // quantity must be 1.
        string kind = managesSerials ? "serial" : "batch";
        if (managed && toNumber == "") {
            throw new ArgumentException($"{prefix}Target item '{toItem}' is managed by {kind} numbers — a target {kind} number is required.");
        }
        // The length is checked after trimming, so surrounding spaces do not count.
        if (managed && toNumber.Length > MaxDistNumberLength) {
            throw new ArgumentException($"{prefix}The target {kind} number '{toNumber}' is longer than {MaxDistNumberLength} characters.");
        }
        if (managesSerials && line.Quantity != 1m) {
            throw new ArgumentException(prefix + "A serial number is one piece — the quantity must be 1.");
        }
        // The item code is right-trimmed because the stored code may carry trailing padding; an
        // unmanaged item always gets an empty number, so any number sent for it is dropped.
        return new ChangeTarget(item.ItemCode.TrimEnd(), managed ? toNumber : "", managesBatches, managesSerials);
    }
}
