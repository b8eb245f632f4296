/*
 * Builds lookup data for generating work orders from offer calculations, and turns the selected
 * precalculation productions into production orders. GetLookupsAsync merges active branches,
 * calculations from the sales client and resource names into one lookup object.
 * GenerateFromCalculationAsync checks the request against the local branch and the calculation,
 * loads the precalculation and its structures, then creates, enriches, integrates and reserves
 * stock for one order per selected production inside a single database transaction. After the
 * commit it queues sync jobs and starts background work.
 */
using BeasBusiness.Models;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.WorkOrders.FromCalculation;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrdersService : IWorkOrdersRepository
{
    /// <summary>
    /// Both remote lists are requested with perPage 5000, so only that first page is read; a null
    /// Data list becomes empty instead of failing.
    /// </summary>
    internal async Task<WorkOrderFromCalculationLookups> GetLookupsAsync(CancellationToken ct = default)
    {
        var branches = await _salesCalculationsClientApi.GetActiveBranchesAsync(cancellationToken: ct);
        var simpleResult = await _salesCalculationsClientApi.GetCalculationsAsync(perPage: 5000, cancellationToken: ct);
        // Only error-free rows of source type "OfferCalculation" are kept. The id falls back to
        // OfferSalesId when OfferCalculationId is not positive: OfferCalculationId 0 with
        // OfferSalesId 17 gives 17. An unparsable CreatedAt leaves StartDate at DateTime's default
        // value.
        var simples = (simpleResult.Data ?? new List<CalculationSimpleResponse>())
            .Where(s => s.SourceType == "OfferCalculation" && string.IsNullOrWhiteSpace(s.Error))
            .Select(s => new WorkOrderFromCalculationSimpleDto
            {
                CalculationId = s.OfferCalculationId > 0 ? s.OfferCalculationId : s.OfferSalesId,
                GroupCode = s.GroupNum.GetValueOrDefault(),
                Series = s.Series,
                BpCode = s.CardCode,
                CalculationName = s.CalculationName ?? "",
                StartDate = DateTime.TryParse(s.CreatedAt, out var dt) ? dt : default,
                OfferCalculationId = s.OfferCalculationId > 0 ? s.OfferCalculationId : s.OfferSalesId,
                OfferSalesId = s.OfferSalesId,
                DocEntry = s.OfferSalesIdDocEntry,
                IdBranch = s.IdBranch,
            })
            .ToList();
        var resourcesResult = await _manageConnection.GetResourcesAsync(perPage: 5000, cancellationToken: ct);
        var resources = resourcesResult.Data ?? new List<ResourcesListItemResponse>();

        // Machine suggestions drop blank resource names and are sorted; duplicates are not
        // removed.
        return new WorkOrderFromCalculationLookups
        {
            Branches = branches,
            CalculationsSimple = simples,
            MachineSuggestions = resources
                .Select(r => r.ResourceName)
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .OrderBy(s => s)
                .ToList(),
        };
    }

    /// <summary>
    /// Returns one result that lists every created order; SapOrder ends up holding the last one.
    /// Any failure rolls back the whole batch and rethrows the exception.
    /// </summary>
    public async Task<WorkOrderFromCalculationResultDto> GenerateFromCalculationAsync(int docEntry, WorkOrderFromCalculationRequestDto request, string? currentUser, CancellationToken ct = default)
    {
        if (request == null)
            throw new ArgumentException("Datos inválidos para generar la orden.");

        var configuration = await _configuration.VerifyGenerateOrderFromCalculation(ct);
        var localBranch = await _manageConnection.GetActiveBranchAsync(ct);
        // With no active branch the id is 0, so any selection whose IdBranch is not 0 is rejected
        // below.
        var idBranch = localBranch?.Id ?? 0;

        _precalculationBuilder.VerifyAccess(currentUser);
        var precalculationDbSource = await _connection.Context.Set<PrecalculationDB>().AsNoTracking().Where(x => x.OfferCalculationId == docEntry).Select(x => new { x.IdBranch, x.IdExcel, x.Version }).FirstOrDefaultAsync(ct);
        // Every selected production must belong to this branch and to the calculation docEntry;
        // one mismatch rejects the whole request before anything is written.
        var badRequest = request.SelectedPrecalculationPro.Where(x => x.IdBranch != idBranch).ToList();
        if (badRequest.Any())
            throw new ArgumentException("Hay producciones en la solicitud que no pertenecen a esta sede.");
        badRequest = request.SelectedPrecalculationPro.Where(x => x.IdCalculation != docEntry).ToList();
        if (badRequest.Any())
            throw new ArgumentException("Hay producciones en la solicitud que no pertenecen al cálculo que se está generando.");
        if (precalculationDbSource == null)
            throw new ArgumentException("No se encontró el precálculo seleccionado.");

        var precalculationSelected = await _precalculationBuilder.GetPrecalculationByExcelAndVersionAsync(precalculationDbSource.IdExcel, precalculationDbSource.Version, idBranch, ct).ConfigureAwait(false);
        if (precalculationSelected == null)
            throw new ArgumentException("No se encontró el precálculo seleccionado.");

        // Structures are tracked, so changes made to them while the orders are built can be saved
        // within the transaction opened next.
        var structures = await _connection.Context.Set<PrecalculationStructureDB>().AsTracking().Where(x => x.OfferCalculationId == docEntry).Where(x => x.SelectionOrderComponent == null || x.SelectionOrderComponent == ConfigurationToCreateOrder.CALCULO).ToListAsync(ct);
        await using IDbContextTransaction transaction = await _connection.Context.Database.BeginTransactionAsync();
        var result = new WorkOrderFromCalculationResult { Success = true, Message = "Órdenes generadas correctamente" };

        try
        {
            foreach (var selected in request.SelectedPrecalculationPro)
            {
                // Each selection gets its own input built from the shared precalculation,
                // configuration, version and branch.
                var input = GetWorkOrderFromCalculationInput(request, precalculationSelected, selected, configuration, docEntry, precalculationDbSource.Version, idBranch);
                var plainRouting = await GetRoutingAsync(input, structures, ct);
                // The clones are taken after GetRoutingAsync and are compared with the routing
                // later in GetStructuresOrder.
                var plainRoutingAux = structures.Select(x => x.ClonePlainRouting()).ToList();
                await FindWarehouseByItemAsync(input, new List<PrecalculationStructureDB>(), "", ct);
                // First throws when no routing row matches the group's material code; this happens
                // inside the try, so the batch is rolled back.
                CalculateQuantitiesRelatedToTheOrder(input, plainRouting.First(x => x.ParentOrderMaterialCode == input.PrecalculationGroup.OrderMaterialCode));
                var orderIsUpdateOrCanceled = input.PrecalculationGroup.OrderIsUpdateOrCanceled;
                // The settings come from the cache key or from the first settings row ordered by
                // Guid; they may be null when no row exists.
                var settings = await _connection.GetFromCacheOrDatabaseAsync<WorkOrderFromCalculationSettings?>("BEAS:WorkOrders:FromPreCalculation:Settings", async () =>
                {
                    var settings = await _connection.Context.Set<WorkOrderFromCalculationSettingsDB>().OrderBy(x => x.Guid).FirstOrDefaultAsync(ct).ConfigureAwait(false);
                    return settings?.ToDomain();
                });
                string warrning = "";

                result.SapOrder = null;
                // The SAP order must exist before the later steps, because they use its DocEntry.
                result.SapOrder = await CreateOrderProductionInSapAsync(plainRouting, input, ct);
                warrning = await _salesClientApi.SendUpdatedItemToSAPAsync(input.Request.OfferCalculationId, ct: ct);
                result.SapOrder.Suggestions = await GetSuggestionsAsync(result.SapOrder.DocEntry, ct).ConfigureAwait(false);
                result.SapOrder.Warning = await ValidateAvailableStockAsync(result.SapOrder.DocEntry, ct).ConfigureAwait(false);
                result.SapOrder.WarrningItemUpdated = warrning;
                result.SapOrder.OrderIsUpdatingOrCanceled = orderIsUpdateOrCanceled;
                result.SapOrder.Settings = settings;
                result.SapOrder.StructuresOrders = GetStructuresOrder(plainRouting, plainRoutingAux);
                result.SapOrder.ItemMasterDataOrders = GetItemMasterDataOrder(plainRouting);
                result.SapOrder.OperationsOrders = await GetOperationsOrders(plainRouting, input, ct).ConfigureAwait(false);
                // Integration runs only after the structures, item data and operations have been
                // attached to the order.
                await CreateOrderIntegrationSapAsync(result.SapOrder!, input, ct);
                await _warehouseService.ReserveStockAsync(result.SapOrder.DocEntry, currentUser, ct).ConfigureAwait(false);
                result.WorkOrdersCreated.Add(result.SapOrder);
            }
            await transaction.CommitAsync();
        }
        catch (Exception ex)
        {
            // sapex is null when the exception is not an ExceptionResult, so HasNonQuantityError
            // receives null.
            var sapex = ex as ExceptionResult;
            await transaction.RollbackAsync();
            // Unless HasNonQuantityError reports true, the dbo.PrecalculationDelete procedure is
            // also run for docEntry after the rollback.
            if (!HasNonQuantityError(sapex?.ErrorsString))
                await _connection.Context.Database.ExecuteSqlRawAsync("exec dbo.PrecalculationDelete @PrecalculationId", new DbParameter[] { new Microsoft.Data.SqlClient.SqlParameter("PrecalculationId", docEntry) }, ct);
            throw;
        }

        // Sync jobs are queued only after a successful commit, keyed by the precalculation's Guid.
        EnqueueWorkOrdersSyncJobs(precalculationSelected.Guid, result.WorkOrdersCreated);
        // The returned task is discarded, so this work runs without being awaited and its failures
        // do not reach the caller.
        _ = DoAsyncWork(precalculationSelected.IdMasterData!, true);
        result.WorkOrdersCount = result.WorkOrdersCreated.Count;

        return result;
    }
}
