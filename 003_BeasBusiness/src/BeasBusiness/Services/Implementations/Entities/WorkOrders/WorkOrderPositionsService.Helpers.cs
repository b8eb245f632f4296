/*
 * Helper routines for work order positions. NextLineNumberAsync numbers a new position from the
 * company setup step and the current highest line. ResolveProjectTaskUidAsync maps a project and
 * task to a task key, and ReadPositionAsync turns that key back into a task number.
 * SyncHeaderItemCodeAsync keeps the header item in step with the first position. The records at
 * the end hold rows of follow-up documents.
 */
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.BeasSysSetup;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
    public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
    {
        #region Construction Methods -----------------------------------------------------------------------------------------------

          #region Copy Helpers

        // Mandantenvariable ohne Benutzerbezug lesen
        private Task<string?> ReadCompanySetupAsync(string variableId, CancellationToken ct)
        {
            return beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.VariableId.Trim() == variableId && s.User.Trim() == "")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);
        }

        // Arbeitsgang-Schrittweite aus Mandantenvariable `auftr_pos_schritt`; ohne gültigen
        // Eintrag die Standard-Schrittweite
        private async Task<int> NextLineNumberAsync(int docEntry, CancellationToken ct = default)
        {
            var setup = await ReadCompanySetupAsync("auftr_pos_schritt", ct);

            // A missing or unparsable value leaves step at 0: " 10 " gives 10, while "abc" or "-5"
            // fall through to the fallback step below.
            _ = int.TryParse(setup?.Trim(), out var step);
            if (step <= 0) step = FallbackLineNumberStep;

            // Casting to int? makes MaxAsync return null for a work order with no positions
            // instead of throwing.
            var highest = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .MaxAsync(x => (int?)x.LineNumber, ct);

            // With positions up to 30 and step 10 this returns 40; for the first position it
            // returns just the step.
            return (highest ?? 0) + step;
        }

        // Prjuid der Projektaufgabe über Projekt und Aufgabe; ohne Aufgabe kein Wert
        private async Task<int?> ResolveProjectTaskUidAsync(string? project, string? projectTask)
        {
            // Blank or whitespace tasks return null without a database query.
            if (string.IsNullOrWhiteSpace(projectTask))
                return null;

            return await beasContext.ProjectTasks.AsNoTracking()
                .Where(l => l.PrjCode == project && l.Task == projectTask)
                .Select(l => (int?)l.Prjuid)
                .FirstOrDefaultAsync();
        }

        // Den jetzt ersten Artikelcode der Satzfolge in den Auftragskopf eintragen -
        // nur bei wirklicher Abweichung
        private async Task SyncHeaderItemCodeAsync(int docEntry, WorkOrderDB header, CancellationToken ct = default)
        {
            // The query reads the database rather than tracked entities, so position inserts,
            // moves or deletes must be saved before this runs.
            var firstItemCode = await beasContext.WorkOrdersPositions.AsNoTracking()
                .Where(x => x.DocEntry == docEntry)
                .OrderBy(x => x.LineNumber)
                .Select(x => x.ItemCode)
                .FirstOrDefaultAsync(ct);

            // Null means no positions, or a first position without an item; the header is then
            // left as is.
            if (firstItemCode == null || firstItemCode == header.Item)
                return;

            header.Item = firstItemCode;
            // The header must be tracked by beasContext for the new item to persist, and this call
            // also saves any other pending changes in the context.
            await beasContext.SaveChangesAsync(ct);
        }

        private async Task EnsureExistsAsync(int docEntry, int lineNumber)
        {
            var exists = await beasContext.WorkOrdersPositions.AsNoTracking()
                .AnyAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber);

            // The exception carries the key pair so the caller can tell which position was
            // missing.
            if (!exists) throw new EntityNotFoundException("WORK_ORDER_POSITION", new object[] { docEntry, lineNumber });
        }

        // Arbeitsgang mit Projekt- und Hilfsfeldern anreichern; der Satz geht dabei nie an
        // die Datenbank zurück, die nachgezogenen Werte leben nur in der gelieferten Antwort
        private async Task<WorkOrderPositionDto> ReadPositionAsync(int docEntry, int lineNumber)
        {
            // FirstAsync throws if no row matches, so this expects an existing position.
            var position = await Get().Where(x => x.DocEntry == docEntry && x.LineNumber == lineNumber).FirstAsync();
            // The stored Documents text is parsed into the structured entries on the DTO.
            position.DocumentEntries = WorkOrderPositionDocumentsCodec.Parse(position.Documents);
            // The stored task key is turned back into its task number for display.
            position.ProjectTask = await GetTaskNumberAsync(position.ProjectTaskUid);

            return position;
        }

        #endregion

        #endregion -----------------------------------------------------------------------------------------------------------------

        #region Data Retrieval Methods ----------------------------------------------------------------------------------------------

          #region Nachgelagerte Belegdokumente

        /// <summary>
        /// A fixed 90-second span, shared by all instances as a static readonly field.
        /// </summary>
        private static readonly TimeSpan QuantityFollowUpBudget = TimeSpan.FromSeconds(90);

        /// <summary>
        /// One demand document line. OpenQuantity and ShipDate may be null.
        /// </summary>
        internal sealed record DemandDocumentRow(int DocEntry, int LineNum, int? DocNum, int? VisOrder,
            string? CardCode, string? CardName, decimal? OpenQuantity, DateTime? ShipDate);

        /// <summary>
        /// One delivery line. Unlike the demand row, Quantity is never null. BaseType, BaseEntry
        /// and BaseLine point to the line it was copied from.
        /// </summary>
        internal sealed record DemandDeliveryRow(int DocEntry, int LineNum, int? DocNum, DateTime? DocDate,
            string? WarehouseCode, decimal Quantity, int? BaseType, int? BaseEntry, int? BaseLine);

        internal sealed partial record PurchaseLineRow(string? Kind, int PosId, bool ForMaterial, int DocEntry,
            int? DocNum, int LineNum, int VisOrder, string? CardCode, string? CardName, DateTime? DocDate,
            decimal? Quantity, string? LineStatus, int? BaseType, int? BaseEntry, int? BaseLine, decimal? UnitsPerQuantity);

        #endregion

        #endregion -----------------------------------------------------------------------------------------------------------------
    }
}
