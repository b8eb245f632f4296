/*
 * Calls a Service Layer action on one quality control order and turns its JSON reply into a
 * proposal of source and target warehouses and bins. The rejected flag picks both the creation
 * type sent and the order type put on the result. A reply whose Success field is not "Y" becomes a
 * DataProcessException that carries the returned error text.
 */
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    /// <summary>
    /// Aktarma için sevk yeri önerisi.
    /// </summary>
    public async Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected)
    {
        string form = rejected ? "STB" : "QCASTB";
        // The action runs as a POST on the order addressed by docEntry, and only the reply's
        // Payload string is parsed.
        string created = (await ServiceLayerClient.ExecuteAsync(
            $"QualityControlOrders({docEntry})/BEAS.SDSiparisToBeasTransfer",
            HttpVerb.POST, new { CreationType = form })).Payload;
        using JsonDocument doc = JsonDocument.Parse(created);
        // A null Success or strErrMsg becomes an empty string, so the Trim and the check below
        // never see null. GetProperty throws if either key is missing.
        string success = doc.RootElement.GetProperty("Success").GetString() ?? "";
        string strErrMsg = doc.RootElement.GetProperty("strErrMsg").GetString() ?? "";
        // Trim lets padded values such as "Y " count as success.
        if (success.Trim() != "Y")
            throw new DataProcessException(strErrMsg);

        // strErrMsg is kept as Message even on success, so any text the action returns still
        // reaches the caller.
        return new QcOrderWarehouseProposalDto
        {
            OrderType = rejected ? QcOrderTransferBaseTypeCodes.Reject : QcOrderTransferBaseTypeCodes.Sevk,
            SourceWarehouse = doc.RootElement.GetProperty("fromBins").GetString(),
            SourceBinCode = doc.RootElement.GetProperty("fromBinsCode").GetString(),
            TargetWarehouse = doc.RootElement.GetProperty("belongsTo").GetString(),
            TargetBinCode = doc.RootElement.GetProperty("toBins").GetString(),
            SourceBinAbsEntry = ReadInt(doc, "fromBinsAbsEntry"),
            TargetBinAbsEntry = ReadInt(doc, "toBinsAbsEntry"),
            Message = strErrMsg,
        };
    }
}
