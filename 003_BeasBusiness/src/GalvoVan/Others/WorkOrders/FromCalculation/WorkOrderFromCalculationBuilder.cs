/*
 * Turns a flat, level-ordered precalculation structure into work order data: production positions,
 * BOM material lines, routing operations, and tool and resource rows, all gathered in one result
 * object. Build checks the quantity, copies the rows so later edits stay local, and starts a
 * recursive Walk at the first row. Walk scans the rows of one level in order. A produced item gets
 * a position plus a nested walk under its own line number. A phantom gets a nested walk on the
 * same parent. Other lines become material, operation, tool or resource rows. The line-number
 * counter, the tool position counter and the result are shared across all levels. Build then
 * stamps common fields onto every position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting.WorkOrderRoutingDALROREL;

namespace BeasBusiness.Others.WorkOrders.FromCalculation;

/// <summary>
/// Internal implementation of the eligible calculation structure flow.
/// </summary>
internal sealed class WorkOrderFromCalculationBuilder
{
    /// <summary>
    /// Recursion limit: phantom children are walked only below this level, production children up
    /// to and including it.
    /// </summary>
    private const int MaxProductionLevels = 20;
    /// <summary>
    /// Line type codes compared against the structure row's LineType; the root row and material
    /// rows share one handling branch in Walk.
    /// </summary>
    private const short LineTypeRoot = 100;
    private const short LineTypeMaterial = 50;
    private const short LineTypeOperation = 52;
    private const short LineTypePersonnel = 54;
    private const short LineTypeParallelResource = 55;
    private const short LineTypeAlternativeResource = 56;
    private const short LineTypeTool = 58;

    /// <summary>
    /// Copies of the caller's rows; Walk changes PlanningType and Optional in place, so the copies
    /// keep those edits out of the input list.
    /// </summary>
    private readonly List<PrecalculationStructureDB> rows;
    private readonly WorkOrderFromCalculationInput input;
    private readonly WorkOrderFromCalculationLookups lookups;
    /// <summary>
    /// Collects every position, material, routing, tool and WIP account request made during the
    /// walk; Build returns it.
    /// </summary>
    private readonly WorkOrderFromCalculationResult result = new();

    /// <summary>
    /// Last position line number handed out; NewPosition adds BomStep before each use, so with
    /// LastLineNumber 0 and step 10 the positions get 10, 20, 30.
    /// </summary>
    private int lastLineNumber;
    /// <summary>
    /// Running ToolPositionId for tool and resource rows, raised by 10 before each one and never
    /// reset, so the values rise across all levels of the order.
    /// </summary>
    private int toolPositionId;

    private WorkOrderFromCalculationBuilder(
        List<PrecalculationStructureDB> rows,
        WorkOrderFromCalculationInput input,
        WorkOrderFromCalculationLookups lookups)
    {
        this.rows = rows;
        this.input = input;
        this.lookups = lookups;
        // Seeded from the input so new positions number on from that value.
        lastLineNumber = input.LastLineNumber;
    }

    public static WorkOrderFromCalculationResult Build(
        IReadOnlyList<PrecalculationStructureDB> structure,
        WorkOrderFromCalculationInput input,
        WorkOrderFromCalculationLookups lookups)
    {
        // Rejects zero and negative quantities before any rows are copied; this quantity scales
        // every position and child quantity.
        if (input.Quantity <= 0m)
        {
            throw new ArgumentOutOfRangeException(nameof(input), "The quantity must be greater than zero.");
        }

        var builder = new WorkOrderFromCalculationBuilder(
            structure.Select(Clone).ToList(),
            input,
            lookups);

        // One sort counter for the top level; Walk takes it by ref, so SortIds rise in row order
        // and phantom children keep using the same sequence.
        var sortId = 0;
        builder.Walk(0, 1, input.Quantity, 0, 1m, ref sortId);

        foreach (var position in builder.result.Positions)
        {
            // Only a positive configuration id is copied; null or 0 leaves VariantRoutingIndex as
            // created.
            if (input.ConfigurationId.HasValue && input.ConfigurationId > 0)
            {
                position.VariantRoutingIndex = input.ConfigurationId;
            }

            // Applies to nested positions too, since every position of every level is in
            // result.Positions.
            position.Project = input.Project;
            position.StartDisposition = 1;
            position.StartTimeRequest = 1;
            position.StartBooking = 1;
            position.StartCapacityPlanning = 1;
            position.CanModifyWo = 1;
        }

        return builder.result;
    }

    /// <summary>
    /// Walks the flat structure for one BOM explosion level, creates material,
    /// routing and tool rows, applies the scrap rules and recurses for
    /// phantom output rows.
    /// </summary>
    /// <returns>The row index where the recursion for the current level had to stop.</returns>
    private int Walk(int startRow, int level, decimal quantity, int parentLine, decimal phantomFactor, ref int sortId)
    {
        // Position of the last BOM line or operation placed in this level; tool and resource rows
        // that follow an operation are attached to it.
        var insertPosition = 0;
        // Line number of the position just created for a produced item; the next material line
        // takes it as its link, and it is reset to 0 afterwards.
        var insertLineNumber = 0;
        // Warehouse carried from line to line within this level: NewPosition and NewBomLine fall
        // back to it when neither the line nor the item default gives one.
        var warehouse = "";
        // Time-type percents looked up by NewOperation and NewResource; they keep the last found
        // values for later rows of this level whose lookup misses.
        var marginalPercent = 0m;
        var fullPercent = 0m;
        // Start at 0, not null, so rows written before any lookup hit get 0 rather than the
        // default 1 used in NewTool and NewResource.
        int? apsView = 0;
        int? capacityPlanning = 0;
        // Set once a phantom was expanded, which forces renumbering of this level's BOM and
        // routing position texts.
        var renumberOp = false;
        // Materials placed in this level with an operation code, so a later operation row can
        // point them to its actual routing position.
        var materialsWithOperation = new List<(WorkOrderMaterialDB Material, int OperationId)>();

        // Declared outside the loop so the stopping index survives for the return value.
        var row = startRow;
        for (; row < rows.Count; row++)
        {
            var pk = rows[row];
            // A missing planning type counts as "K"; the change is made on the copied row.
            if (string.IsNullOrEmpty(pk.PlanningType))
            {
                pk.PlanningType = "K";
            }

            // A row of a lower level ends this branch; its index is returned so the caller can
            // continue from there.
            if (pk.Level < level)
            {
                break;
            }

            if (pk.LineType == LineTypeRoot || pk.LineType == LineTypeMaterial)
            {
                // Material rows of deeper levels fall through here and are only seen by the tool
                // and resource checks below.
                if (pk.Level == level)
                {
                    var recursionEnd = 0;
                    var quantityInventory = pk.QuantityInventory;
                    // A missing consumption quantity counts as 0, which also yields no scrap.
                    var consumption = pk.Quantity ?? 0m;
                    var whsFixed = 0m;

                    // Scrap percent becomes a fixed scrap quantity. Mode 2 grosses up: consumption
                    // 10 at 20% gives 10*20/80 = 2.5. Otherwise it is a plain share, 10/100*20 =
                    // 2. DontBookScrap 1 skips it.
                    if (pk.ScrapPercent > 0m && pk.DontBookScrap != 1)
                    {
                        var scrapPercent = pk.ScrapPercent.Value;
                        if (input.Settings.MaterialScrapCalculation == 2)
                        {
                            whsFixed = consumption * scrapPercent / (100m - scrapPercent);
                        }
                        else
                        {
                            whsFixed = consumption / 100m * scrapPercent;
                        }
                    }

                    // The root row gets no routing scrap.
                    var routingScrap = 1m;
                    if (pk.LineType != LineTypeRoot)
                    {
                        // Also writes insertPosition through ref; a line that goes on to BOM
                        // placement replaces it via FirstFreeBomLine.
                        routingScrap = RoutingScrapFactor(row, ref insertPosition);
                    }

                    // Routing scrap applies on top of consumption plus material scrap: consumption
                    // 10, material scrap 2 and factor 1.25 add 12*0.25 = 3, giving 5.
                    whsFixed += (consumption + whsFixed) * (routingScrap - 1m);

                    // A null QuantityInventory stays null here, which later makes the position
                    // quantity fall back to the walk quantity.
                    quantityInventory = quantityInventory + whsFixed;
                    // Marking the line "J" also makes the optional check below drop it, unless it
                    // is the root.
                    if (!IsValidOnDeliveryDate(pk) || !AppliesToVariant(pk))
                    {
                        // Delivery date or "short variant" do not match -> optional
                        quantityInventory = 0m;
                        pk.Optional = "J";
                    }

                    decimal scrapMultiplier;
                    // Per-unit rows are scaled to the walk quantity: stock 2 plus scrap 0.5 at
                    // QuantityPer 1 and quantity 4 gives 10. The same quantity multiplies the
                    // scrap passed to the material line, since whsFixed is still per unit.
                    if (pk.QuantityPer > 0m)
                    {
                        quantityInventory = quantityInventory / pk.QuantityPer.Value * quantity;
                        scrapMultiplier = quantity;
                    }
                    else
                    {
                        scrapMultiplier = 1m;
                    }

                    // The root always takes the walk quantity, even when its date or variant check
                    // failed.
                    if (pk.LineType == LineTypeRoot || quantityInventory == null)
                    {
                        quantityInventory = quantity;
                    }

                    // Lines with no or zero quantity produce nothing, and their children are not
                    // walked from here.
                    if (quantityInventory is not decimal positionQuantity || positionQuantity == 0m)
                    {
                        continue;
                    }

                    // Only lines marked "N" are used; the root is exempt.
                    if (pk.Optional != "N" && pk.LineType != LineTypeRoot)
                    {
                        continue;
                    }

                    // Starts at the line's own position and moves up past any BomLineId already
                    // taken under the same parent.
                    insertPosition = FirstFreeBomLine(parentLine, InitialPosition(pk));

                    var inventoryUnit = pk.InventoryUnit ?? "";
                    var consumptionUnit = pk.Unit ?? "";

                    // Phantoms
                    if (pk.CostElementKind == "E" && pk.PlanningType == "S" && pk.Active == 1)
                    {
                        // A phantom (kind "E", planning "S", active 1) gets no position. Its
                        // children are walked one level deeper but under the same parent line. The
                        // phantom itself is also excluded from the material lines below.
                        if (pk.LineType != LineTypeRoot && pk.Quantity > 0m)
                        {
                            decimal childPhantomFactor;
                            // With fixed scrap, the factor is the phantom's total quantity per
                            // walk quantity: position quantity 8 plus scrap 2 at walk quantity 2
                            // gives 5. Without it, the phantom's consumption quantity is the
                            // factor. Factors multiply through nested phantoms.
                            if (pk.Scrap > 0m)
                            {
                                positionQuantity += pk.Scrap.Value;
                                childPhantomFactor = phantomFactor * (positionQuantity / quantity);
                            }
                            else
                            {
                                childPhantomFactor = phantomFactor * pk.Quantity.Value;
                            }

                            // Beyond the level cap the children are not walked; recursionEnd then
                            // stays 0, and the loop goes on to those child rows at this level.
                            if (level < MaxProductionLevels)
                            {
                                recursionEnd = Walk(row + 1, level + 1, positionQuantity, parentLine, childPhantomFactor, ref sortId);
                            }

                            renumberOp = true;
                        }
                    }

                    // Produced items (kind "E", planning "A", active or unset) and the root each
                    // get their own position, and their children are walked under its line number.
                    if ((pk.CostElementKind == "E" && pk.PlanningType == "A" && (pk.Active ?? 1) == 1) ||
                        pk.LineType == LineTypeRoot)
                    {
                        var itemCode = (pk.ItemCode ?? "").Trim();
                        // The position records insertPosition, its BOM slot under the parent, as
                        // ParentOperationId; the call may also change the carried warehouse.
                        var newPosition = NewPosition(pk, level, positionQuantity, inventoryUnit, consumptionUnit, parentLine, insertPosition, ref warehouse);
                        insertLineNumber = newPosition.LineNumber;
                        // Each new position queues a WIP account request with its trimmed item
                        // code and the warehouse in effect after NewPosition.
                        result.WipAccountRequests.Add(new WipAccountRequest(newPosition, itemCode, warehouse));

                        if (level <= MaxProductionLevels)
                        {
                            // Children of a new position get their own SortId sequence starting at
                            // 0.
                            var childSortId = 0;
                            // Children are walked with the position quantity rounded by the line's
                            // rounding settings.
                            var quantityForPosition = WorkOrderMaterialQuantity.Round(
                                positionQuantity,
                                pk.RoundType,
                                pk.RoundDecimals);
                            recursionEnd = Walk(row + 1, level + 1, quantityForPosition, newPosition.LineNumber, phantomFactor, ref childSortId);
                        }
                    }

                    // Every active non-root line that is not a phantom becomes a material line
                    // under the current parent. This includes produced items, which link to their
                    // new position through insertLineNumber.
                    if (pk.LineType != LineTypeRoot && pk.PlanningType != "S" && (pk.Active ?? 1) == 1)
                    {
                        // SortIds rise across materials and operations of this level in row order.
                        var insertedMaterial = NewBomLine(pk, parentLine, insertPosition, sortId++, insertLineNumber, phantomFactor, whsFixed * scrapMultiplier, ref warehouse);
                        insertLineNumber = 0;
                        // A code that parses to 0 or fails to parse means the material is tied to
                        // no operation.
                        var operationCode = ToLong(pk.OperationCode);
                        if (operationCode > 0)
                        {
                            insertedMaterial.OperationId = operationCode;
                            materialsWithOperation.Add((insertedMaterial, operationCode));
                        }
                    }

                    // Skips the rows the nested walk consumed; the loop increment lands on
                    // recursionEnd, the first row of a lower level.
                    if (recursionEnd != 0)
                    {
                        row = recursionEnd - 1;
                    }

                    continue;
                }
            }

            // Operations count only at the current level, with a positive total quantity and
            // Optional "N".
            if (pk.LineType == LineTypeOperation && pk.Level == level &&
                pk.TotalQuantityInventory > 0m && pk.Optional == "N")
            {
                // Active needs four checks to pass: the quantity rule, the delivery date, the
                // second flag digit not being 1, and the variant. A null Flags passes the flag
                // test.
                var active = IsOperationActive(pk, quantity) &&
                    IsValidOnDeliveryDate(pk) &&
                    FlagDigit(pk.Flags, 2) != 1 &&
                    AppliesToVariant(pk);

                string activeFlag;
                // With TakeInactiveOperations, inactive operations are still written but carry
                // Active "N".
                if (!active && input.Settings.TakeInactiveOperations)
                {
                    active = true;
                    activeFlag = "N";
                }
                else
                {
                    activeFlag = "J";
                }

                if (!active)
                {
                    continue;
                }

                // Starts at the line's own position and moves past PosIds already used under this
                // parent; the value stays in insertPosition for the tools and resources that
                // follow.
                insertPosition = FirstFreeRoutingLine(parentLine, InitialPosition(pk));

                // The active operations assigned to the material
                // must be updated with the new position ID.
                foreach (var (material, sourceOp) in materialsWithOperation)
                {
                    // Only the first earlier material whose source operation code equals this
                    // row's PositionOverride is remapped. Further matches keep the code, and
                    // materials placed after this operation are not remapped by it.
                    if (pk.PositionOverride != null && sourceOp == pk.PositionOverride)
                    {
                        material.OperationId = insertPosition;
                        break;
                    }
                }

                NewOperation(pk, parentLine, insertPosition, sortId++, activeFlag, phantomFactor, ref marginalPercent, ref fullPercent);
                continue;
            }

            // Tools are taken from any deeper level with a positive total quantity; the counter
            // step gives each one its own ToolPositionId.
            if (pk.LineType == LineTypeTool && pk.Level > level && pk.TotalQuantityInventory > 0m)
            {
                toolPositionId += 10;
                // insertPosition still holds the position of the last operation placed, which
                // is the one the tool belongs to.
                NewTool(pk, parentLine, insertPosition, ref apsView);
                continue;
            }

            // Personnel, parallel and alternative resources count only exactly one level below,
            // and they share the tool counter.
            if ((pk.LineType == LineTypePersonnel || pk.LineType == LineTypeParallelResource || pk.LineType == LineTypeAlternativeResource) &&
                pk.Level == level + 1 && pk.TotalQuantityInventory > 0m)
            {
                toolPositionId += 10;
                NewResource(pk, parentLine, insertPosition, ref apsView, ref capacityPlanning, ref marginalPercent, ref fullPercent);
            }
        }

        // Renumber
        if (input.Settings.RenumberBom || renumberOp)
        {
            // Position texts of this parent's materials become multiples of BomStep in list order,
            // e.g. step 10 gives "10", "20", "30"; routings below follow the same scheme with
            // RoutingStep.
            var nextLineNumber = input.Settings.BomStep;
            foreach (var material in result.Materials.Where(m => m.LineNumber == parentLine))
            {
                material.PositionText = nextLineNumber.ToString(CultureInfo.InvariantCulture);
                nextLineNumber += input.Settings.BomStep;
            }
        }

        if (input.Settings.RenumberRouting || renumberOp)
        {
            var nextLineNumber = input.Settings.RoutingStep;
            foreach (var routing in result.Routings.Where(r => r.LineNumber == parentLine))
            {
                routing.PositionText = nextLineNumber.ToString(CultureInfo.InvariantCulture);
                nextLineNumber += input.Settings.RoutingStep;
            }
        }

        // Index of the first row of a lower level, or rows.Count when the structure ended.
        return row;
    }

    /// <summary>
    /// Calculates the product of all routing scrap percentages that hang on the
    /// given material.
    /// </summary>
    private decimal RoutingScrapFactor(int row, ref int posArbgang)
    {
        // Only operations at the material's own level inside its branch count, with scrap strictly
        // between 0 and 100 and valid on the delivery date.
        var material = rows[row];
        var result = 1m;

        // The scan starts at the first row of the material's own branch and stops at the first
        // row of a lower level.
        var levelIndex = rows.FindLastIndex(row, r => r.Level < material.Level) + 1;
        if (levelIndex < 0)
        {
            return result;
        }

        for (var index = levelIndex; index < rows.Count; index++)
        {
            var pk = rows[index];
            if (pk.Level < material.Level)
            {
                break;
            }

            if (pk.LineType != LineTypeOperation || pk.Level != material.Level)
            {
                continue;
            }

            if ((pk.Scrap ?? 0m) == 0m || pk.Scrap >= 100m || !IsValidOnDeliveryDate(pk))
            {
                continue;
            }

            // posArbgang receives the position of every operation examined, so it ends up holding
            // the last one reached.
            var position = pk.Position ?? pk.PositionOverride;
            posArbgang = position ?? 0;
            // Scrap 20 gives 1/(1-0.2) = 1.25: 12.5 input less 20% loss leaves 10.
            var factor = 1m / (1m - pk.Scrap.Value / 100m);

            if (input.Settings.RoutingMaterialScrapBehavior == 1)
            {
                // Only the operation the material is assigned to counts.
                if (position == null || position != ToLong(material.OperationCode))
                {
                    continue;
                }

                result *= factor;
                break;
            }

            // In other modes all factors multiply: 20% and 50% give 1.25 * 2 = 2.5.
            result *= factor;
        }

        return result;
    }

    private WorkOrderPositionDB NewPosition(
        PrecalculationStructureDB pk,
        int level,
        decimal quantity,
        string inventoryUnit,
        string consumptionUnit,
        int parentLine,
        int pos,
        ref string warehouse)
    {
        // The new line number is also the LineNumber under which this position's own materials and
        // routings are filed.
        lastLineNumber += input.Settings.BomStep;

        // Stage is level - 1, so the root is stage 0. QuantityWaste is the ScrapFactorPercent
        // share of the quantity, e.g. 5% of 200 gives 10.
        var wop = new WorkOrderPositionDB
        {
            DocEntry = input.DocEntry,
            LineNumber = lastLineNumber,
            Barcode = WorkOrderBarcode.For(input.DocEntry, lastLineNumber),
            SalesOrderDocNum = input.SalesOrderDocNum,
            SalesOrderLine = input.SalesOrderLine,
            BaseEntry = input.BaseEntry,
            ItemCode = pk.ItemCode,
            ItemName = pk.Description,
            Stage = (short)(level - 1),
            QuantityPlanned = quantity,
            QuantityConsumption = quantity,
            UnitConversionFactor = 1m,
            StockUnitOfMeasureCode = inventoryUnit,
            UnitOfMeasureCode = consumptionUnit,
            QuantityWaste = quantity / 100m * pk.ScrapFactorPercent,
            DrawingNumber = pk.DrawingNumber,
            UDF1 = pk.Udf1,
            UDF2 = pk.Udf2,
            UDF3 = pk.Udf3,
            UDF4 = pk.Udf4,
            QuantityOrdered = quantity,
            QuantityMade = 0m,
            DeliveryDate = input.DeliveryDate,
            Closed = false,
            PrintFlag = "N",
            Version = pk.Version,
            Din = pk.Din,
            RawMaterialId = pk.ToolId,
            MatchCode = "",
            GroupCode = pk.MaterialGroup,
            ParentLineNumber = parentLine,
            ParentOperationId = pos,
            PrecalculationId = pk.PrecalculationId,
            PrecalculationLine = pk.BuchnrId,
            CreatedTimestamp = input.Now,
            ModifiedTimestamp = input.Now,
            CreatedUser = input.User,
            ModifiedUser = input.User
        };

        // Root takes the calculation warehouse, else the carried value. A non-root line with its
        // own warehouse uses it without changing the carried value. Otherwise the item default
        // replaces the carried value when present, and the carried value from an earlier line is
        // used if there is none.
        if (pk.LineType == LineTypeRoot)
        {
            if (lookups.CalculationWarehouse != null)
            {
                warehouse = lookups.CalculationWarehouse;
            }

            if (warehouse != "")
            {
                wop.WarehouseCode = warehouse;
            }
        }
        else if (string.IsNullOrEmpty(pk.WhsCode))
        {
            // Without a warehouse in the line, take the default warehouse of the material master item
            if (lookups.ItemDefaultWarehouses.TryGetValue(pk.ItemCode ?? "", out var defaultWhs))
            {
                warehouse = defaultWhs ?? "";
            }

            if (warehouse != "")
            {
                wop.WarehouseCode = warehouse;
            }
        }
        else
        {
            wop.WarehouseCode = pk.WhsCode;
        }

        if (!string.IsNullOrEmpty(pk.BinCode))
        {
            wop.BinCode = pk.BinCode;
        }

        // Adding here puts the position in Build's final loop, in creation order.
        result.Positions.Add(wop);
        return wop;
    }

    private WorkOrderMaterialDB NewBomLine(
        PrecalculationStructureDB pk,
        int parentLine,
        int pos,
        int sortId,
        int linkLine,
        decimal phantomFactor,
        decimal scrapConsumption,
        ref string warehouse)
    {
        // LineNumber is the parent position and BomLineId the slot from FirstFreeBomLine. Stock
        // and consumption quantities are per-unit values scaled by the phantom factor. Scrap adds
        // the computed scrap quantity to the line's fixed scrap.
        var wom = new WorkOrderMaterialDB
        {
            DocEntry = input.DocEntry,
            LineNumber = parentLine,
            BomLineId = pos,
            SortId = sortId,
            ToLineNumber = linkLine,
            PositionText = pk.PositionText,
            ItemCode = pk.ItemCode,
            ItemName = pk.Description,
            DrawingNumber = pk.DrawingNumber,
            Version = pk.Version,
            DinStandard = pk.Din,
            MatchCode = pk.MatchCode,
            Group = pk.MaterialGroup,
            RawMaterialId = pk.ToolId,
            StockQuantity = (pk.QuantityInventory ?? 0m) * phantomFactor,
            ConsumptionQuantity = (pk.Quantity ?? 0m) * phantomFactor,
            QuantityPer = pk.QuantityPer,
            Dimension1 = pk.Dimension1,
            Dimension2 = pk.Dimension2,
            Dimension3 = pk.Dimension3,
            UserText = Left(pk.Info, 255),
            ConsumptionUnit = pk.Unit,
            WarehouseUnit = pk.InventoryUnit,
            RoundType = pk.RoundType,
            RoundDecimals = pk.RoundDecimals,
            Density = pk.Density,
            Form = pk.Form,
            PlanningMethod = pk.PlanningType,
            Closed = false,
            UnitConversionFactor = pk.UnitConversion,
            CreatedTimestamp = input.Now,
            ModifiedTimestamp = input.Now,
            CreatedUser = input.User,
            ModifiedUser = input.User,
            MaterialCost = pk.PurchasePrice,
            FullCostSurcharge = pk.FullCostSurchargePercent,
            MarginalCostSurcharge = pk.MarginalCostSurchargePercent,
            ScrapPercent = pk.ScrapPercent,
            DontBookScrap = pk.DontBookScrap,
            Info = pk.BomInfo,
            UDF1 = pk.Udf1,
            UDF2 = pk.Udf2,
            UDF3 = pk.Udf3,
            UDF4 = pk.Udf4,
            UDF5 = pk.Udf5,
            UDF6 = pk.Udf6,
            UDF7 = pk.Udf7,
            UDF8 = pk.Udf8,
            UDF9 = pk.Udf9,
            UDF10 = pk.Udf10,
            UDF11 = pk.Udf11,
            UDF12 = pk.Udf12,
            UDF13 = pk.Udf13,
            UDF14 = pk.Udf14,
            UDF15 = pk.Udf15,
            ColorId = pk.ColorId,
            StatusIcon = pk.ItemBitmapName,
            Scrap = (pk.Scrap ?? 0m) + scrapConsumption
        };

        // By default the input values equal the consumption quantity and unit with factor 1.
        wom.InputQuantity = wom.ConsumptionQuantity;
        wom.InputFactor = 1m;
        wom.InputUnit = pk.Unit;
        // Only considered when a stored input unit differs from the consumption unit; a null
        // InputUnit counts as equal.
        if (pk.Unit != null && pk.Unit != (pk.InputUnit ?? pk.Unit))
        {
            // The saved input unit is only used when the material master item
            // declares that unit as active, otherwise the consumption unit
            // is kept as it was posted by the calculation.
            if (lookups.ActiveUnits.TryGetValue((pk.ItemCode ?? "").Trim(), out var activeUnits) &&
                activeUnits.Contains(pk.InputUnit))
            {
                wom.InputQuantity = pk.InputQuantity;
                wom.InputFactor = pk.InputFactor;
                wom.InputUnit = pk.InputUnit;
            }
        }

        // Same warehouse fallback as for non-root positions, but a bin is set only together with
        // an explicit line warehouse.
        if (string.IsNullOrEmpty(pk.WhsCode))
        {
            // Without a warehouse in the line, take the default warehouse of the material master item
            if (lookups.ItemDefaultWarehouses.TryGetValue(pk.ItemCode ?? "", out var defaultWhs))
            {
                warehouse = defaultWhs ?? "";
            }

            if (warehouse != "")
            {
                wom.WarehouseCode = warehouse;
            }
        }
        else
        {
            wom.WarehouseCode = pk.WhsCode;
            if (!string.IsNullOrEmpty(pk.BinCode))
            {
                wom.BinCode = pk.BinCode;
            }
        }

        result.Materials.Add(wom);
        return wom;
    }

    private void NewOperation(
        PrecalculationStructureDB pk,
        int parentLine,
        int pos,
        int sortId,
        string active,
        decimal phantomFactor,
        ref decimal marginalPercent,
        ref decimal fullPercent)
    {
        // Multi-machine allocation values for every operation come from the first row, the root.
        var root = rows[0];
        // Cost fields are divided by this setting; full and marginal per-minute costs are also
        // rounded to six places.
        var costPer = (decimal)input.Settings.CostPer;

        // Auxiliary, idle and process times are multiplied by the phantom factor; setup times are
        // copied unscaled. ResourceOptimization is the sixth flag digit, 0 when missing.
        var wor = new WorkOrderRoutingDB
        {
            DocEntry = input.DocEntry,
            LineNumber = parentLine,
            PosId = pos,
            SortId = sortId,
            Closed = false,
            Active = active,
            OperationCode = pk.OperationCode,
            OperationType = pk.OperationType,
            ResourceId = pk.ResourceCode,
            Description = pk.Description,
            PlannedSetupTime = pk.SetupTimeTotal,
            SetupTime2 = pk.SetupTime,
            HandlingTime = pk.AuxiliaryTime * phantomFactor,
            TeardownTime = pk.IdleTime * phantomFactor,
            PlannedRunTime = pk.ProcessTime * phantomFactor,
            Utilization = pk.UseFactor,
            OperationCount = pk.Count,
            ScrapPercent = pk.ScrapFactorPercent,
            OverlapLimit = pk.TransitionTimeType,
            LotSize = pk.LotCount,
            PartialLotSize = pk.WaitTime,
            ProcessingType = pk.ProcessingType,
            MultiMachineRequirement = ToShort(pk.MultiMachineOperation),
            QuantityPer = pk.OperationQuantityPer,
            TimePerQuantity = pk.OperationTimePer,
            CreatedTimestamp = input.Now,
            ModifiedTimestamp = input.Now,
            CreatedUser = input.User,
            ModifiedUser = input.User,
            SlaveOpBelongsToMaster = ToInt(pk.Dimension1),
            MultiMachineAllocation = root.MultiMachineAssignment ?? "N",
            MultiMachineAllocationQty = root.MultiMachineAssignmentCount,
            SubcontractPrice = pk.ExternalPrice ?? 0m,
            SubcontractPricePer = pk.ExternalPricePer ?? 1m,
            SubcontractMinPrice = pk.ExternalMinPrice ?? 0m,
            SubcontractTransportPrice = pk.TransportPrice ?? 0m,
            SubcontractTransportPriceType = pk.TransportPriceA ?? 0,
            VendorCode = pk.CardCode,
            SubcontractItemCode = pk.MatchCode,
            UDF1 = pk.Udf1,
            UDF2 = pk.Udf2,
            UDF3 = pk.Udf3,
            UDF4 = pk.Udf4,
            UDF5 = pk.Udf5,
            UDF6 = pk.Udf6,
            UDF7 = pk.Udf7,
            UDF8 = pk.Udf8,
            UDF9 = pk.Udf9,
            UDF10 = pk.Udf10,
            UDF11 = pk.Udf11,
            UDF12 = pk.Udf12,
            UDF13 = pk.Udf13,
            UDF14 = pk.Udf14,
            UDF15 = pk.Udf15,
            ColorId = pk.ColorId,
            PositionText = pk.PositionText,
            BitmapName = pk.ItemBitmapName,
            QualityControlId = pk.QcId,
            Milestone = pk.Milestone,
            ConfirmInUnits = pk.Unit,
            ConfirmFactor = pk.UnitConversion ?? 1m,
            Bde = pk.TimeRecording ?? "J",
            CostExtended = pk.CostExtended,
            Instructions = pk.Info,
            TimeTypeId = pk.TimeTypeId,
            TimeTypeGkPercent = pk.TimeTypeMarginalPercent,
            TimeTypeVkPercent = pk.TimeTypeFullPercent,
            FullCostPerMinute = RoundCost(pk.OperationFullCost / costPer),
            MarginalCostPerMinute = RoundCost(pk.OperationMarginalCost / costPer),
            TrTimeTypeId = pk.SetupTimeTypeId,
            SetupTimeTypeGkPercent = pk.SetupTimeTypeMarginalPercent,
            SetupTimeTypeVkPercent = pk.SetupTimeTypeFullPercent,
            SetupCostGk = pk.TrGk / costPer,
            SetupCostVk = pk.TrVk / costPer,
            ThTimeTypeId = pk.AuxiliaryTimeTypeId,
            HandlingTimeTypeGkPercent = pk.AuxiliaryTimeTypeMarginalPercent,
            HandlingTimeTypeVkPercent = pk.AuxiliaryTimeTypeFullPercent,
            HandlingCostGk = pk.ThGk / costPer,
            HandlingCostVk = pk.ThVk / costPer,
            TnTimeTypeId = pk.IdleTimeTypeId,
            TeardownTimeTypeGkPercent = pk.IdleTimeTypeMarginalPercent,
            TeardownTimeTypeVkPercent = pk.IdleTimeTypeFullPercent,
            TeardownCostGk = pk.TnGk / costPer,
            TeardownCostVk = pk.TnVk / costPer,
            PersonCostActive = pk.PersonnelCostActive,
            PTimeTypeId = pk.PersonnelTimeTypeId,
            PersonCostGk = pk.PGk / costPer,
            PersonCostVk = pk.PVk / costPer,
            PersonTimeTypeGkPercent = pk.PersonnelTimeTypeMarginalPercent,
            PersonTimeTypeVkPercent = pk.PersonnelTimeTypeFullPercent,
            Flags = pk.Flags,
            ResourceOptimization = FlagDigit(pk.Flags ?? "", 6) ?? 0,
            PurchaseOrderWarehouse = pk.WhsCode,
            ScrapFixedQty = pk.Scrap
        };

        // When the row has no marginal percent, both percents come from the time-type lookup; on a
        // miss the values from an earlier lookup in this level are reused.
        if (pk.TimeTypeMarginalPercent == null && !string.IsNullOrEmpty(wor.TimeTypeId))
        {
            ApplyTimeTypePercents(wor.TimeTypeId, ref marginalPercent, ref fullPercent);
            wor.TimeTypeGkPercent = marginalPercent;
            wor.TimeTypeVkPercent = fullPercent;
        }

        result.Routings.Add(wor);
    }

    private void NewTool(
        PrecalculationStructureDB pk,
        int parentLine,
        int pos,
        ref int? apsView)
    {
        var costPer = (decimal)input.Settings.CostPer;

        // Tool rows are typed "W", and several tool fields are read from structure columns that
        // other line types use for transport and external prices.
        var wot = NewResourceRow(pk, parentLine, pos);
        wot.ResourceType = "W";
        wot.Quantity = ToInt(pk.QuantityInventory);
        wot.DrawingNumber = pk.DrawingNumber;
        wot.Description = pk.Description;
        wot.ToolType = pk.RawMaterial;
        wot.Yield = pk.QuantityPer;
        wot.DeterminedTime = ToLong(pk.AlternativeFlag);
        wot.CapacityPlanning = ToLong(pk.TypeUser1);
        wot.UDF1 = pk.Udf1;
        wot.UDF2 = pk.Udf2;
        wot.UDF3 = pk.Udf3;
        wot.UDF4 = pk.Udf4;
        wot.TimeCostTimePer = pk.ToolTimeCostPer;
        wot.CostCenter = pk.TransportPrice;
        wot.OperatingDuration = pk.TransportPriceA;
        wot.OperatingTime = pk.ExternalMinPrice;
        wot.KTimeTypeId = pk.SetupTimeTypeId;
        wot.CostPer = ToLong(pk.TypeUser2);
        wot.KTimeTypeGkPercent = pk.SetupTimeTypeMarginalPercent;
        wot.KTimeTypeVkPercent = pk.SetupTimeTypeFullPercent;
        wot.MaintenanceCost = pk.ExternalPrice;
        wot.MaintenanceCostPer = pk.ExternalPricePer;
        wot.TimeCostGk = pk.OperationMarginalCost / costPer;
        wot.TimeCostVk = pk.OperationFullCost / costPer;
        wot.WTimeTypeId = pk.AuxiliaryTimeTypeId;
        wot.WTimeTypeGkPercent = pk.AuxiliaryTimeTypeMarginalPercent;
        wot.WTimeTypeVkPercent = pk.AuxiliaryTimeTypeFullPercent;
        wot.WaitTimeType = ToInt(pk.TransitionTimeType);
        wot.WaitTime = ToInt(pk.WaitTime);
        wot.Alternative = ToLong(pk.AlternativeFlag);
        wot.ProcessTime = pk.ProcessTime;
        wot.SetupTime = pk.SetupTime;
        wot.TimeTypeId = pk.TimeTypeId;
        wot.QuantityPer = pk.OperationQuantityPer;
        wot.QuantityTimePer = pk.OperationTimePer;
        wot.TimeTypeGkPercent = pk.TimeTypeMarginalPercent;
        wot.TimeTypeVkPercent = pk.TimeTypeFullPercent;
        // The APS view found for this tool stays in the walk-level variable and also applies to
        // later tools and parallel resources without their own entry.
        if (pk.ResourceCode != null && lookups.ToolApsViews.TryGetValue(pk.ResourceCode, out var toolApsView))
        {
            apsView = toolApsView;
        }

        wot.ApsView = apsView ?? 1;

        result.Tools.Add(wot);
    }

    private void NewResource(
        PrecalculationStructureDB pk,
        int parentLine,
        int pos,
        ref int? apsView,
        ref int? capacityPlanning,
        ref decimal marginalPercent,
        ref decimal fullPercent)
    {
        var costPer = (decimal)input.Settings.CostPer;

        var wot = NewResourceRow(pk, parentLine, pos);
        // Share defaults to 100 when Dimension1 is null.
        wot.Share = pk.Dimension1 ?? 100m;
        wot.IgnoreOwnResourcePrice = pk.PersonnelCostActive;
        // Maps line types to resource type codes; only parallel resources read capacity planning
        // and APS view, which carry over as in NewTool.
        switch ((int?)pk.LineType)
        {
            case LineTypePersonnel:
                wot.ResourceType = "P";
                break;
            case LineTypeParallelResource:
                if (pk.ResourceCode != null && lookups.Resources.TryGetValue(pk.ResourceCode, out var resource))
                {
                    capacityPlanning = resource.Item1;
                    apsView = resource.Item2;
                }

                wot.ResourceType = "A";
                wot.Alternative = ToLong(pk.AlternativeFlag);
                wot.ApsView = apsView ?? 1;
                wot.CapacityPlanning = capacityPlanning ?? 1;
                break;
            case LineTypeAlternativeResource:
                wot.ResourceType = "R";
                wot.AllowManualChange = pk.AllowManualChange;
                wot.OptimizedId = pk.OptimizedId;
                wot.QuantityScrap = pk.QuantityScrap;
                break;
        }

        wot.AdditionalInfo = pk.Info;
        wot.ProcessTime = pk.ProcessTime;
        wot.SetupTime = pk.SetupTime;
        wot.Yield = pk.UseFactor;
        wot.Count = pk.Count;
        wot.TimeTypeId = pk.TimeTypeId;
        wot.QuantityPer = pk.OperationQuantityPer;
        wot.QuantityTimePer = pk.OperationTimePer;
        wot.FullCostPerMinute = RoundCost(pk.OperationFullCost / costPer);
        wot.MarginalCostPerMinute = RoundCost(pk.OperationMarginalCost / costPer);
        wot.TimeTypeGkPercent = pk.TimeTypeMarginalPercent;
        wot.TimeTypeVkPercent = pk.TimeTypeFullPercent;
        // Same time-type percent fallback as in NewOperation, sharing the same carried values.
        if (pk.TimeTypeMarginalPercent == null && !string.IsNullOrEmpty(pk.TimeTypeId))
        {
            ApplyTimeTypePercents(pk.TimeTypeId, ref marginalPercent, ref fullPercent);
            wot.TimeTypeGkPercent = marginalPercent;
            wot.TimeTypeVkPercent = fullPercent;
        }

        result.Tools.Add(wot);
    }

    private WorkOrderRoutingTUPADB NewResourceRow(PrecalculationStructureDB pk, int parentLine, int pos)
    {
        // Fields common to tool and resource rows: the parent line, the operation position, and
        // the current counter value.
        return new WorkOrderRoutingTUPADB
        {
            DocEntry = input.DocEntry,
            LineNumber = parentLine,
            PosId = pos,
            ToolPositionId = toolPositionId,
            SortPosition = pk.PositionOverride,
            Active = pk.Active,
            ToolCode = pk.ResourceCode,
            CreatedTimestamp = input.Now,
            ModifiedTimestamp = input.Now,
            CreatedUser = input.User,
            ModifiedUser = input.User
        };
    }

    private void ApplyTimeTypePercents(string timeTypeId, ref decimal marginalPercent, ref decimal fullPercent)
    {
        // On a miss both ref values keep their previous values; a found null becomes 0.
        if (lookups.TimeTypePercents.TryGetValue(timeTypeId, out var percents))
        {
            marginalPercent = percents.Item1 ?? 0m;
            fullPercent = percents.Item2 ?? 0m;
        }
    }

    private static int InitialPosition(PrecalculationStructureDB pk)
    {
        // PositionOverride wins over Position; zero or null in both gives 1.
        if (pk.PositionOverride is int positionOverride && positionOverride != 0)
        {
            return positionOverride;
        }

        if (pk.Position is int position && position != 0)
        {
            return position;
        }

        return 1;
    }

    private int FirstFreeBomLine(int parentLine, int pos)
    {
        // Each try scans all materials, and the search stops at 9999999 even if that slot is
        // taken.
        while (pos < 9999999 && result.Materials.Any(m => m.LineNumber == parentLine && m.BomLineId == pos))
        {
            pos++;
        }

        return pos;
    }

    private int FirstFreeRoutingLine(int parentLine, int pos)
    {
        // Same search for routings, capped at 9999.
        while (pos < 9999 && result.Routings.Any(r => r.LineNumber == parentLine && r.PosId == pos))
        {
            pos++;
        }

        return pos;
    }

    private static bool IsOperationActive(PrecalculationStructureDB pk, decimal quantity)
    {
        // With limit 100 and quantity 50: "K" is true, "G" false and "Z" false, since "Z" holds
        // only at exactly 100. An empty formula uses Active, where null counts as active; unknown
        // formulas count as active.
        var activeLimit = (decimal)(pk.ActiveValue1 ?? 0);
        var formula = pk.ActiveFormula ?? "";
        return formula switch
        {
            "" => pk.Active != 0,
            "N" => false,
            "K" => quantity < activeLimit,
            "G" => quantity > activeLimit,
            "Z" => quantity >= activeLimit && quantity <= activeLimit,
            _ => true
        };
    }

    private bool IsValidOnDeliveryDate(PrecalculationStructureDB pk)
    {
        // Missing bounds default to the delivery date, so an open bound always passes; both bounds
        // are inclusive and compared on date parts only.
        var deliveryDate = input.DeliveryDate.Date;
        if (pk.ValidFrom.GetValueOrDefault(deliveryDate).Date > deliveryDate ||
            pk.ValidTo.GetValueOrDefault(deliveryDate).Date < deliveryDate)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// With a short variant, the line must allow that short variant in its
    /// 35-character "short variants" flag string.
    /// </summary>
    private bool AppliesToVariant(PrecalculationStructureDB pk)
    {
        var shortVariant = input.ShortVariant;
        var definition = pk.ShortVariantDefinition;
        if (string.IsNullOrEmpty(shortVariant) || string.IsNullOrEmpty(definition))
        {
            return true;
        }

        // Letter A maps to index 0 and C to 2, so definition "JNN" with variant "C" hits 'N' and
        // fails. The 34 appended 'J' let positions past a short definition pass, and an index
        // outside the string passes too.
        var index = shortVariant[0] - 'A';
        var definition35 = definition + new string('J', 34);
        return index < 0 || index >= definition35.Length || definition35[index] == 'J';
    }

    private static int? FlagDigit(string? flags, int position)
    {
        if (flags == null)
        {
            return null;
        }

        // Position is 1-based: flags "000001" with position 6 gives 1. A string that is too short
        // or a non-digit gives 0.
        if (flags.Length < position)
        {
            return 0;
        }

        var character = flags[position - 1];
        return char.IsDigit(character) ? character - '0' : 0;
    }

    private static int ToLong(string? value)
    {
        // Trimmed integer parse in the invariant culture; null or unparsable text yields 0.
        return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var result)
            ? result
            : 0;
    }

    private static int? ToInt(decimal? value)
    {
        // Rounds half away from zero: 2.5 gives 3 and -2.5 gives -3; null stays null.
        return value == null ? null : (int)Math.Round(value.Value, MidpointRounding.AwayFromZero);
    }

    private static short? ToShort(decimal? value)
    {
        return value == null ? null : (short)Math.Round(value.Value, MidpointRounding.AwayFromZero);
    }

    private static decimal? RoundCost(decimal? value)
    {
        // Six decimals, half away from zero, e.g. 0.0000125 becomes 0.000013.
        return value == null ? null : Math.Round(value.Value, 6, MidpointRounding.AwayFromZero);
    }

    private static string? Left(string? value, int length)
    {
        // Cuts to the first length characters; null and shorter strings are returned unchanged.
        return value != null && value.Length > length ? value[..length] : value;
    }

    private static PrecalculationStructureDB Clone(PrecalculationStructureDB row)
    {
        return row.Copy();
    }
}
