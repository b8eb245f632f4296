/*
 * Reads, creates, updates and deletes precalculation headers, and builds the defaults for a new
 * precalculation from the setup variables, the item and its version. Create and update both map
 * the posted DTO to a domain object, apply the schema's rules, validate, then write the header
 * together with its derived customer name and waste. Update snapshots the stored inputs before
 * overwriting the tracked entity, so it can decide whether to recompute waste, restamp the root
 * line and run the optional calculator. Reads and writes return the DTO enriched with schema
 * flags, formula titles and display defaults.
 */
using BeasBusiness.Data;
using BeasBusiness.Models.BillOfMaterialHeader;
using BeasBusiness.Models.BusinessPartner;
using BeasBusiness.Models.CalculationSchema;
using BeasBusiness.Models.Item;
using BeasBusiness.Models.Item.ItemMaterial;
using BeasBusiness.Models.Item.ItemRouting;
using BeasBusiness.Models.Item.ItemVersion;
using BeasBusiness.Models.Item.ScrapTable;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.Project;
using BeasBusiness.Models.WeightUnit;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Mappings.Entities.Precalculation;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Models.SalesOrder;
using Microsoft.EntityFrameworkCore;
using System.Data;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
    public partial class PrecalculationsService : IPrecalculationsRepository
    {
        /// <summary>
        /// Untracked query projected through the mapper expression, so callers can keep composing
        /// filters that run in the database.
        /// </summary>
        public IQueryable<global::BeasBusiness.Models.Precalculation.PrecalculationDto> Get() => beasContext.Precalculations.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Precalculation.PrecalculationMapper.FromDbToDto);
        private readonly BeasDbContext beasContext;
        /// <summary>
        /// Optional; when it is null, updates save the changed inputs but never run a
        /// recalculation.
        /// </summary>
        private readonly IPrecalculationCalculator? calculator;

        public PrecalculationsService(BeasDbContext beasContext, IPrecalculationCalculator? calculator = null)
        {
            this.beasContext = beasContext;
            this.calculator = calculator;
        }

        public async Task<PrecalculationDto?> GetByKeyAsync(int id)
        {
            var precalculation = await beasContext.Precalculations
                .AsNoTracking()
                .FirstOrDefaultAsync(x => x.Id == id);

            // The mapper expression is compiled once through the cache and applied in memory to
            // the loaded row; a missing id gives null rather than an exception.
            return precalculation is null ? null : await WithSchemaAsync(ExpressionCompileCache.CompileCached(PrecalculationMapper.FromDbToDto).Invoke(precalculation));
        }

        private async Task<PrecalculationDto> WithSchemaAsync(PrecalculationDto dto,
            CancellationToken ct = default)
        {
            // The schema is looked up by the DTO's schema id, and the flags and formula titles are
            // derived from whatever it returns.
            var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, dto.SchemaId, ct);

            dto.SchemaFlags = PrecalculationSchemaHeader.Flags(schema);
            dto.UserFormulaTitles = PrecalculationSchemaHeader.UserFormulaTitles(schema);

            (dto.DefaultDisplayLos, dto.DefaultDisplayQuantity) = await ReadDisplayDefaultsAsync(ct);
            return dto;
        }

        /// <summary>
        /// The posted values go through schema templating, validation and reference checks before
        /// any database write.
        /// </summary>
        public async Task<PrecalculationDto> CreateAsync(PrecalculationDto dto, string currentUser)
        {
            var domain = PrecalculationMapper.FromDtoToDomain(dto);

            if (domain.SchemaId is not null)
            {
                // A schema id that matches no schema skips the template and the best-offer rule
                // here; ValidateReferencesAsync then reports the unknown schema.
                var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, domain.SchemaId);

                if (schema is not null)
                {
                    // template of the schema unless the user sent a value
                    (domain.CalculateAutomatic, domain.ActualPrice) =
                        PrecalculationSchemaHeader.TemplateUnlessSent(PrecalculationSchemaHeader.Template(schema),
                            dto.CalculateAutomatic, dto.ActualPrice);

                    // Passing no stored entity skips the quantity check, so on creation prices 2
                    // to 4 are simply overwritten with price 1.
                    if (schema.NoBestOffers == 1) ApplyNoBestOffers(domain, null);
                }
            }

            domain.Validate(isNew: true, lotSizeChanged: true);
            // Runs after Validate, so field errors are raised before any reference lookup.
            await ValidateReferencesAsync(domain, isNew: true);

            // The transaction is opened only on a relational provider and only when the caller has
            // none open, so the max id read and the insert run together under serializable
            // isolation.
            var transaction = beasContext.Database.IsRelational() && beasContext.Database.CurrentTransaction is null
                ? await beasContext.Database.BeginTransactionAsync(IsolationLevel.Serializable)
                : null;

            try
            {
                // The next id is one above the largest stored id: an empty table gives null, then
                // 0, so the first id is 1; Math.Max keeps the result at 1 or more even when the
                // stored ids are all negative.
                var nextId = Math.Max(await beasContext.Precalculations.MaxAsync(x => (int?)x.Id) ?? 0, 0) + 1;
                var now = DateTime.Now;

                var entity = new PrecalculationDB
                {
                    Id = nextId, Description = domain.Description,
                    CreatedTimestamp = now, CreatedUser = currentUser,
                    ModifiedTimestamp = now, ModifiedUser = currentUser
                };

                // The mapper is given true for a new row, after the id and audit fields have been
                // set.
                PrecalculationMapper.FromDomainToDb(domain, entity, true);
                // With no previous code or name, any customer code triggers the lookup unless the
                // caller also sent a non-blank name.
                await FillCustomerNameAsync(entity, null, null);
                // On creation the waste is always computed from the table and the percent; posted
                // waste values are not applied.
                await ComputeWasteAsync(entity);

                beasContext.Precalculations.Add(entity);
                await beasContext.SaveChangesAsync();
                if (transaction is not null) await transaction.CommitAsync();

                return await WithSchemaAsync(ExpressionCompileCache.CompileCached(PrecalculationMapper.FromDbToDto).Invoke(entity));
            }
            finally
            {
                // Disposing a transaction that was never committed, after an exception, rolls back
                // the insert.
                if (transaction is not null) await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// Editable fields only; the root line takes the waste, and changed inputs trigger
        /// the recalculation.
        /// </summary>
        public async Task<PrecalculationDto> UpdateAsync(int id, PrecalculationDto dto, string currentUser)
        {
            // Loaded with tracking, because the entity is changed in place and saved below.
            var entity = await beasContext.Precalculations.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new EntityNotFoundException("PRECALCULATION", id);

            var domain = PrecalculationMapper.FromDtoToDomain(dto);
            // An omitted flag falls back to the stored value, where 1 means true and anything else
            // false.
            domain.ActualPrice = dto.ActualPrice ?? (entity.ActualPrice == 1);

            // Only stored 0 and 1 translate; any other stored value leaves the flag null.
            domain.CalculateAutomatic ??= entity.CalculateAutomatic switch
            {
                0 => false, 1 => true, _ => null
            };

            // The schema comes from the stored schema id, read before the mapper copies the posted
            // values onto the entity.
            var displayedSchema = await PrecalculationSchemaHeader.LoadAsync(beasContext, entity.SchemaId);

            if (displayedSchema?.NoBestOffers == 1) ApplyNoBestOffers(domain, entity);

            // The lot-size checks run only when quantity 1 differs from the stored value.
            domain.Validate(isNew: false, lotSizeChanged: domain.Quantity1 != entity.Quantity1);
            await ValidateReferencesAsync(domain, isNew: false);

            // the previous customer and inputs decide below whether the name, the waste and the
            // results are refreshed
            var previousCustomerCode = entity.CustomerCode;
            // Snapshots taken before FromDomainToDb overwrites the tracked entity; after that line
            // the old values are gone.
            var previousCustomerName = entity.CustomerName;
            var previousAllInputs = CalculationInputs(entity);
            var previousWasteInputs = WasteInputs(entity);
            var previousWaste = new[] { entity.Waste1 ?? 0m, entity.Waste2 ?? 0m, entity.Waste3 ?? 0m, entity.Waste4 ?? 0m };

            // The mapper is given false, so it applies the update mapping to the existing row.
            PrecalculationMapper.FromDomainToDb(domain, entity, false);
            await FillCustomerNameAsync(entity, previousCustomerCode, previousCustomerName);

            // waste from the table only when its inputs changed
            if (!WasteInputs(entity).SequenceEqual(previousWasteInputs))
                await ComputeWasteAsync(entity);

            // Typed waste is compared with the waste stored before the update. For example, stored
            // Waste1 is 5 and changed quantities recompute it to 8: a posted 5 counts as not
            // typed, so 8 stays, while a posted 6 replaces the 8.
            ApplyTypedWaste(dto, entity, previousWaste,
                noScalePrices: displayedSchema?.NoBestOffers == 1);
            entity.ModifiedTimestamp = DateTime.Now;
            entity.ModifiedUser = currentUser;

            // Runs after the waste is final, so the root line receives the same values that are
            // saved on the header.
            var rootLineTimeChanged = await StampRootLineAsync(entity);

            // A changed root line forces recalculation even when none of the header inputs
            // changed.
            var recalculate = calculator is not null &&
                (rootLineTimeChanged || !CalculationInputs(entity).SequenceEqual(previousAllInputs));

            // A transaction is needed only when a recalculation follows the save; default
            // isolation is used here, unlike creation.
            var transaction = recalculate && beasContext.Database.IsRelational()
                && beasContext.Database.CurrentTransaction is null
                ? await beasContext.Database.BeginTransactionAsync() : null;

            try
            {
                // The header is saved first, so RecalculateAsync, which is given only the id,
                // works on the new values inside the same transaction.
                await beasContext.SaveChangesAsync();
                if (recalculate) await calculator!.RecalculateAsync(id);
                if (transaction is not null) await transaction.CommitAsync();

                return await WithSchemaAsync(ExpressionCompileCache.CompileCached(PrecalculationMapper.FromDbToDto).Invoke(entity));
            }
            finally
            {
                if (transaction is not null) await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// With schema without best offers all scale prices follow the first step: creation overrides
        /// any given values, updates may only resend unchanged quantities.
        /// </summary>
        internal static void ApplyNoBestOffers(PrecalculationDomain domain, PrecalculationDB? stored)
        {
            // GetValueOrDefault makes null and 0 equal, so resending an empty quantity where 0 is
            // stored does not count as a change.
            if (stored is not null &&
                (domain.Quantity2.GetValueOrDefault() != stored.Quantity2.GetValueOrDefault() ||
                 domain.Quantity3.GetValueOrDefault() != stored.Quantity3.GetValueOrDefault() ||
                 domain.Quantity4.GetValueOrDefault() != stored.Quantity4.GetValueOrDefault()))
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    "The calculation schema keeps no scale prices: quantities 2 to 4 cannot be changed.");

            // Prices 2 to 4 always follow price 1 here, whatever the caller sent.
            domain.Price2 = domain.Price1;
            domain.Price3 = domain.Price1;
            domain.Price4 = domain.Price1;
        }

        // the inputs of the waste computation
        private static object[] WasteInputs(PrecalculationDB x) =>
        [
            x.Quantity1 ?? 0m, x.Quantity2 ?? 0m, x.Quantity3 ?? 0m, x.Quantity4 ?? 0m,
            (x.WasteTable ?? string.Empty).Trim(), x.ScrapPercent ?? 0m
        ];

        /// <summary>
        /// Computes the waste of the four quantities from the scrap percent and the scrap table
        /// and stores it.
        /// </summary>
        private async Task ComputeWasteAsync(PrecalculationDB entity)
        {
            // For each quantity the result is quantity / 100 times the percent, plus quantity /
            // 100 times the step percent, plus the step quantity.
            var table = entity.WasteTable;
            var percent = entity.ScrapPercent ?? 0m;
            var quantities = new[] { entity.Quantity1, entity.Quantity2, entity.Quantity3, entity.Quantity4 };
            var results = new decimal[4];

            for (var i = 0; i < 4; i++)
            {
                var quantity = quantities[i] ?? 0m;

                // Zero, negative or missing quantities get no waste and no table lookup.
                if (quantity <= 0)
                {
                    results[i] = 0;
                    continue;
                }

                if (!string.IsNullOrEmpty(table))
                {
                    // The lower bound is compared as a double and the upper bound as a decimal;
                    // both ends of a range are inclusive.
                    var q = (double)quantity;

                    // the first range of the table that covers the quantity
                    var step = await beasContext.ScrapTableValues
                        .AsNoTracking()
                        .Where(x => x.ScrapTableCode == table && x.From <= q && x.To >= quantity)
                        .Select(x => new { x.Quantity, x.Percent })
                        .FirstOrDefaultAsync();

                    // No matching range gives 0 and 0, so the header percent stays and the result
                    // equals the no-table formula.
                    var itemQuantity = step?.Quantity ?? 0m;
                    var itemPercent = step?.Percent ?? 0m;

                    // A step that defines its own quantity or percent replaces the header percent.
                    // Example: quantity 200, header percent 5, step percent 2 and step quantity 3
                    // gives 200 / 100 * 2 + 3 = 7 instead of 10.
                    if (itemQuantity > 0 || itemPercent > 0) percent = 0;

                    results[i] = quantity / 100 * percent + quantity / 100 * itemPercent + itemQuantity;
                }
                else
                {
                    // Example without a table: quantity 200 and percent 5 give 200 / 100 * 5 = 10.
                    results[i] = quantity / 100 * percent;
                }
            }

            // All four waste values are overwritten, including zeros for the unused quantities.
            entity.Waste1 = results[0];
            entity.Waste2 = results[1];
            entity.Waste3 = results[2];
            entity.Waste4 = results[3];
        }

        /// <summary>
        /// Posted waste values that differ from the stored waste are overrides and replace it.
        /// </summary>
        private static void ApplyTypedWaste(PrecalculationDto dto, PrecalculationDB entity, decimal[] stored,
            bool noScalePrices)
        {
            // Values are compared position by position: sent[i] belongs to quantity i + 1.
            var sent = new decimal?[] { dto.Waste1, dto.Waste2, dto.Waste3, dto.Waste4 };

            // A null counts as not sent, and a value equal to the stored waste counts as
            // untouched, so only genuine edits are applied.
            var typed = sent
                .Select((waste, i) => waste.HasValue && waste != stored[i])
                .ToArray();

            if (!typed.Contains(true)) return;

            // Only typed values are checked for being negative; values equal to the stored waste
            // are not rejected here.
            if (sent.Where((_, i) => typed[i]).Any(waste => waste < 0))
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    "A cut-off quantity must not be negative.");

            // without best offers only the first step is possible
            if (noScalePrices && typed.Skip(1).Contains(true))
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                    "The calculation schema keeps no scale prices: cut-off quantities 2 to 4 cannot be changed.");

            // Each typed position is written on its own; untyped positions keep the computed or
            // stored waste.
            if (typed[0]) entity.Waste1 = sent[0];
            if (typed[1]) entity.Waste2 = sent[1];
            if (typed[2]) entity.Waste3 = sent[2];
            if (typed[3]) entity.Waste4 = sent[3];
        }

        /// <summary>
        /// Copies the waste into the scale quantities of the root line. Returns whether they changed.
        /// </summary>
        private async Task<bool> StampRootLineAsync(PrecalculationDB entity)
        {
            // A precalculation without a root line gets no stamping and reports no change, so it
            // never forces recalculation by this route.
            var line = await PrecalculationRootLine.FindAsync(beasContext, entity.Id);
            if (line is null) return false;

            // Nulls on both sides compare as 0, so null and 0 do not count as a change.
            var scales = new[] { entity.Waste1 ?? 0m, entity.Waste2 ?? 0m, entity.Waste3 ?? 0m, entity.Waste4 ?? 0m };
            var positions = new[] { line.ScaleQuantity1 ?? 0m, line.ScaleQuantity2 ?? 0m, line.ScaleQuantity3 ?? 0m, line.ScaleQuantity4 ?? 0m };

            var changed = !scales.SequenceEqual(positions);

            if (changed)
            {
                line.ScaleQuantity1 = scales[0]; line.ScaleQuantity2 = scales[1];
                line.ScaleQuantity3 = scales[2]; line.ScaleQuantity4 = scales[3];
            }

            // Called whether or not the scale quantities changed.
            PrecalculationRootLine.CountSave(line);
            return changed;
        }

        // the inputs that can change the results
        private static object?[] CalculationInputs(PrecalculationDB x) =>
        [
            x.Quantity1, x.Quantity2, x.Quantity3, x.Quantity4,
            x.Price1, x.Price2, x.Price3, x.Price4,
            x.NetWeight, x.GrossWeight, x.ManualWeight, x.WeightFactor,
            x.CompletionDate, x.ShortVariant, x.OneLevel, x.DisplayUnit
        ];

        public async Task DeleteAsync(int id)
        {
            // A missing id raises KeyNotFoundException here, whereas UpdateAsync raises
            // EntityNotFoundException.
            var entity = await beasContext.Precalculations.FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new KeyNotFoundException($"Precalculation '{id}' not found.");

            // Any work order position that references the id blocks deletion; the message names
            // that position's DocEntry.
            var usedOrderId = await beasContext.WorkOrdersPositions
                .AsNoTracking()
                .Where(x => x.PrecalculationId == id)
                .Select(x => (int?)x.DocEntry)
                .FirstOrDefaultAsync();

            if (usedOrderId is not null)
                throw new InvalidOperationException($"Precalculation {id} is used by work order {usedOrderId} and cannot be deleted.");

            // a precalculation used by a sales order or quotation may not be deleted
            if (entity.PrecalcNumber is { } number and not 0)
            {
                var usedInOrder = await beasContext.SalesOrderLines
                    .AsNoTracking()
                    .AnyAsync(x => x.PrecalculationNumber == number);

                if (usedInOrder)
                    throw new InvalidOperationException($"Precalculation {id} is used by a sales order and cannot be deleted.");

                var usedInQuotation = await beasContext.SalesQuotationLines
                    .AsNoTracking()
                    .AnyAsync(x => x.PrecalculationNumber == number);

                if (usedInQuotation)
                    throw new InvalidOperationException($"Precalculation {id} is used by a sales quotation and cannot be deleted.");
            }

            // The structure lines are removed together with the header in a single SaveChanges
            // call, so both deletions are saved together.
            var uiLines = await beasContext.PrecalculationStructures
                .Where(x => x.PrecalculationId == id)
                .ToListAsync();

            beasContext.PrecalculationStructures.RemoveRange(uiLines);
            beasContext.Precalculations.Remove(entity);
            await beasContext.SaveChangesAsync();
        }

        public async Task<List<PrecalculationScaleStepDto>> GetScalePricesAsync(int id)
        {
            var header = await beasContext.Precalculations.AsNoTracking().FirstOrDefaultAsync(x => x.Id == id)
                ?? throw new KeyNotFoundException($"Precalculation '{id}' not found.");

            // The line of type 100 with the lowest BuchnrId is used; when none exists, null is
            // passed on to FromLine with the header's quantities and prices.
            var line = await beasContext.PrecalculationStructures.AsNoTracking()
                .Where(x => x.PrecalculationId == id && x.LineType == 100)
                .OrderBy(x => x.BuchnrId)
                .FirstOrDefaultAsync();

            return PrecalculationScaleStepDto.FromLine(line,
                [header.Quantity1, header.Quantity2, header.Quantity3, header.Quantity4],
                [header.Price1, header.Price2, header.Price3, header.Price4]);
        }

        /// <summary>
        /// Defaults for the create form, derived from the setup, the item and its version.
        /// </summary>
        public async Task<PrecalculationDefaultsDto> GetDefaultsAsync(string? itemCode,
            CancellationToken ct = default)
        {
            // Setup values are global; only the flags equal to "J" count as true, so a missing key
            // gives false.
            var setup = await ReadSetupAsync(ct);

            var defaults = new PrecalculationDefaultsDto
            {
                SchemaId = NullIfEmpty(setup.GetValueOrDefault("kalk_schema")),
                MaterialValuation = NullIfEmpty(setup.GetValueOrDefault("kalk_bewertung")),
                MaterialValuation2 = NullIfEmpty(setup.GetValueOrDefault("kalk_bewertung2")),
                SpecialPrice = setup.GetValueOrDefault("kalk_bsonderpreis") == "J",
                BlanketAgreementPrice = setup.GetValueOrDefault("kalk_bblanketagreementprice") == "J",
                Quantity1 = 1m
            };

            // Without an item only the setup values and the schema template are returned, with
            // quantity 1.
            if (string.IsNullOrWhiteSpace(itemCode))
                return await WithSchemaTemplateAsync(defaults, ct);

            var code = itemCode.Trim();

            var item = await beasContext.Items.AsNoTracking().FirstOrDefaultAsync(x => x.ItemCode == code, ct)
                ?? throw new KeyNotFoundException($"Item '{code}' not found.");

            defaults.ItemCode = item.ItemCode;
            defaults.ProductionUnit = item.ProductionUoM;
            defaults.InventoryUnit = item.InventoryUoMCode;
            defaults.DisplayUnit = item.ProductionUoM;
            defaults.WarehouseCode = item.DefaultWarehouse;
            defaults.WasteTable = item.ScrapTableCode;
            defaults.ScrapPercent = item.Scrap ?? 0m;
            defaults.NetWeight = item.PurchaseWeight1 ?? 0m;
            defaults.GrossWeight = item.GrossWeight ?? 0m;

            // The weight unit and factor stay null when the item has no weight unit, or when the
            // unit code matches no row.
            if (item.PurchaseWeight1UnitId is { } unitId)
            {
                var weightUnit = await beasContext.WeightUnits.AsNoTracking()
                    .Where(x => x.UnitCode == unitId)
                    .Select(x => new { x.UnitDisplay, x.WeightInMg })
                    .FirstOrDefaultAsync(ct);

                defaults.WeightUoM = weightUnit?.UnitDisplay;
                defaults.WeightFactor = weightUnit?.WeightInMg;
            }

            // purchased item: any procurement method other than M
            defaults.IsPurchasedItem = item.ProcurementMethod != "M";

            if (defaults.IsPurchasedItem)
            {
                // Purchased items require the setup flag to be "J"; otherwise the whole request
                // fails.
                if (setup.GetValueOrDefault("assistkaufteil") != "J")
                    throw new global::System.ComponentModel.DataAnnotations.ValidationException(
                        "Calculating purchased items is not allowed. It can be enabled in the configuration wizard (assistkaufteil).");

                defaults.ManualWeight = true;
                defaults.MaterialValuation = NullIfEmpty(setup.GetValueOrDefault("kalk_ekbewertung"));
                defaults.MaterialValuation2 = "N";
            }

            // Applies when neither the setup nor the purchased-item valuation gave a value.
            defaults.MaterialValuation ??= "E";

            // The production-unit lot size wins when it is positive, otherwise the plain lot size
            // is used. For example, null and 0 give 0, and quantity 1 then falls back to 1.
            var lotSize = item.CalcLotSizeProductionUnit is > 0 ? item.CalcLotSizeProductionUnit.Value : item.CalcLotSize ?? 0m;
            defaults.Quantity1 = lotSize > 0 ? lotSize : 1m;
            // The item's own schema takes precedence over the setup schema, and "Std" is used when
            // both are empty.
            defaults.SchemaId = NullIfEmpty(item.CalculationSchemaCode?.Trim()) ?? defaults.SchemaId ?? "Std";

            await ApplyVersionAsync(defaults, item, setup.GetValueOrDefault("item_routing_choose", string.Empty), ct);

            // Same rule as the creation check: any material or routing line whose variant text
            // contains "J" makes a variant mandatory.
            defaults.VariantRequired = await beasContext.ItemMaterials.AsNoTracking()
                    .AnyAsync(x => x.ItemCode == code && x.VariantsRaw.Contains("J"), ct)
                || await beasContext.ItemRoutings.AsNoTracking()
                    .AnyAsync(x => x.ItemCode == code && x.ShortVariantDef.Contains("J"), ct);

            // the schema gives the template for automatic calculation and actual price
            return await WithSchemaTemplateAsync(defaults, ct);
        }

        private async Task<PrecalculationDefaultsDto> WithSchemaTemplateAsync(PrecalculationDefaultsDto defaults,
            CancellationToken ct)
        {
            if (defaults.SchemaId is not null)
            {
                // The template is read from whatever the lookup returns, so an unknown schema id
                // still reaches Template.
                var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, defaults.SchemaId, ct);

                (defaults.CalculateAutomatic, defaults.ActualPrice) = PrecalculationSchemaHeader.Template(schema);
            }

            return defaults;
        }

        // version: description and drawing from the version, bom and routing from the item or,
        // with version control, from the version
        private async Task ApplyVersionAsync(PrecalculationDefaultsDto defaults, ItemDB item,
            string routingChoose, CancellationToken ct)
        {
            // An empty version skips the lookup; otherwise the version is matched without regard
            // to case.
            var version = item.IVersionCode?.Trim() ?? string.Empty;
            defaults.Version = version;

            var itemVersion = version.Length == 0 ? null : await beasContext.ItemVersions.AsNoTracking()
                .FirstOrDefaultAsync(x => x.ItemCode == item.ItemCode && x.Version.ToUpper() == version.ToUpper(), ct);

            defaults.Description = NullIfEmpty(itemVersion?.Description) ?? item.ItemName;
            defaults.DrawingNumber = NullIfEmpty(itemVersion?.DrawingNumber) ?? item.DrawingNumber;

            // Only a version control value above 1 takes the bill of materials and routing from
            // the version; 0, 1 or null use the item code for both.
            var useVersionLines = (item.VersionControl ?? 0) > 1;
            defaults.BomItemCode = useVersionLines ? NullIfEmpty(itemVersion?.StlItemCode) : item.ItemCode;
            defaults.RoutingId = useVersionLines ? NullIfEmpty(itemVersion?.RoutingId) : item.ItemCode;

            // With a routing choice of "0" or empty, the routing of the bill of materials header
            // wins, and the version's routing is kept only when that header has none.
            if (useVersionLines && (routingChoose == "0" || routingChoose.Length == 0) && defaults.BomItemCode is not null)
            {
                var bomItem = defaults.BomItemCode;
                defaults.RoutingId = NullIfEmpty(await beasContext.BillOfMaterialHeaders.AsNoTracking()
                        .Where(x => x.ItemCode == bomItem)
                        .Select(x => x.RoutingId)
                        .FirstOrDefaultAsync(ct))
                    ?? defaults.RoutingId;
            }

            // Whatever is still missing falls back to the item code, so both values are never null
            // on return.
            defaults.BomItemCode ??= item.ItemCode;
            defaults.RoutingId ??= item.ItemCode;
        }

        /// <summary>
        /// Also trims the values it keeps, so callers get codes without padding.
        /// </summary>
        private static string? NullIfEmpty(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

        /// <summary>
        /// Reference checks the Validate method cannot make: item, schema and variant on creation,
        /// customer, project and task always.
        /// </summary>
        private async Task ValidateReferencesAsync(PrecalculationDomain domain, bool isNew)
        {
            // All failures are collected, so a single exception reports every bad reference at
            // once.
            var problems = new List<string>();

            if (isNew)
            {
                var itemExists = await beasContext.Items.AnyAsync(x => x.ItemCode == domain.ItemCode);
                if (!itemExists) problems.Add($"Item '{domain.ItemCode}' does not exist.");

                var schema = domain.SchemaId;
                var schemaExists = await beasContext.CalculationSchemas.AnyAsync(x => x.Code == schema);
                if (!schemaExists) problems.Add($"Calculation schema '{schema}' does not exist.");

                // an item with variant-specific lines needs a variant at creation
                var variantRequired = domain.ShortVariant is not null
                    ? false
                    : await beasContext.ItemMaterials.AsNoTracking()
                          .AnyAsync(x => x.ItemCode == domain.ItemCode && x.VariantsRaw.Contains("J"))
                      || await beasContext.ItemRoutings.AsNoTracking()
                          .AnyAsync(x => x.ItemCode == domain.ItemCode && x.ShortVariantDef.Contains("J"));

                if (variantRequired)
                    problems.Add("A variant is required: the item's bill of materials or routing has variant-specific lines.");
            }

            var customerCode = domain.CustomerCode;

            // The customer, project and task checks run on updates as well as on creation.
            if (customerCode is not null && !await beasContext.BusinessPartners.AnyAsync(x => x.CardCode == customerCode))
                problems.Add($"Customer '{customerCode}' does not exist.");

            var project = domain.Project;

            if (project is not null)
            {
                if (!await beasContext.Projects.AnyAsync(x => x.Code == project))
                    problems.Add($"Project '{project}' does not exist.");
                else if (domain.TaskId is { } taskId &&
                         !await beasContext.ProjectTasks.AnyAsync(x => x.Prjuid == taskId && x.PrjCode == project))
                    problems.Add($"Task {taskId} does not belong to project '{project}'.");
            }
            else if (domain.TaskId is not null)
            {
                problems.Add("A task needs a project.");
            }

            // Messages are joined with spaces into one ValidationException.
            if (problems.Count > 0)
                throw new global::System.ComponentModel.DataAnnotations.ValidationException(string.Join(" ", problems));
        }

        /// <summary>
        /// Fills the customer name and address from the business partner; no code, an unchanged code
        /// or a typed name keep the stored value.
        /// </summary>
        private async Task FillCustomerNameAsync(PrecalculationDB entity,
            string? previousCustomerCode, string? previousCustomerName)
        {
            // The lookup runs only when a code is set, the code changed, and the name is blank or
            // unchanged. For example, switching from C1 to C2 while keeping the stored name
            // reloads it, while also typing a new name keeps the typed one.
            if (entity.CustomerCode is { } code && code != previousCustomerCode &&
                !(!string.IsNullOrWhiteSpace(entity.CustomerName) && entity.CustomerName != previousCustomerName))
            {
                var customer = await beasContext.BusinessPartners.AsNoTracking()
                    .Where(x => x.CardCode == code)
                    .Select(x => new { x.CardName, x.Address, x.ZipCode, x.City })
                    .FirstOrDefaultAsync();

                // An unknown customer code leaves the current name untouched.
                if (customer is not null)
                {
                    // Name, street and zip with city on three CRLF-separated lines, cut to 255
                    // characters.
                    var name = $"{customer.CardName}\r\n{customer.Address}\r\n{customer.ZipCode} {customer.City}";
                    entity.CustomerName = name.Length > 255 ? name[..255] : name;
                }
            }
        }

        /// <summary>The setup variables the create form's defaults read (global values).</summary>
        private static readonly string[] SetupKeys =
        [
            "kalk_schema", "kalk_bewertung", "kalk_bewertung2", "kalk_bsonderpreis",
            "kalk_bblanketagreementprice", "assistkaufteil", "kalk_ekbewertung", "item_routing_choose"
        ];

        /// <summary>
        /// A settings service is created on the same context for each call and asked only for the
        /// keys in SetupKeys.
        /// </summary>
        private async Task<IReadOnlyDictionary<string, string>> ReadSetupAsync(CancellationToken ct) =>
            await new global::BeasBusiness.Services.Implementations.System.SystemSettings.SystemSettingsService(beasContext)
                .GetMapAsync(SetupKeys);

        /// <summary>
        /// Default display lot size and factor of the standard analyses: the values the
        /// precalculation store fills into a header that has none (<c>PkStore</c>, 1 and 1).
        /// </summary>
        private static Task<(int?, decimal?)> ReadDisplayDefaultsAsync(CancellationToken ct) =>
            Task.FromResult<(int?, decimal?)>((1, 1m));
    }
}
