/*
 * Books the stock movement for a QC order's batch as a goods issue, purchase return, stock
 * transfer or transfer request through the SAP Service Layer client, and reports and proposes data
 * for that step. TransferAsync loads the order, checks its state, the requested document type and
 * the target warehouse, then caps the quantity by the remaining planned quantity and the batch
 * stock in the source warehouse. It posts one document with a single line for the order's batch
 * and reads the new DocEntry from the response. Once the transferred total reaches the planned
 * quantity, the order's MaterialTransfer flag is set to 2 and saved. GetTransferInfoAsync reports
 * the same planned, transferred and remaining figures, and GetWarehouseProposalAsync picks a
 * target warehouse from warehouse rule lines or the item's default warehouse.
 */
using System.Text.Json;
using BeasBusiness.Data;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderBatchWarehouse;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Models.Warehouse.WarehouseRule;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    private readonly BeasDbContext beasContext;
    private readonly ISapServiceLayerClient sapClient;
    private readonly IQcOrderBatchWarehousesRepository batchWarehousesService;

    /// <summary>
    /// Holds both base-type markers that TransferAsync writes on document lines: "QB" for rejected
    /// material, "QC" otherwise.
    /// </summary>
    private static readonly string[] QcBaseTypes = { "QC", "QB" };

    public QcOrderTransferService(
        BeasDbContext beasContext,
        ISapServiceLayerClient sapClient,
        IQcOrderBatchWarehousesRepository batchWarehousesService)
    {
        this.beasContext            = beasContext;
        this.sapClient              = sapClient;
        this.batchWarehousesService = batchWarehousesService;
    }

    /// <summary>
    /// Validation runs in a fixed order, so the first failing check decides the exception: a
    /// missing order gives KeyNotFoundException, bad request input gives ArgumentException, and an
    /// order state that forbids the booking gives InvalidOperationException.
    /// </summary>
    public async Task<QcOrderTransferResultDto> TransferAsync(int docEntry, QcOrderTransferRequestDto request)
    {
        // Loaded with change tracking, unlike the other queries, because the MaterialTransfer flag
        // on this entity may be changed and saved at the end.
        QcOrderDB order = await beasContext.QcOrders.FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new KeyNotFoundException($"QC Order with DocEntry '{docEntry}' not found.");

        if (order.ClosedFlag == "J")
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' is closed.");
        }

        if (order.MaterialTransfer == 2)
        {
            throw new InvalidOperationException($"The material transfer for QC Order '{docEntry}' is already booked.");
        }

        // Only a flag of exactly 1 gets past here; 2 was rejected above, and null or any other
        // value is rejected now.
        if (order.MaterialTransfer != 1)
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' does not require a material transfer.");
        }

        // Trailing spaces are removed first, so a value of only spaces counts as empty.
        string batchNumber = (order.BatchNumber ?? "").TrimEnd();
        if (batchNumber == "")
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' has no batch to transfer.");
        }

        string sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();
        if (sourceWarehouse == "")
        {
            throw new InvalidOperationException($"QC Order '{docEntry}' has no source warehouse (WhsCode_ORG).");
        }

        // Exactly one of these four flags can be true; the document type is matched without regard
        // to case.
        bool isIssue    = string.Equals(request.DocumentType, "Issue", StringComparison.OrdinalIgnoreCase);
        bool isPoReturn = string.Equals(request.DocumentType, "PoReturn", StringComparison.OrdinalIgnoreCase);
        bool isTransfer = string.Equals(request.DocumentType, "Transfer", StringComparison.OrdinalIgnoreCase);
        bool isTransferRequest = string.Equals(request.DocumentType, "TransferRequest", StringComparison.OrdinalIgnoreCase);

        if (!isIssue && !isPoReturn && !isTransfer && !isTransferRequest)
        {
            throw new ArgumentException($"Unknown document type '{request.DocumentType}' — expected 'Transfer', 'Issue', 'PoReturn' or 'TransferRequest'.");
        }

        string vendor = (order.CardCode ?? "").TrimEnd();
        if (isPoReturn)
        {
            // Only orders whose BaseType trims to "20" can be returned to the vendor; the other
            // document types skip this and the vendor check.
            if ((order.BaseType ?? "").Trim() != "20")
            {
                throw new InvalidOperationException($"QC Order '{docEntry}' was not created from a goods receipt PO — a purchase return is not possible.");
            }
            if (vendor == "")
            {
                throw new InvalidOperationException($"QC Order '{docEntry}' has no vendor (CardCode) for the purchase return.");
            }
        }

        string targetWarehouse = (request.ToWarehouse ?? "").Trim();
        // Issues and purchase returns ignore ToWarehouse, so it is only checked for the two
        // transfer kinds.
        if (isTransfer || isTransferRequest)
        {
            if (targetWarehouse == "")
            {
                throw new ArgumentException("A target warehouse is required.");
            }
            if (targetWarehouse == sourceWarehouse)
            {
                throw new ArgumentException("The target warehouse cannot be identical to the source warehouse.");
            }

            // Read without tracking, since only the warehouse's existence and its bin flag are
            // needed.
            WarehouseDB target = await beasContext.Warehouses.AsNoTracking()
                .FirstOrDefaultAsync(w => w.WhsCode == targetWarehouse)
                ?? throw new ArgumentException($"Target warehouse '{targetWarehouse}' does not exist.");

            if (target.BinActivated == "Y")
            {
                throw new ArgumentException($"Target warehouse '{targetWarehouse}' is bin-managed, which is not supported for QC transfers.");
            }
        }

        // Remaining = planned quantity minus quantities already transferred.
        decimal planned = order.Quantity ?? 0m;
        // Clamped at zero so an over-transferred order yields 0 rather than a negative remainder.
        decimal remaining = Math.Max(planned - GetTransferredTotal(docEntry), 0m);

        // Against the source warehouse, the maximum is the smaller of remaining and the batch stock there.
        decimal batchStock = batchWarehousesService.Get(docEntry)
            .Where(w => w.WhsCode == sourceWarehouse)
            .Sum(w => w.Quantity ?? 0m);
        // Example: planned 100, already transferred 30, so remaining is 70; with 50 of the batch
        // in the source warehouse the maximum is 50, and a request for 60 is rejected.
        decimal maxQuantity = Math.Min(remaining, batchStock);

        // If maxQuantity is 0, every quantity fails this check.
        if (request.Quantity <= 0 || request.Quantity > maxQuantity)
        {
            throw new ArgumentException($"Quantity must be greater than 0 and at most {maxQuantity} (the smaller of the remaining planned quantity and the batch stock in '{sourceWarehouse}').");
        }

        string baseType = request.Rejected ? "QB" : "QC";
        // A missing posting date leaves DocDate null; a blank remark leaves Comments null.
        string? postingDate = request.PostingDate?.ToString("yyyy-MM-dd");
        string? comments = string.IsNullOrWhiteSpace(request.Remarks) ? null : request.Remarks.Trim();

        int createdDocEntry;
        if (isIssue || isPoReturn)
        {
            SapGoodsIssueLineDto line = new SapGoodsIssueLineDto
            {
                ItemCode      = order.ItemCode.TrimEnd(),
                Quantity      = request.Quantity,
                WarehouseCode = sourceWarehouse,
                U_beas_basetype     = baseType,
                U_beas_basedocentry = docEntry,
                U_beas_baseline     = 0,
                BatchNumbers  = new List<SapStockTransferBatchDto>
                {
                    new SapStockTransferBatchDto { BatchNumber = batchNumber, Quantity = request.Quantity }
                }
            };
            if (isPoReturn)
            {
                SapPurchaseReturnDto ret = new SapPurchaseReturnDto
                {
                    CardCode      = vendor,
                    DocDate       = postingDate,
                    Comments      = comments,
                    DocumentLines = new List<SapGoodsIssueLineDto> { line }
                };
                using JsonDocument created = await sapClient.PostAndReadAsync("PurchaseReturns", ret);
                createdDocEntry = ReadDocEntry(created);
            }
            else
            {
                SapGoodsIssueDto issue = new SapGoodsIssueDto
                {
                    DocDate       = postingDate,
                    Comments      = comments,
                    DocumentLines = new List<SapGoodsIssueLineDto> { line }
                };
                using JsonDocument created = await sapClient.PostAndReadAsync("InventoryGenExits", issue);
                createdDocEntry = ReadDocEntry(created);
            }
        }
        else
        {
            // No FromBinAbsEntry/ToBinAbsEntry: bin-managed target warehouses are rejected above.
            SapStockTransferDto transfer = new SapStockTransferDto
            {
                FromWarehouse = sourceWarehouse,
                ToWarehouse   = targetWarehouse,
                DocDate       = postingDate,
                Comments      = comments,
                StockTransferLines = new List<SapStockTransferLineDto>
                {
                    new SapStockTransferLineDto
                    {
                        ItemCode          = order.ItemCode.TrimEnd(),
                        Quantity          = request.Quantity,
                        WarehouseCode     = targetWarehouse,
                        FromWarehouseCode = sourceWarehouse,
                        U_beas_basetype     = baseType,
                        U_beas_basedocentry = docEntry,
                        U_beas_baseline     = 0,
                        BatchNumbers      = new List<SapStockTransferBatchDto>
                        {
                            new SapStockTransferBatchDto { BatchNumber = batchNumber, Quantity = request.Quantity }
                        }
                    }
                }
            };
            // Both transfer kinds send the same payload and differ only in the endpoint.
            string endpoint = isTransferRequest ? "InventoryTransferRequests" : "StockTransfers";
            using JsonDocument created = await sapClient.PostAndReadAsync(endpoint, transfer);
            // The response is disposed at the end of this block, so the DocEntry is read into an
            // int before that.
            createdDocEntry = ReadDocEntry(created);
        }

        // Read again after posting instead of reusing the earlier figure, so the returned quantity
        // and the completion check use the current total.
        decimal transferredTotal = GetTransferredTotal(docEntry);

        // If the whole planned quantity has been transferred, mark the material transfer as done.
        if (transferredTotal >= planned)
        {
            // SaveChangesAsync runs only on completion; otherwise nothing is written to the Beas
            // database, the flag stays 1 and the result reports 1.
            order.MaterialTransfer = 2;
            await beasContext.SaveChangesAsync();
        }

        return new QcOrderTransferResultDto
        {
            StockTransferDocEntry = createdDocEntry,
            TransferredQuantity   = transferredTotal,
            MaterialTransfer      = order.MaterialTransfer ?? 1
        };
    }

    /// <summary>
    /// Remaining here is clamped at zero like in TransferAsync, but it is not limited by batch
    /// stock, so it can be larger than the quantity TransferAsync accepts.
    /// </summary>
    public async Task<QcOrderTransferInfoDto> GetTransferInfoAsync(int docEntry)
    {
        QcOrderDB order = await beasContext.QcOrders.AsNoTracking().FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new KeyNotFoundException($"QC Order with DocEntry '{docEntry}' not found.");

        decimal planned     = order.Quantity ?? 0m;
        decimal transferred = GetTransferredTotal(docEntry);

        return new QcOrderTransferInfoDto
        {
            PlannedQuantity = planned,
            TransferredQuantity = transferred,
            RemainingQuantity = Math.Max(planned - transferred, 0m)
        };
    }

    public async Task<QcOrderWarehouseProposalDto> GetWarehouseProposalAsync(int docEntry, bool rejected)
    {
        QcOrderDB order = await beasContext.QcOrders
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.DocEntry == docEntry)
            ?? throw new KeyNotFoundException($"QC Order with DocEntry '{docEntry}' not found.");

        string itemCode        = order.ItemCode.TrimEnd();
        string cardCode        = (order.CardCode ?? "").TrimEnd();
        string project         = (order.Project ?? "").TrimEnd();
        string sourceWarehouse = (order.OriginalWarehouse ?? "").TrimEnd();

        // With no matching item, default warehouse and rule group both stay empty, so only
        // item-level rules can match, and without one an empty warehouse is proposed.
        var item = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => new { i.DefaultWarehouse, i.WareHouseRuleCode })
            .FirstOrDefaultAsync();

        string defaultWarehouse = (item?.DefaultWarehouse ?? "").TrimEnd();
        string ruleGroup        = (item?.WareHouseRuleCode ?? "").TrimEnd();

        // QCGOOD rules apply to accepted material, QCBAD rules to rejected material;
        // without a matching rule line the item's default warehouse is proposed.
        string docType = rejected ? "QCBAD" : "QCGOOD";

        // A rule line matches by item ("I") or by the item's rule group ("G", skipped when the
        // group is empty). An empty card or project code on the line matches any order. The
        // warehouse condition passes when the line's warehouse is the default warehouse, it has no
        // source warehouse, or its source warehouse is the order's source warehouse.
        WarehouseRuleLineDB? rule = await beasContext.WarehouseRuleLines
            .AsNoTracking()
            .Where(r => r.DocType == docType
                        && ((r.Code == itemCode && r.Type == "I") || (ruleGroup != "" && r.Code == ruleGroup && r.Type == "G"))
                        && ((r.CardCode ?? "") == "" || r.CardCode == cardCode)
                        && ((r.ProjectCode ?? "") == "" || r.ProjectCode == project)
                        && (r.WarehouseCode == defaultWarehouse || (r.FromWarehouseCode ?? "") == "" || r.FromWarehouseCode == sourceWarehouse))
            .OrderByDescending(r => r.Type)
            .ThenBy(r => r.SortId)
            .FirstOrDefaultAsync();

        // A matching rule's target is used as it stands, even if empty; the default warehouse is
        // only the fallback when no line matches.
        return rule == null
            ? new QcOrderWarehouseProposalDto { ToWarehouse = defaultWarehouse }
            : new QcOrderWarehouseProposalDto
            {
                ToWarehouse = (rule.ToWarehouseCode ?? "").TrimEnd(),
                ToBin       = (rule.ToBinCode ?? "").TrimEnd(),
                RuleId      = (rule.RuleId ?? "").TrimEnd(),
                Description = rule.Description ?? ""
            };
    }

    private static int ReadDocEntry(JsonDocument created)
    {
        // Returns 0 when the response has no DocEntry property; GetInt32 throws if the property is
        // not a number that fits an int.
        return created.RootElement.TryGetProperty("DocEntry", out JsonElement docEntry) ? docEntry.GetInt32() : 0;
    }
}
