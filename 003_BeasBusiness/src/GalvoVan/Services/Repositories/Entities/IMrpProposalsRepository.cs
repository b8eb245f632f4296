/*
 * Declares the MRP proposal workflow: preassigning proposals, splitting slots, and looking up link
 * lines, prices and defaults. It also creates requests, purchases, make orders and transfers.
 * Every method accepts a cancellation token that defaults to none. The request, purchase and make
 * creations take the acting user, while CreateTransferAsync does not.
 */
using BeasBusiness.Models.MrpProposal;

namespace BeasBusiness.Services.Repositories.Entities;

public interface IMrpProposalsRepository
{
    Task<IReadOnlyList<MrpProposalDto>> PreassignAsync(MrpPreassignRequestDto request, CancellationToken ct = default);

    /// <summary>
    /// The caller passes describeFailure, a function from an exception to a string, together with
    /// the request and the acting user.
    /// </summary>
    Task<MrpCreateRequestsResultDto> CreateRequestsAsync(MrpCreateRequestsDto request, string currentUser, global::System.Func<global::System.Exception, string> describeFailure, CancellationToken ct = default);

    /// <summary>
    /// Both arguments are optional, defaulting to a null item code and a zero quantity.
    /// </summary>
    Task<MrpMakeDefaultsDto> GetMakeDefaultsAsync(string? itemCode = null, decimal quantity = 0m, CancellationToken ct = default);

    Task<IReadOnlyList<MrpSplitSlotDto>> SplitSlotsAsync(MrpSplitSlotsRequestDto request, CancellationToken ct = default);

    Task<IReadOnlyList<MrpLinkLineDto>> GetLinkLinesAsync(string type, int docEntry, string itemCode, CancellationToken ct = default);

    /// <summary>
    /// Item, supplier and date are required, while quantity and agreementNumber are nullable.
    /// </summary>
    Task<MrpItemPriceDto> GetPriceAsync(string itemCode, string supplier, global::System.DateTime date, decimal? quantity, int? agreementNumber, CancellationToken ct = default);

    Task<MrpPurchaseResultDto> CreatePurchaseAsync(MrpPurchaseRequestDto request, string currentUser, CancellationToken ct = default);

    Task<MrpMakeResultDto> CreateMakeAsync(MrpMakeRequestDto request, string currentUser, CancellationToken ct = default);

    /// <summary>
    /// Defaults are requested per scenario id, together with an item code and an item version.
    /// </summary>
    Task<MrpTransferDefaultsDto> GetTransferDefaultsAsync(int scenarioId, string itemCode, string itemVersion, CancellationToken ct = default);

    Task<MrpTransferResultDto> CreateTransferAsync(MrpTransferRequestDto request, CancellationToken ct = default);
}
