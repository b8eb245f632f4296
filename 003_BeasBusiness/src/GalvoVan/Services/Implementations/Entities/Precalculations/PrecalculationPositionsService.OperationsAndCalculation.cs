/*
 * Validates operation position edits, maps stored analysis rows into the operation editor DTO, and
 * prepares quantities, settings and blanket agreement checks for the precalculation service. Edits
 * of child rows are stamped with a revision and user, and the root row is counted. Saving and
 * recalculating share one database transaction, with SaveChangesAsync before RecalculateAsync so
 * that the calculator works on the saved rows. Quantities are converted twice, first into the unit
 * of the line and then into the inventory unit, through the shared units-of-measure service. The
 * database context, the calculator, the settings service and the replaceable valuation delegate
 * are shared by these members.
 */
using System.ComponentModel.DataAnnotations;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
    {
        /// <summary>
        /// Validates an operation position edit. The position text and the image have maximum
        /// lengths. Times and prices must not be negative. A rate may only be negative if it
        /// keeps the value stored on the line. Times per must not be zero. The cost elements,
        /// the activation condition, the quantity range, the validity and the variant definition
        /// must be valid.
        /// </summary>
        private static void ValidateOperation(PrecalculationOperationPositionDto dto, PrecalculationStructureDB line)
        {
            // Every failed check adds a message here rather than throwing at once, so the caller
            // gets all problems in one exception.
            var errors = new List<string>();

            // Whitespace-only text counts as missing.
            if (string.IsNullOrWhiteSpace(dto.PositionText))
                errors.Add("Operation position is required.");
            // The limit applies to the trimmed text, so surrounding blanks do not count. A null
            // text skips this check and is caught by the required check above.
            if (dto.PositionText?.Trim().Length > 20)
                errors.Add("Operation position must not exceed 20 characters.");
            // A null image passes, because the lifted comparison yields false.
            if (dto.Image?.Trim().Length > 50)
                errors.Add("Image must not exceed 50 characters.");

            (decimal? Value, string Label)[] nonNegative =
            {
                (dto.SetupTimeCalculation, "Setup time (calculation)"),
                (dto.SetupTimeCapacity, "Setup time (capacity)"),
                (dto.UnitTime, "Unit time"),
                (dto.AuxiliaryTime, "Auxiliary time"),
                (dto.MainTime, "Main time"),
                (dto.TimesPer, "Times per"),
                (dto.UtilizationFactor, "Utilization factor"),
                (dto.WorkSteps, "Work steps"),
                (dto.IdleTime, "Idle time"),
                (dto.LaborTickets, "Labor tickets"),
                (dto.ExternalPrice, "Price"),
                (dto.MinimumPrice, "Minimum price"),
                (dto.TransportPrice, "Transport price")
            };

            // A null value passes, because null < 0 is false. Only values that are actually sent
            // are checked.
            foreach (var (value, label) in nonNegative)
                if (value < 0)
                    errors.Add(label + " must not be negative.");

            // Each rate entry reads the sent value from the DTO and the stored value from the
            // line. For example, with a stored value of -5, sending -5 again is accepted, but
            // sending -3 is rejected.
            foreach (var rate in OperationRates)
                if (rate.Sent(dto) < 0 && rate.Sent(dto) != rate.Stored(line))
                    errors.Add(rate.Label + " must not be negative.");

            // This check is separate from the sign check, which lets zero through. A null TimesPer
            // passes both checks.
            if (dto.TimesPer == 0)
                errors.Add("Times per must not be zero.");

            // A null value matches neither bound, so a missing count is accepted.
            if (dto.CostElements is < 0 or > 3)
                errors.Add("Expand to cost elements is 0 to 3.");

            // Null and empty are accepted here. ToOperationDto shows a blank stored condition as
            // "J".
            if (dto.ActiveCondition is not (null or "" or "G" or "J" or "K" or "N" or "Z"))
                errors.Add("Unknown activation condition.");

            // The range is checked only for condition "Z". If either bound is null, the comparison
            // is false and the range passes.
            if (dto.ActiveCondition == "Z" && dto.ActiveQuantityFrom > dto.ActiveQuantityTo)
                errors.Add("The quantity range runs from the lower to the upper quantity.");

            // Either date may be missing. The order is checked only when both are set.
            if (dto.ValidFrom != null && dto.ValidTo != null && dto.ValidTo < dto.ValidFrom)
                errors.Add("Valid to must not be before valid from.");

            // Empty passes. "JNNJ" passes, "JX" fails on the X, and 27 characters fail on length.
            // The limit of 26 matches one letter per variant A to Z.
            if (!string.IsNullOrEmpty(dto.VariantDefinition)
                && (dto.VariantDefinition.Length > 26 || dto.VariantDefinition.Any(c => c is not ('J' or 'N'))))
                errors.Add("The variant definition holds one J or N per variant A to Z.");

            // The messages are joined with single spaces into one message.
            if (errors.Count > 0)
                throw new ValidationException(string.Join(" ", errors));
        }

        /// <summary>Maps an analysis row to the operation editor DTO.</summary>
        private static PrecalculationOperationPositionDto ToOperationDto(PrecalculationStructureDB x) => new()
        {
            PrecalculationId = x.PrecalculationId,
            LineId = x.BuchnrId,
            PositionText = x.PositionText?.Trim(),
            OperationType = x.OperationType?.Trim(),
            Description = x.Description,
            Instructions = x.Info,
            OperationCode = x.OperationCode?.Trim(),
            ResourceCode = x.ResourceCode?.Trim(),
            StampingMandatory = x.TimeRecording is "J" or "Y",
            Revision = x.Revision,
            SetupTimeCalculation = x.SetupTimeTotal,
            SetupTimeCapacity = x.SetupTime,
            SetupTimeType = x.SetupTimeTypeId?.Trim(),
            UnitTime = x.ProcessTime,
            UnitTimeType = x.TimeTypeId?.Trim(),
            AuxiliaryTime = x.IdleTime,
            AuxiliaryTimeType = x.IdleTimeTypeId?.Trim(),
            MainTime = x.AuxiliaryTime,
            MainTimeType = x.AuxiliaryTimeTypeId?.Trim(),
            PersonnelCostType = x.PersonnelTimeTypeId?.Trim(),
            TimesPer = x.OperationQuantityPer,
            TimeUnit = x.OperationTimePer,
            ResourceAssignment = x.MultiMachineAssignment?.Trim(),
            ResourceAssignmentCount = x.MultiMachineAssignmentCount,
            UtilizationFactor = x.UseFactor,
            WorkSteps = x.Count,
            IdleTime = x.WaitTime,
            OverlapLimit = x.TransitionTimeType,
            ScrapFactor = x.ScrapFactorPercent,
            QcInspectionPlan = x.QcId?.Trim(),
            LaborTickets = x.LotCount,
            Active = x.Active == 1,
            ValidFrom = x.ValidFrom,
            ValidTo = x.ValidTo,

            MaterialScrapPercent = x.Scrap,
            AllowancePercent = x.InputQuantity,
            RecoveryPercent = x.InputFactor,
            PerformanceRatePercent = x.PerformanceRate,
            ReportUnit = x.Unit,
            ReportFactor = x.UnitConversion,
            PersonnelCostSeparately = x.PersonnelCostActive == 1,
            Image = x.ItemBitmapName,
            Color = x.ColorId,
            Udf1 = x.Udf1,
            Udf2 = x.Udf2,
            Udf3 = x.Udf3,
            Udf4 = x.Udf4,

            SetupCostMarginal = x.TrGk,
            SetupCostFull = x.TrVk,
            SetupSurchargeMarginalPercent = x.SetupTimeTypeMarginalPercent,
            SetupSurchargeFullPercent = x.SetupTimeTypeFullPercent,
            UnitCostMarginal = x.OperationMarginalCost,
            UnitCostFull = x.OperationFullCost,
            UnitSurchargeMarginalPercent = x.TimeTypeMarginalPercent,
            UnitSurchargeFullPercent = x.TimeTypeFullPercent,
            AuxiliaryCostMarginal = x.TnGk,
            AuxiliaryCostFull = x.TnVk,
            AuxiliarySurchargeMarginalPercent = x.IdleTimeTypeMarginalPercent,
            AuxiliarySurchargeFullPercent = x.IdleTimeTypeFullPercent,
            MainCostMarginal = x.ThGk,
            MainCostFull = x.ThVk,
            MainSurchargeMarginalPercent = x.AuxiliaryTimeTypeMarginalPercent,
            MainSurchargeFullPercent = x.AuxiliaryTimeTypeFullPercent,
            PersonnelCostMarginal = x.PGk,
            PersonnelCostFull = x.PVk,
            PersonnelSurchargeMarginalPercent = x.PersonnelTimeTypeMarginalPercent,
            PersonnelSurchargeFullPercent = x.PersonnelTimeTypeFullPercent,

            SupplierCode = x.CardCode,
            ExternalItem = x.MatchCode,
            ExternalPrice = x.ExternalPrice,
            PriceFactor = x.ExternalPricePer,
            MinimumPrice = x.ExternalMinPrice,
            TransportPrice = x.TransportPrice,
            TransportLotSize = x.TransportPriceA,
            Currency = x.ExternalCurrency,
            WarehouseCode = x.WhsCode,
            ScaleQuantity1 = x.ScaleQuantity1,
            ScaleQuantity2 = x.ScaleQuantity2,
            ScaleQuantity3 = x.ScaleQuantity3,
            ScaleQuantity4 = x.ScaleQuantity4,
            ScalePrice1 = x.ScalePrice1,
            ScalePrice2 = x.ScalePrice2,
            ScalePrice3 = x.SchemaValue,
            ScalePrice4 = x.SchemaValueMarginal,
            Milestone = x.Milestone,
            VariantDefinition = x.ShortVariantDefinition?.Trim(),
            CostElements = x.CostExtended ?? 0,

            InvisibleInPrecalculation = Flag(x.Flags, 0),
            ValueOnlyInPrecalculation = Flag(x.Flags, 1),
            BlockLogin = Flag(x.Flags, 2),
            BlockClosingWithLessQuantity = Flag(x.Flags, 3),
            InvisibleInPostCalculation = Flag(x.Flags, 4),
            ResourceOptimization = !Flag(x.Flags, 5),
            ActiveCondition = string.IsNullOrWhiteSpace(x.ActiveFormula) ? "J" : x.ActiveFormula.Trim(),
            ActiveQuantityFrom = x.ActiveValue1,
            ActiveQuantityTo = x.ActiveValue2,
            SlaveOf = x.Dimension1 is { } slaveOf and not 0 ? (int?)slaveOf : null,
        };

        /// <summary>Whether the flag string holds '1' at the given position.</summary>
        private static bool Flag(string? flags, int index) => flags is not null && flags.Length > index && flags[index] == '1';

        /// <summary>
        /// The global setting 'timetyp_sp' (sum the times of the same type): null when it is
        /// unset, otherwise whether it is not 'N'.
        /// </summary>
        private async Task<bool?> TimesSummedPerTypeAsync(CancellationToken ct)
        {
            // The setting is read without tracking. Only rows whose user field trims to nothing
            // and whose variable trims to "timetyp_sp" are considered, and the first value is
            // taken.
            var value = await beasContext.BeasSysSetup.AsNoTracking()
                .Where(s => s.User.Trim() == "" && s.VariableId.Trim() == "timetyp_sp")
                .Select(s => s.Value)
                .FirstOrDefaultAsync(ct);

            // The stored value is trimmed first. " N " gives false, while "J" or any other value
            // gives true, and a missing row gives null.
            return value is null ? null : value.Trim() != "N";
        }

        /// <summary>Calculates the precalculation, in a transaction of its own where none is open.</summary>
        public async Task CalculateAsync(int precalculationId, CancellationToken ct = default)
        {
            // Ids of zero or below are rejected before any query runs.
            if (precalculationId <= 0)
                throw new ValidationException("The calculation preview cannot be calculated.");

            // The existence check runs before any transaction is opened, so a missing header
            // throws without touching one.
            if (!await beasContext.Precalculations.AsNoTracking().AnyAsync(x => x.Id == precalculationId, ct))
                throw new KeyNotFoundException($"Precalculation {precalculationId} not found.");

            // A transaction is opened only on a relational provider and only when the caller has
            // none. Otherwise the caller's transaction, or none at all, is used, and committing is
            // left to the caller.
            var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            // Disposing a transaction that was opened here but not committed rolls it back. So a
            // failure in the calculator leaves nothing written. A null transaction disposes
            // nothing.
            await using (transaction)
            {
                await calculator.CalculateAsync(precalculationId, ct);
                // A commit happens only for a transaction opened here.
                if (transaction is not null) await transaction.CommitAsync(ct);
            }
        }

        /// <summary>Marks the analysis row after a child row save and counts the save on the root row.</summary>
        private async Task StampChildSaveAsync(PrecalculationStructureDB line, int? formRevision, string? currentUser, CancellationToken ct)
        {
            // The revision comes from the form, not from the stored row. A form revision of 5
            // gives 6, and a missing one gives 2.
            line.Revision = (formRevision ?? 1) + 1;
            // Local time is written, not UTC.
            line.ModifiedAt = DateTime.Now;
            line.ModifiedUser = currentUser;

            // Mark the root row as changed when a child saves.
            var root = await PrecalculationRootLine.FindAsync(beasContext, line.PrecalculationId, ct);
            // This is a reference comparison. When the edited row is itself the root, it is not
            // counted a second time.
            if (root is not null && root != line)
                PrecalculationRootLine.CountSave(root);
        }

        /// <summary>
        /// Values the edited analysis row against its precalculation header; it can be replaced.
        /// </summary>
        internal Func<PrecalculationDB, PrecalculationStructureDB, CancellationToken, Task> ValuateLine
        {
            // The default is built on the first read and cached in the backing field. Each call
            // creates a new PkValuation over the shared context, settings service and item prices,
            // and passes false as the last argument.
            get => valuateLine ??= (header, line, ct) => new PkValuation(
                    beasContext,
                    settingsService,
                    itemPrices)
                .ValuateAsync(header, line, ct, false);
            // Assigning null makes the next read rebuild the default delegate.
            set => valuateLine = value;
        }

        /// <summary>
        /// Saves the analysis changes, then recalculates the precalculation, in a transaction of
        /// its own where none is open.
        /// </summary>
        private async Task SaveAndCalculateAsync(int precalculationId, CancellationToken ct)
        {
            // The transaction rule is the same as in CalculateAsync: a transaction is opened only
            // on a relational provider with none current.
            var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
                ? await beasContext.Database.BeginTransactionAsync(ct)
                : null;

            await using (transaction)
            {
                // Pending changes are written first, so the recalculation inside the same
                // transaction reads the edited rows. If the recalculation fails, the uncommitted
                // transaction rolls the saved changes back on dispose.
                await beasContext.SaveChangesAsync(ct);
                await calculator.RecalculateAsync(precalculationId, ct);
                if (transaction is not null) await transaction.CommitAsync(ct);
            }
        }

        /// <summary>
        /// Converts the entered quantity into the unit of the line and into the inventory unit
        /// and derives the conversion factors.
        /// </summary>
        private async Task Input2VeAsync(PrecalculationStructureDB line, CancellationToken ct)
        {
            // When the group check holds, the conversion service converts the input into the unit
            // of the line. Otherwise the stored input factor is applied directly.
            if (line.UnitGroup >= 0)
            {
                // Missing units are passed as empty strings and a missing quantity as 0. The
                // dimensions and the density are passed along for unit groups that depend on them.
                var conversion = await unitsOfMeasure.QtyConversionAsync(new QtyConversionRequest
                {
                    FromUom = line.InputUnit ?? string.Empty,
                    ToUom = line.Unit ?? string.Empty,
                    Quantity = line.InputQuantity ?? 0,
                    Length = line.Dimension1,
                    Width = line.Dimension2,
                    Height = line.Dimension3,
                    Density = line.Density,
                    UgpEntry = line.UnitGroup
                });

                // A zero factor is skipped, which keeps the previous InputFactor and Quantity and
                // avoids dividing by zero.
                if (conversion.Factor != 0)
                {
                    // The stored factor is the inverse of the returned one. A returned factor of
                    // 0.5 gives an InputFactor of 2.
                    line.InputFactor = 1 / conversion.Factor;
                    line.Quantity = conversion.Quantity;
                }
            }
            else
            {
                // An input of 10 with a factor of 2.5 gives 25. If either value is null, Quantity
                // becomes null.
                line.Quantity = line.InputQuantity * line.InputFactor;
            }

            // This conversion always runs and uses the Quantity that was just derived. A null
            // quantity is converted as 0.
            var toInventory = await unitsOfMeasure.QtyConversionAsync(new QtyConversionRequest
            {
                FromUom = line.Unit ?? string.Empty,
                ToUom = line.InventoryUnit ?? string.Empty,
                Quantity = line.Quantity ?? 0,
                Length = line.Dimension1,
                Width = line.Dimension2,
                Height = line.Dimension3,
                Density = line.Density,
                UgpEntry = line.UnitGroup
            });

            // The conversion calls take no token, so cancellation is checked only after both of
            // them.
            ct.ThrowIfCancellationRequested();

            // A zero factor leaves UnitConversion and QuantityInventory unchanged.
            if (toInventory.Factor == 0)
                return;

            // As above, the inverse is stored. A returned factor of 4 gives 0.25.
            line.UnitConversion = 1 / toInventory.Factor;
            line.QuantityInventory = toInventory.Quantity;
        }

        /// <summary>
        /// Whether blanket agreement prices are switched on: the setting
        /// 'kalk_bblanketagreementprice' is 'J', an unset value counts as 'J'.
        /// </summary>
        private async Task<bool> AgreementPricesAsync()
        {
            var setting = await settingsService.GetMapAsync(["kalk_bblanketagreementprice"]);
            // A missing key or a null value counts as "J".
            var value = setting.TryGetValue("kalk_bblanketagreementprice", out var stored) && stored != null ? stored : "J";
            // The comparison uses the trimmed value, so " J " is switched on and "N" is switched
            // off.
            return value.Trim() == "J";
        }

        /// <summary>
        /// The chosen agreement must be one of the pricing agreements of the item, and it must be
        /// the agreement that supplies the price of its supplier on this item.
        /// </summary>
        private async Task<PrecalculationBlanketAgreementDto> FindPricingAgreementAsync(string itemCode, int agreementId, CancellationToken ct)
        {
            // The configuration is checked before any agreement query, so a switched-off setting
            // rejects every pick.
            if (!await AgreementPricesAsync())
                throw new ValidationException($"Blanket agreement {agreementId} cannot be picked: blanket agreement prices are switched off in the configuration.");

            // A blank item code skips the query and falls through to the not-found error below.
            var agreement = string.IsNullOrWhiteSpace(itemCode)
                ? null
                : await PricingAgreements(itemCode).FirstOrDefaultAsync(x => x.AgreementId == agreementId, ct);

            // The same message covers a blank item code and an agreement missing from the item's
            // pricing agreements.
            if (agreement is null)
                throw new ValidationException($"Blanket agreement {agreementId} is not an approved, open purchase agreement with a price for item {itemCode}.");

            // The price of a supplier comes from the lowest agreement id among that supplier's
            // pricing agreements for the item. If a supplier has agreements 12 and 17, picking 17
            // fails and the message names 12. The found agreement belongs to this set, so the
            // minimum always has a row to work on.
            var winner = await PricingAgreements(itemCode)
                .Where(x => x.CardCode == agreement.CardCode)
                .MinAsync(x => x.AgreementId, ct);

            if (winner != agreementId)
                throw new ValidationException($"Blanket agreement {agreementId} cannot be picked: for supplier {agreement.CardCode?.Trim()} the price of this item comes from agreement {winner}.");

            // The agreement row from the first query is returned unchanged.
            return agreement;
        }
    }
}
