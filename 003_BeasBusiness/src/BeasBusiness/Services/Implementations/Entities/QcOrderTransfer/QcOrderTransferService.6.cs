using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    /// <summary>
    /// Suggests the target warehouse and bin for a QC order after inspection; rejected selects the
    /// QCBAD rules, otherwise QCGOOD. Throws EntityNotFoundException when the order does not exist.
    /// </summary>
    public async Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected)
    {
        var order = await beasContext.QcOrders.AsNoTracking()
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new EntityNotFoundException("QC_ORDER", docEntry);

        // Values are right-trimmed so they compare equal to the trimmed rule codes below.
        var itemCode = order.ItemCode.TrimEnd();
        var cardCode = (order.CardCode ?? "").TrimEnd();
        var project = (order.Project ?? "").TrimEnd();
        var sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();

        var itemRule = await beasContext.Items.AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new { DefaultWarehouse = i.DefaultWarehouse, WareHouseRuleCode = i.WareHouseRuleCode })
            .FirstOrDefaultAsync();

        var defaultWarehouse = (itemRule?.DefaultWarehouse ?? "").TrimEnd();
        var ruleGroup = (itemRule?.WareHouseRuleCode ?? "").TrimEnd();
        var docType = rejected ? "QCBAD" : "QCGOOD";

        // Rule match: item rule ("I") or the item's group rule ("G"); an empty card, project or
        // from-warehouse on a rule acts as a wildcard.
        var rule = await beasContext.WarehouseRuleLines.AsNoTracking()
            .Where(r => r.DocType == docType
                        && ((r.Code == itemCode && r.Type == "I")
                            || (ruleGroup != "" && r.Code == ruleGroup && r.Type == "G"))
                        && ((r.CardCode ?? "") == "" || r.CardCode == cardCode)
                        && ((r.ProjectCode ?? "") == "" || r.ProjectCode == project)
                        && (r.WarehouseCode == defaultWarehouse
                            || (r.FromWarehouseCode ?? "") == ""
                            || r.FromWarehouseCode == sourceWarehouse))
            .OrderByDescending(r => r.Type)
            .ThenBy(r => r.SortId)
            .FirstOrDefaultAsync();

        // No matching rule falls back to the item's default warehouse, which is empty when the
        // item is missing.
        if (rule == null)
            return new QcOrderWarehouseProposalDto { ToWarehouse = defaultWarehouse };

        return new QcOrderWarehouseProposalDto
        {
            ToWarehouse = (rule.ToWarehouseCode ?? "").TrimEnd(),
            ToBin = (rule.ToBinCode ?? "").TrimEnd(),
            RuleId = (rule.RuleId ?? "").TrimEnd(),
            RuleCode = rule.Code.TrimEnd(),
            RuleType = rule.Type.TrimEnd(),
            Description = rule.Description ?? ""
        };
    }
}
