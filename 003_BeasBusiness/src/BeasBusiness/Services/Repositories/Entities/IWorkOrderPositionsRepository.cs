/*
 * Covers work-order positions, each addressed by the parent docEntry and a lineNumber. It gathers
 * read views (journals, goods movements, serial reservations, demands, purchases), a creation path
 * in which default-filling methods take and return WorkOrderPositionDto, and lifecycle actions
 * paired with check methods: CanDeleteAsync before DeleteAsync, CanCloseAsync before CloseAsync,
 * CheckQuantityChangeAsync for quantity edits. The structure methods MergeStructureAsync,
 * WhyNotNativeAsync and EnsureLegacyRefreshAsksNothingAsync take as scope the
 * WorkOrderPositionRefreshCheckDto that IWorkOrderPositionStructureRepository.CanRefreshAsync
 * returns. Every async member except GetTaskNumberAsync and UpdateAsync accepts an optional
 * cancellation token.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderPositionStructure;

namespace BeasBusiness.Services.Repositories.Entities
{
    public interface IWorkOrderPositionsRepository
    {
        IQueryable<WorkOrderPositionDto> Get();

        /// <summary>
        /// projectTaskUid is nullable, so a caller may ask without a task id.
        /// </summary>
        Task<string> GetTaskNumberAsync(int? projectTaskUid);

        /// <summary>
        /// Both calculation ids default to null, so callers may omit them.
        /// </summary>
        Task<List<WorkOrderPositionJournalDto>> GetJournalAsync(int docEntry, int lineNumber, int? calcHeaderId = null, int? calcNrId = null, CancellationToken ct = default);

        Task<List<WorkOrderPositionGoodsMovementDto>> GetGoodsMovementsAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<List<WorkOrderPositionBeasJournalDto>> GetBeasJournalAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<List<WorkOrderPositionSerialReservationDto>> GetSerialReservationsAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<List<WorkOrderPositionDemandDto>> GetDemandsAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<List<WorkOrderPositionPurchaseDocumentDto>> GetPurchasesAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        /// <summary>
        /// Takes only docEntry, as a new position has no lineNumber yet; it returns the same DTO
        /// type CreateAsync accepts.
        /// </summary>
        Task<WorkOrderPositionDto> GetCreateDefaultsAsync(int docEntry, CancellationToken ct = default);

        /// <summary>
        /// Takes and returns a position DTO, so item and quantity defaults can be chained on an
        /// unsaved position before CreateAsync.
        /// </summary>
        Task<WorkOrderPositionDto> ApplyItemDefaultsAsync(WorkOrderPositionDto dto, CancellationToken ct = default);

        Task<WorkOrderPositionDto> ApplyQuantityDefaultsAsync(WorkOrderPositionDto dto, CancellationToken ct = default);

        /// <summary>
        /// The new position's lineNumber is not a parameter; only the parent docEntry is passed.
        /// </summary>
        Task<WorkOrderPositionDto> CreateAsync(int docEntry, WorkOrderPositionDto dto, string currentUser, CancellationToken ct = default);

        /// <summary>
        /// Returns a check DTO the caller can inspect before calling DeleteAsync.
        /// </summary>
        Task<WorkOrderPositionDeleteCheckDto> CanDeleteAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task DeleteAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);

        /// <summary>
        /// No cancellation token here, unlike most async members of this interface.
        /// </summary>
        Task<WorkOrderPositionDto> UpdateAsync(int docEntry, int lineNumber, WorkOrderPositionDto dto, string currentUser);

        /// <summary>
        /// Works from an item code and quantity alone, not from a position key.
        /// </summary>
        Task<decimal> CalculateCutOffQuantityAsync(string itemCode, decimal quantity, CancellationToken ct = default);

        Task<WorkOrderPositionQuantityChangeCheckDto> CheckQuantityChangeAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<WorkOrderPositionCloseCheckDto> CanCloseAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        /// <summary>
        /// closeSubAssemblies defaults to false; callers pass true to include sub-assemblies.
        /// </summary>
        Task<WorkOrderPositionDto> CloseAsync(int docEntry, int lineNumber, string currentUser, bool closeSubAssemblies = false, CancellationToken ct = default);

        /// <summary>
        /// resetBomAndRouting has no default, so each caller must choose it explicitly.
        /// </summary>
        Task<WorkOrderPositionDto> ReopenAsync(int docEntry, int lineNumber, bool resetBomAndRouting, string currentUser, CancellationToken ct = default);

        Task<WorkOrderPositionDto> ClearWipAccountAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        Task<WorkOrderPositionDto> RefreshAssemblyQuantityAsync(int docEntry, int lineNumber, CancellationToken ct = default);

        /// <summary>
        /// Takes no scope, unlike the three structure methods below, which receive a
        /// WorkOrderPositionRefreshCheckDto.
        /// </summary>
        Task<string> RebuildStructureAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);

        Task<string> MergeStructureAsync(int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope, string currentUser, CancellationToken ct = default);

        Task<string> WhyNotNativeAsync(int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope, CancellationToken ct = default);

        /// <summary>
        /// Returns no value; its outcome reaches the caller only as task completion or fault.
        /// </summary>
        Task EnsureLegacyRefreshAsksNothingAsync(int docEntry, int lineNumber, WorkOrderPositionRefreshCheckDto scope, CancellationToken ct = default);

        Task<WorkOrderPositionDto> PrintAsync(int docEntry, int lineNumber, string outputType, string printer, bool setPrintFlag, CancellationToken ct = default);

        /// <summary>
        /// Returns a position DTO and, like CreateAsync, takes the acting user.
        /// </summary>
        Task<WorkOrderPositionDto> CopyAsync(int docEntry, int lineNumber, string currentUser, CancellationToken ct = default);
    }
}
