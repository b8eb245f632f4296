/*
 * Lists QC samples (order measurement rows) and changes, releases or deletes one sample.
 * BuildQuery joins each sample to its order header, adds block-reason, valuation and
 * inspection-plan catalogue values and counts the sample's measure points. UpdateStatusAsync
 * validates the request against the order and the general inspection plan. It then applies
 * catalogue ids, texts and UDFs, the inspection flag and the release, and saves. Where the sample
 * ends with flag F and Release 1, it runs the order release roll-up and saves again before
 * committing. The batch release and the read-back of the result come after the commit;
 * ReleaseAsync pre-checks and then delegates to UpdateStatusAsync.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using BeasBusiness.Data;
using BeasBusiness.Models.QcInspectionPlan;
using BeasBusiness.Models.QcOrder;
using BeasBusiness.Models.QcOrder.QcOrderLine;
using BeasBusiness.Models.QcOrder.QcOrderMeasurement;
using BeasBusiness.Models.QcSample;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Implementations.Entities.QcOrders;
using BeasBusiness.Services.Repositories.Entities;

namespace BeasBusiness.Services.Implementations.Entities.QcSamples
{
    public partial class QcSamplesService : IQcSamplesRepository
    {
        // F = Released — the one flag value that triggers the release roll-up
        // and the optional batch release
        private const string ReleasedFlag = "F";

        /// <summary>
        /// Written as the release station by StampRelease on every release this service stamps.
        /// </summary>
        private const string ReleaseStationId = "WEB";

        // every Inspection Flag the client can offer. "A" (Pending) is not set
        // through this API; it collapses to open
        private static readonly string[] InspectionFlags = ["O", "E", "F", "I", "R"];

        private readonly BeasDbContext beasContext;
        private readonly IQcOrderBatchOptionsRepository batchOptions;
        /// <summary>
        /// Built in the constructor on the same context instance as the rest of the service; it
        /// resolves catalogue ids and answers whether a block reason blocks release.
        /// </summary>
        private readonly QcStatusCatalogLookup catalogLookup;

        public QcSamplesService(BeasDbContext beasContext, IQcOrderBatchOptionsRepository batchOptions)
        {
            this.beasContext = beasContext;
            this.batchOptions = batchOptions;
            this.catalogLookup = new QcStatusCatalogLookup(beasContext);
        }

        /// <summary>
        /// Public listing: only samples whose order's InspectionOrder has a general plan
        /// (CustomerId "") appear.
        /// </summary>
        public IQueryable<QcSampleDto> Get() => BuildQuery(excludeQtcSubLines: true);

        /// <summary>
        /// Used for the read-back after an update, so a sample whose order has no general plan is
        /// still found by FirstAsync instead of making it throw.
        /// </summary>
        private IQueryable<QcSampleDto> GetIncludingSamplesWithoutAPlan() => BuildQuery(excludeQtcSubLines: false);

        // Samples with their order header, catalogue looks and measure-point counts. With
        // excludeQtcSubLines only samples whose order has a general inspection plan are listed.
        private IQueryable<QcSampleDto> BuildQuery(bool excludeQtcSubLines) =>
            from m in beasContext.QcOrderMeasurements.AsNoTracking()
            join o in beasContext.QcOrders.AsNoTracking()
                on new { m.ChargeId, m.DocumentNumber } equals new { o.ChargeId, o.DocumentNumber }
            let plan = beasContext.QcInspectionPlans.FirstOrDefault(p => p.ItemCode == o.InspectionOrder && p.CustomerId == "")
            where !excludeQtcSubLines || plan != null
            let block = beasContext.QcBlockageReasons.FirstOrDefault(b => b.Code == m.BlockReasonId)
            let valuation = beasContext.QcValuations.FirstOrDefault(v => v.ValuationId == m.ValuationId)
            select new QcSampleDto
            {
                // In the counts below a line's Relevant of null counts as "J" and its Release of
                // null as 0. Take three relevant lines with Ok "", "N", "J" and Release 1, null,
                // 1: OpenMeasurePoints 1, ErrorMeasurePoints 1, OpenReleasePoints 1. LastChange
                // falls back to the creation time when the row was never modified.
                DocumentNumber = m.DocumentNumber,
                ItemCode = o.ItemCode,
                DrawingNumber = o.DrawingNumber,
                Type = o.Type,
                InspectionOrder = o.InspectionOrder,
                BatchNumber = o.BatchNumber,
                ChargeId = m.ChargeId,
                NodeId = m.NodeId,
                Info = o.Info,
                ProductionDocEntry = m.ProductionDocEntry,
                ProductionPositionId = m.ProductionPositionId,
                ProductionPosId = m.ProductionPosId,
                ClosedFlag = o.ClosedFlag,
                OrderNodeId = o.NodeId,
                UDF1 = m.UDF1,
                UDF2 = m.UDF2,
                UDF3 = m.UDF3,
                UDF4 = m.UDF4,
                ProductionMeasurement = m.ProductionMeasurement,
                InspectionFlag = m.InspectionFlag,
                BlockReason = m.BlockReason,
                BlockReasonId = m.BlockReasonId,
                ValuationId = m.ValuationId,
                ValuationText = m.ValuationText,
                ReleaseAutomatic = m.ReleaseAutomatic,
                Release = m.Release,
                ReleasePersonId = m.ReleasePersonId,
                ReleasePersonName = m.ReleasePersonName,
                ReleaseStationId = m.ReleaseStationId,
                ReleaseDate = m.ReleaseDate,
                DocEntry = m.DocEntry,
                DistNumber = m.DistNumber,
                CreatedTimestamp = m.CreatedTimestamp,
                CreatedUser = m.CreatedUser,
                ModifiedTimestamp = m.ModifiedTimestamp,
                ModifiedUser = m.ModifiedUser,
                BlockReasonBitmap = block == null ? null : block.Bitmap,
                BlockReasonColorId = block == null ? null : block.ColorId,
                BlockReasonReleaseBlock = block == null ? null : block.ReleaseBlock,
                ValuationBitmap = valuation == null ? null : valuation.Bitmap,
                ValuationColorId = valuation == null ? null : valuation.ColorId,
                InspectionPlanGroupId = plan == null ? null : plan.GroupId,
                InspectionPlanColorId = plan == null ? null : plan.ColorId,
                OpenMeasurePoints = beasContext.QcOrderLines.Count(l => l.ChargeId == m.ChargeId && l.DocumentNumber == m.DocumentNumber && l.NodeId == m.NodeId && (l.Relevant ?? "J") == "J"
                    && (l.Ok ?? "") == ""),
                ErrorMeasurePoints = beasContext.QcOrderLines.Count(l => l.ChargeId == m.ChargeId && l.DocumentNumber == m.DocumentNumber && l.NodeId == m.NodeId && (l.Relevant ?? "J") == "J"
                    && l.Ok == "N"),
                OpenReleasePoints = beasContext.QcOrderLines.Count(l => l.ChargeId == m.ChargeId && l.DocumentNumber == m.DocumentNumber && l.NodeId == m.NodeId && (l.Relevant ?? "J") == "J"
                    && (l.Release ?? 0) != 1),
                LastChange = m.ModifiedTimestamp ?? m.CreatedTimestamp,
            };

        /// <summary>
        /// Quick release: checks the sample exists, the order is not closed and the sample is not
        /// yet released, then asks UpdateStatusAsync for Release = true alone. That call sends no
        /// flag, so the sample's flag must already be F or ApplyReleaseAsync rejects it.
        /// </summary>
        public async Task<QcSampleDto> ReleaseAsync(string chargeId, int documentNumber, string nodeId, string currentUser)
        {
            var sample = await beasContext.QcOrderMeasurements
                             .FirstOrDefaultAsync(m => m.ChargeId == chargeId && m.DocumentNumber == documentNumber && m.NodeId == nodeId)
                         ?? throw new EntityNotFoundException("QC_SAMPLE", chargeId, documentNumber, nodeId);

            // No state change of the sample is possible once the parent order is Closed.
            QcOrderDB parentOrder = await beasContext.QcOrders.AsNoTracking()
                                        .FirstOrDefaultAsync(o => o.ChargeId == chargeId && o.DocumentNumber == documentNumber)
                                    ?? throw new EntityNotFoundException("QC_ORDER", chargeId, documentNumber);
            // QcOrderFlags.IsClosed decides what counts as closed; UpdateStatusAsync repeats this
            // check inside its transaction.
            if (QcOrderFlags.IsClosed(parentOrder.ClosedFlag))
            {
                throw new InvalidOperationException(
                    $"QC sample '{nodeId}' on '{chargeId}/{documentNumber}': QC Order Closed. Not possible to change Release Flag");
            }

            // A null Release fails ">= 1", so null and 0 both pass as unreleased.
            if (sample.Release >= 1)
            {
                throw new InvalidOperationException("This sample has already been released.");
            }

            return await UpdateStatusAsync(
                chargeId,
                documentNumber,
                nodeId,
                new QcSampleStatusDto { Release = true },
                currentUser);
        }

        public async Task<QcSampleDto> UpdateStatusAsync(
            string chargeId,
            int documentNumber,
            string nodeId,
            QcSampleStatusDto changes,
            string currentUser)
        {
            // On relational providers every read and both saves run in one serializable
            // transaction. Other providers get null and run the same steps with no transaction.
            var transaction = beasContext.Database.IsRelational()
                ? await beasContext.Database.BeginTransactionAsync(global::System.Data.IsolationLevel.Serializable)
                : null;
            // The finally disposes the transaction on every path; a transaction disposed without
            // CommitAsync is rolled back, so any throw below undoes the saves.
            try
            {
                QcOrderMeasurementDB sample = await beasContext.QcOrderMeasurements
                                                  .FirstOrDefaultAsync(m =>
                                                      m.ChargeId == chargeId &&
                                                      m.DocumentNumber == documentNumber &&
                                                      m.NodeId == nodeId)
                                              ?? throw new EntityNotFoundException("QC_SAMPLE", chargeId, documentNumber, nodeId);

                // Read with tracking, unlike in ReleaseAsync, because the roll-up receives this
                // order and may change it.
                QcOrderDB order = await this.beasContext.QcOrders.FirstOrDefaultAsync(o =>
                                     o.ChargeId == chargeId && o.DocumentNumber == documentNumber)
                                  ?? throw new EntityNotFoundException("QC_ORDER", chargeId, documentNumber);
                // The roll-up is always against the order's single header row — an order
                // with several header rows is not changed here.
                if (await this.beasContext.QcOrders.CountAsync(o => o.ChargeId == chargeId && o.DocumentNumber == documentNumber) > 1)
                {
                    throw new InvalidOperationException(
                        $"QC Order '{chargeId}' has several generations; its samples cannot be changed here.");
                }
                // Checked again here so the rule holds inside the transaction as well as in
                // ReleaseAsync.
                if (QcOrderFlags.IsClosed(order.ClosedFlag))
                {
                    throw new InvalidOperationException(
                        $"QC sample '{nodeId}' on '{chargeId}/{documentNumber}': QC Order Closed. Not possible to change Release Flag");
                }

                // the Inspection Flag this request asks for, validated up front (null = not asked)
                string? requestedFlag = changes.InspectionFlag == null ? null : ValidInspectionFlag(changes.InspectionFlag);

                // A released order no longer takes changes of flag, release or block reason.
                // Free comment/UDF edits pass.
                if (order.Release >= 1 && ChangesReleaseOrBlockage(requestedFlag, changes, sample))
                {
                    // The flag was validated and normalised just above, so an unknown flag fails
                    // with a ValidationException before this check runs.
                    throw new InvalidOperationException(
                        $"QC sample '{nodeId}' on '{chargeId}/{documentNumber}': QC Order Released. Not possible to change Release Flag or Block Reason");
                }
                // Release 2 can never be taken back through this API
                if (changes.Release is false)
                {
                    // Rejected whatever the sample's current state; reopening goes through an
                    // inspection flag other than F, which clears the release.
                    throw new ArgumentException("Release 2 cannot be taken back on its own; set Release 1 to another state to reopen the sample.");
                }

                // Only the general plan (CustomerId "") counts. It is read without tracking
                // because it is only consulted.
                QcInspectionPlanDB? plan = await this.beasContext.QcInspectionPlans.AsNoTracking().FirstOrDefaultAsync(p =>
                    p.ItemCode == order.InspectionOrder && p.CustomerId == "");

                // a release or a Released flag needs the inspection plan
                if (plan == null && (changes.Release is true || requestedFlag == ReleasedFlag))
                {
                    // Without a plan, pure text, UDF, catalogue and non-F flag changes still go
                    // through.
                    throw new InvalidOperationException(
                        $"Inspection plan '{order.InspectionOrder}' of QC Order '{chargeId}' not found.");
                }

                // One "now" for all of the call's timestamps.
                DateTime now = DateTime.Now;

                // texts and catalogues follow their id
                if (changes.BlockReasonId != null && QcStatusCatalogLookup.CodeChanged(sample.BlockReasonId, changes.BlockReasonId))
                {
                    (string blockReasonId, string blockReason)? block = await catalogLookup.ResolveBlockReasonAsync(changes.BlockReasonId);
                    // A null lookup result clears both the id and the text.
                    sample.BlockReasonId = block?.blockReasonId;
                    sample.BlockReason = block?.blockReason;
                }
                if (changes.ValuationId != null && QcStatusCatalogLookup.CodeChanged(sample.ValuationId, changes.ValuationId))
                {
                    (string valuationId, string text)? valuation = await catalogLookup.ResolveValuationAsync(changes.ValuationId);
                    // Same rule as the block reason: a null result clears id and text together.
                    sample.ValuationId = valuation?.valuationId;
                    sample.ValuationText = valuation?.text;
                }
                // Runs after the catalogue lookups, so a BlockReason or ValuationText sent in the
                // same request overwrites the text resolved from the catalogue.
                ApplyTextsAndUdfs(changes, sample);

                // Flag before release, so one request can set F and release together. If the flag
                // step already stamps Release 1, ApplyReleaseAsync sees Release 1 and returns
                // without stamping again.
                await ApplyInspectionFlagAsync(requestedFlag, sample, order, plan, currentUser, now);
                await ApplyReleaseAsync(changes, sample, plan, currentUser, now);

                // Both "now" and the user are shared with the release stamp, so modification and
                // release times match.
                sample.ModifiedTimestamp = now;
                sample.ModifiedUser = currentUser;
                await this.beasContext.SaveChangesAsync();

                // Decided from the saved sample state, not from the request: F after trimming
                // together with Release 1.
                bool shouldReleaseWarehouses = sample.InspectionFlag?.Trim() == ReleasedFlag &&
                                               sample.Release == 1;
                // Stays Nothing when no roll-up runs and is still handed to the batch release
                // below.
                QcOrderRollUpResult rollUp = QcOrderRollUpResult.Nothing;
                if (shouldReleaseWarehouses)
                {
                    // The roll-up's changes need their own save, and it sits inside the same
                    // transaction as the sample save.
                    rollUp = await QcOrderReleaseRollUp.ApplyAsync(beasContext, order, plan, currentUser, now);
                    await this.beasContext.SaveChangesAsync();
                }

                if (transaction != null)
                {
                    // Both saves become durable together here.
                    await transaction.CommitAsync();
                }

                // Runs after the commit, outside the transaction; the text it returns is attached
                // to the result.
                string? batchReleaseError = await QcOrderBatchRelease.RunAsync(beasContext, batchOptions, order, rollUp, currentUser);

                // the saved, resolved row, read back after all statements
                QcSampleDto result = await this.GetIncludingSamplesWithoutAPlan()
                    .FirstAsync(s => s.ChargeId == chargeId && s.DocumentNumber == documentNumber && s.NodeId == nodeId);
                // Set on the returned object after the query.
                result.BatchReleaseError = batchReleaseError;
                return result;
            }
            finally
            {
                if (transaction != null)
                {
                    await transaction.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// No explicit transaction; the single SaveChangesAsync removes lines and sample together.
        /// </summary>
        public async Task DeleteAsync(string chargeId, int documentNumber, string nodeId, string currentUser)
        {
            QcOrderMeasurementDB sample = await beasContext.QcOrderMeasurements
                                              .FirstOrDefaultAsync(m =>
                                                  m.ChargeId == chargeId && m.DocumentNumber == documentNumber && m.NodeId == nodeId)
                                          ?? throw new EntityNotFoundException("QC_SAMPLE", chargeId, documentNumber, nodeId);

            // the order must be open for edit
            await QcOrderSampleChanges.LoadOpenOrderAsync(beasContext, chargeId, documentNumber);

            // Empty, "O" and "A" (normalised to "O") count as open; any other flag blocks
            // deletion.
            string flag = NormalizeInspectionFlag(sample.InspectionFlag);
            if (flag != "" && flag != "O")
            {
                throw new InvalidOperationException(
                    $"Sample '{nodeId.Trim()}' is no longer open — only an open sample can be deleted.");
            }

            // the whole deletion, saved as one
            List<QcOrderLineDB> lines = await beasContext.QcOrderLines
                .Where(l => l.ChargeId == chargeId && l.DocumentNumber == documentNumber && l.NodeId == nodeId)
                .ToListAsync();
            // The sample's lines share its three keys and go first in the same save.
            beasContext.QcOrderLines.RemoveRange(lines);
            beasContext.QcOrderMeasurements.Remove(sample);
            await beasContext.SaveChangesAsync();
        }

        // the changes that are forbidden against a released order
        private static bool ChangesReleaseOrBlockage(
            string? requestedFlag, QcSampleStatusDto changes, QcOrderMeasurementDB sample)
        {
            // A stored empty flag counts as "O". With a stored flag of null and a request for "O"
            // there is no flag change.
            string current = NormalizeInspectionFlag(sample.InspectionFlag) is { Length: > 0 } flag ? flag : "O";
            bool flagChange = requestedFlag != null && requestedFlag != current;
            // Compares the request with the stored Release read as a bool. Request true on a
            // sample with Release 1: no change; request true on Release null: a change.
            bool releaseChange = changes.Release != null && changes.Release.Value != (sample.Release >= 1);
            bool blockReasonChange = changes.BlockReasonId != null &&
                                     QcStatusCatalogLookup.CodeChanged(sample.BlockReasonId, changes.BlockReasonId);
            // the text edit of an existing block reason — adding or wiping a block
            // reason counts through its code above
            bool blockReasonTextChange = changes.BlockReason != null &&
                                         changes.BlockReason != (sample.BlockReason ?? "");
            // Any one of the four is enough to refuse the request against a released order.
            return flagChange || releaseChange || blockReasonChange || blockReasonTextChange;
        }

        /// <summary>
        /// A null request field keeps the stored value; an empty string overwrites it.
        /// </summary>
        private static void ApplyTextsAndUdfs(QcSampleStatusDto changes, QcOrderMeasurementDB sample)
        {
            // the plain fields only ever change their own values
            sample.BlockReason = changes.BlockReason ?? sample.BlockReason;
            sample.ValuationText = changes.ValuationText ?? sample.ValuationText;
            sample.UDF1 = changes.UDF1 ?? sample.UDF1;
            sample.UDF2 = changes.UDF2 ?? sample.UDF2;
            sample.UDF3 = changes.UDF3 ?? sample.UDF3;
            sample.UDF4 = changes.UDF4 ?? sample.UDF4;
        }

        // "A" (Pending) collapses to open
        private static string NormalizeInspectionFlag(string? flag)
        {
            // Trimmed and upper-cased, so " a " becomes "O" and null becomes "".
            string value = (flag ?? "").Trim().ToUpperInvariant();
            return value == "A" ? "O" : value;
        }

        // the caller's inspection flag, checked against the client's list
        private static string? ValidInspectionFlag(string? flag)
        {
            // Normalised first, so "a" and "A" are accepted as "O" and "f" as "F".
            string value = NormalizeInspectionFlag(flag);
            if (!InspectionFlags.Contains(value))
            {
                // A ValidationException, thrown before any entity is changed.
                throw new ValidationException($"Release 1 flag '{flag}' is not one of O, E, F, I, R.");
            }
            return value;
        }

        // A validation failure here rolls the whole status update back.
        private async Task ApplyInspectionFlagAsync(
            string? flag, QcOrderMeasurementDB sample, QcOrderDB order, QcInspectionPlanDB? plan, string currentUser, DateTime now)
        {
            // No flag requested: the flag and its release fields stay untouched.
            if (flag == null)
            {
                return;
            }
            if (flag != ReleasedFlag)
            {
                // any other flag resets the release
                sample.InspectionFlag = flag;
                sample.Release = null;
                sample.ReleasePersonId = null;
                sample.ReleasePersonName = null;
                sample.ReleaseStationId = null;
                sample.ReleaseDate = null;
                return;
            }

            // Read before the flag is overwritten below; the comparison is case-sensitive after
            // trimming.
            bool wasAlreadyReleased = (sample.InspectionFlag ?? "").Trim() == ReleasedFlag;
            // Runs for every F request, including a repeat on an already-released flag.
            await GuardFirstReleaseAsync(sample, order, plan);

            // confirming an already-released flag only sets the flag; a first release
            // also stamps the release where the plan's MeasuringRelease is unset, 0 or 1
            bool stampRelease = !wasAlreadyReleased && plan?.MeasuringRelease is null or 0 or 1;
            // With MeasuringRelease 2 nothing is stamped and only the flag is set. With
            // MeasuringRelease 1 and a signature requirement the request is refused.
            if (stampRelease && plan?.MeasuringESignature > 0)
            {
                throw new InvalidOperationException(
                    "This inspection plan requires an electronic signature for the sample release — please release the sample in the desktop client.");
            }

            // Reached only when the guard passed and no signature check refused the stamp.
            sample.InspectionFlag = flag;
            if (stampRelease)
            {
                StampRelease(sample, currentUser, now);
            }
        }

        // block reason and open-measurement gate of the first release
        private async Task GuardFirstReleaseAsync(
            QcOrderMeasurementDB sample, QcOrderDB order, QcInspectionPlanDB? plan)
        {
            // A blocking block reason stops the release regardless of the plan.
            if (await catalogLookup.IsBlockReasonBlockingAsync(sample.BlockReasonId))
            {
                throw new InvalidOperationException(
                    $"QC sample '{sample.NodeId}' on '{order.ChargeId}/{order.DocumentNumber}': Release blocked by Block Reason {(sample.BlockReasonId ?? "").Trim()}");
            }
            // MeasuringRelease 3 skips the open-measurement check
            if (plan?.MeasuringRelease == 3)
            {
                return;
            }
            // Any relevant line whose Release is not 1 stops the first release.
            if (await HasUnreleasedPositionAsync(sample))
            {
                throw new InvalidOperationException(
                    $"QC sample '{sample.NodeId}' on '{order.ChargeId}/{order.DocumentNumber}': Release only possible if all meassurements closed");
            }
        }

        /// <summary>
        /// Shared by the first-release gate and the Release 2 step; null Relevant counts as
        /// relevant and null Release counts as unreleased.
        /// </summary>
        private Task<bool> HasUnreleasedPositionAsync(QcOrderMeasurementDB sample) =>
            this.beasContext.QcOrderLines.AnyAsync(l =>
                l.ChargeId == sample.ChargeId &&
                l.DocumentNumber == sample.DocumentNumber &&
                l.NodeId == sample.NodeId &&
                (l.Relevant ?? "J") == "J" &&
                (l.Release ?? 0) != 1);

        // the Release 2 transition — Released flag, mandatory valuation, released
        // measurements and no electronic signature requirement
        private async Task ApplyReleaseAsync(QcSampleStatusDto changes, QcOrderMeasurementDB sample, QcInspectionPlanDB? plan, string currentUser, DateTime now)
        {
            // Nothing to do when Release true was not asked for or the sample already has Release
            // 1, which also covers a stamp made by the flag step earlier in the call.
            if (changes.Release is not true || sample.Release == 1)
            {
                return;
            }
            // The flag must already be F, either stored or set by the flag step earlier in the
            // same call.
            if ((sample.InspectionFlag ?? "").Trim() != ReleasedFlag)
            {
                throw new InvalidOperationException(
                    $"QC sample '{sample.NodeId}' on '{sample.ChargeId}/{sample.DocumentNumber}': Release 1 - Flag is not Released. Please release 'Release 1' first.");
            }
            // MeasuringEvaluationMandatory 2 requires a valuation
            if (plan?.MeasuringEvaluationMandatory == 2 && (sample.ValuationId ?? "").Trim() == "")
            {
                throw new InvalidOperationException(
                    $"QC sample '{sample.NodeId}' on '{sample.ChargeId}/{sample.DocumentNumber}': Valuation is mandatory. Valuation missing");
            }
            // As in the flag step, MeasuringRelease 3 skips the open-measurement check.
            if (plan?.MeasuringRelease != 3 && await HasUnreleasedPositionAsync(sample))
            {
                throw new InvalidOperationException(
                    $"QC sample '{sample.NodeId}' on '{sample.ChargeId}/{sample.DocumentNumber}': Release 2 only possible if all measurements are released");
            }
            // a plan that requires an electronic signature is released in the desktop client
            if (plan?.MeasuringESignature > 0)
            {
                // Checked last, so the other release failures are reported first.
                throw new InvalidOperationException(
                    "This inspection plan requires an electronic signature for the sample release — please release the sample in the desktop client.");
            }

            StampRelease(sample, currentUser, now);
        }

        // the release stamp — person, station and date
        private static void StampRelease(QcOrderMeasurementDB sample, string currentUser, DateTime now)
        {
            // The user id is written as both person id and person name.
            sample.Release = 1;
            sample.ReleasePersonId = currentUser;
            sample.ReleasePersonName = currentUser;
            sample.ReleaseStationId = ReleaseStationId;
            sample.ReleaseDate = now;
        }
    }
}
