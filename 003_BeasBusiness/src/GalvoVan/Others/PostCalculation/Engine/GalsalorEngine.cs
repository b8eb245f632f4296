using System.Globalization;

using BeasBusiness.Others.Precalculation.Engine;
using BeasBusiness.Others.Scripting;


namespace BeasBusiness.Others.PostCalculation.Engine;

/// <summary>
/// The tree over table 'GALSALOR': it fills the component hierarchy, plans and actual
/// figures of every line, evaluates the cost schema and builds the display lines.
/// </summary>
internal sealed class GalsalorEngine
{
    /// <summary>The deepest level the structure is expanded to; also the length setup texts are cut to.</summary>
    private const int MaximumLevels = 20;

    /// <summary>The loaded work order data.</summary>
    private readonly GalsalorData data;

    /// <summary>The parameters of the calculation.</summary>
    private readonly GalsalorParameters parameters;

    /// <summary>Prices, journal lines and other values looked up on demand.</summary>
    private readonly IGalsalorLookups lookups;

    /// <summary>The calculation taking shape.</summary>
    private readonly GalsalorResult result;


    /// <summary>'galsalor_viewtimeformat': how times are displayed.</summary>
    private readonly string viewTimeFormat;

    /// <summary>'arbplatz_kstje', at least 1.</summary>
    private readonly int resourceTimeUnit;

    /// <summary>'kalk_negqty': whether negative component quantities are valued.</summary>
    private readonly bool valueNegativeBomQuantities;

    /// <summary>How material movements are valued: the parameter, else 'galsalor_bewertung', else 'B'.</summary>
    private readonly string valuation;

    /// <summary>'bdeohnezwangbewertung': whether operations without booked times count their planned figures.</summary>
    private readonly string unbookedOperationValuation;

    /// <summary>'galsalor_baugruppe_bewertung': whether subassembly receipts are valued ('J').</summary>
    private readonly string assemblyValuation;

    /// <summary>
    /// 'matsollbewertung': how planned component quantities are priced.
    /// 'V' the material cost, 'W' the last goods receipt or else the last purchase,
    /// 'B' the last issue, otherwise a price of that valuation.
    /// </summary>
    private readonly string plannedMaterialValuation;

    /// <summary>'nakamatplan' or the parameter: 'J' values components at their planned cost.</summary>
    private readonly string materialAtPlannedCost;


    /// <summary>'A' for a subassembly or projection, 'S' otherwise.</summary>
    private readonly string typ;

    /// <summary>Whether only one level is calculated (type '1').</summary>
    private readonly bool singleLevel;

    /// <summary>Whether results are only displayed, not saved.</summary>
    private readonly bool display;

    /// <summary>Whether open purchase orders are valued.</summary>
    private readonly bool valueOrders;


    /// <summary>Whether this is a closing calculation.</summary>
    private readonly bool closeCalculation;

    /// <summary>The cost rate set resources are recosted with; empty keeps the stored rates.</summary>
    private readonly string costRate;

    /// <summary>'ftstl_profitcenter': 'M' the material's profit center, 'A' the work order line's.</summary>
    private readonly string bomProfitCenter;

    /// <summary>'ftpos_profitcenter': '2' the work order line's profit center, otherwise the operation's cost center.</summary>
    private readonly string timeProfitCenter;


    /// <summary>From which date transactions count.</summary>
    public DateTime From { get { return result.From; } }

    /// <summary>To which date transactions count.</summary>
    public DateTime To { get { return result.To; } }

    /// <summary>The cost types used, in order of first use.</summary>
    private List<GalsalorCostType> costTypes = [];

    /// <summary>The profit centers used.</summary>
    private Dictionary<string, GalsalorProfitCenter> profitCenters = [];


    /// <summary>'onelevelcalc' or the parameter: 'V' values manufactured components at their standard cost.</summary>
    private string oneLevelCalculation = "";

    /// <summary>'arbplatz_kstje', read when first needed: the divisor of resource cost rates.</summary>
    private long resourceCostPer;


    /// <summary>The quantity a projection calculates for, 0 otherwise.</summary>
    private decimal projectionQuantity;


    /// <summary>The planned quantity the components multiply the cost rates by.</summary>
    private decimal plannedConsumption;

    /// <summary>The planned stock quantity the planned figures multiply by.</summary>
    private decimal plannedStockQuantity;


    /// <summary>The delivered quantity plus the receipt quantity of the parameters.</summary>
    private decimal goodQuantity;

    /// <summary>The receipt quantity of the parameters.</summary>
    private readonly decimal receiptQuantity;


    /// <summary>Whether time receipts have been read once.</summary>
    private bool timeReceiptsLoaded;


    /// <summary>The planned marginal figures of a schema reference.</summary>
    private const int PlannedMarginal = 1;

    /// <summary>The actual marginal figures of a schema reference.</summary>
    private const int ActualMarginal = 2;

    /// <summary>The planned full figures of a schema reference.</summary>
    private const int PlannedFull = 3;

    /// <summary>The actual full figures of a schema reference.</summary>
    private const int ActualFull = 4;

    /// <summary>The material movements of a component.</summary>
    private const int MaterialMovements = 0;

    /// <summary>The receipt of a subassembly.</summary>
    private const int AssemblyMovements = 1;

    /// <summary>'bkstandardcost', read when first needed; 'no' when none is set.</summary>
    private string standardCalculation = "";

    /// <summary>'timetyp_sp', read when first needed: 'N' production time only, 'P' all times, otherwise by the operation's cost extension.</summary>
    private string timeTypeSetting = "";

    /// <summary>The lines whose schema this calculation installed.</summary>
    private readonly HashSet<int> installedTemplates = [];

    /// <summary>The figures to write back per work order line when saving.</summary>
    public List<GalsalorPositionUpdate> PositionUpdates {
        // Filled by BomAsync only while parameters.Save is set, one entry per evaluated work order
        // line; a line's entry is added after its subassemblies and operations were evaluated, so
        // deeper lines come before their parents, and the entries of every position of a run stay
        // in the list.
        get;
    } = [];

    /// <summary>
    /// Reads the setup once and settles the run's flags. Several values are first built in locals
    /// named like the readonly fields, because type '1' still changes them (subassembly valuation
    /// forced to 'J', the projection quantity kept, one-level calculation 'S') before they are
    /// stored at the end; type 'A' and all other types drop the projection quantity to 0, so later
    /// code can test projectionQuantity &gt; 0 alone.
    /// </summary>
    public GalsalorEngine(
        GalsalorData data,
        GalsalorParameters parameters,
        IGalsalorLookups lookups)
    {
        this.data = data;
        this.parameters = parameters;
        this.lookups = lookups;

        viewTimeFormat = data.Mget("galsalor_viewtimeformat", "h2");
        // ParseLong turns a non-number into 0 and rounds away from zero, so '60.5' gives 61;
        // Math.Max then keeps the unit at 1 or more, so '0' or text becomes 1.
        resourceTimeUnit = (int)Math.Max(1, ParseLong(data.Mget("arbplatz_kstje", "1")));
        valueNegativeBomQuantities =
                Pb.String2Boolean(data.Mget("kalk_negqty", "j"));

        // Kept exactly as read: UnbookedAtPlan compares it with 'J', 'J2' and 'J3' without
        // trimming or upper-casing, so any other value never lets an unbooked operation count at
        // plan.
        unbookedOperationValuation =
                data.Mget("bdeohnezwangbewertung", "N");
        // Cut to MaximumLevels (20) characters and trimmed; only the value 'J' switches on the
        // valuing of subassembly receipts in BomAsync and MaterialAsync.
        var assemblyValuation =
                Left(data.Mget("galsalor_baugruppe_bewertung", ""), MaximumLevels).Trim();
        // Upper-cased so that a setup 'w' or 'b' still meets the upper-case cases of
        // PlannedMaterialPriceAsync; an empty setup falls back to 'V', the component's material
        // cost.
        var plannedMaterialValuation =
                Left(data.Mget("matsollbewertung", "V"), MaximumLevels).ToUpperInvariant();
        plannedMaterialValuation =
                plannedMaterialValuation == "" ? "V" : plannedMaterialValuation;
        // The setup is upper-cased, but a non-empty parameter replaces it as given, so only an
        // exact 'J' from the parameter makes components count at their planned cost instead of
        // their movements.
        var materialAtPlannedCost =
                data.Mget("nakamatplan", "N").ToUpperInvariant();
        if (!string.IsNullOrEmpty(parameters.MaterialAtPlannedCost))
        {
            materialAtPlannedCost = parameters.MaterialAtPlannedCost;
        }

        // The projection quantity only survives for type '1'; the branches below set it to 0 for
        // every other type, and single-level runs also start with one-level calculation 'S'.
        projectionQuantity = 0m;
        oneLevelCalculation = "";
        if (parameters.Type == "1")
        {
            projectionQuantity = parameters.ProjectionQuantity;
            oneLevelCalculation = "S";
        }
        var valueOrders = parameters.IncludeOrders;
        receiptQuantity = parameters.ReceiptQuantity;
        // A non-empty parameter wins over both the empty start value and the 'S' of type '1'; an
        // empty value is read later from 'onelevelcalc' in BomMaterialAsync.
        if (!string.IsNullOrEmpty(parameters.OneLevelCalculation))
        {
            oneLevelCalculation = parameters.OneLevelCalculation;
        }
        var closeCalculation = parameters.CloseCalculation;
        string typ;
        bool singleLevel = false;
        // Type '1' is the only single-level type: subassembly lines are then not expanded, the
        // journal of the first position is read and subassembly receipts are always valued.
        if (parameters.Type == "1")
        {
            typ = "A";
            singleLevel = true;
            assemblyValuation = "J";
        }
        else if (parameters.Type == "A")
        {
            typ = "A";
            projectionQuantity = 0m;
        }
        else
        {
            typ = "S";
            projectionQuantity = 0m;
        }

        // Stores the settled locals; from here on the readonly fields hold the final values for
        // the whole run.
        this.assemblyValuation = assemblyValuation;
        this.plannedMaterialValuation = plannedMaterialValuation;
        this.materialAtPlannedCost = materialAtPlannedCost;
        this.valueOrders = valueOrders;
        this.closeCalculation = closeCalculation;
        this.typ = typ;
        this.singleLevel = singleLevel;

        // Cut to 20 characters and trimmed before it can stand in for an empty parameter;
        // MaterialAsync prices movements at material cost for 'V', keeps booked values (or FIFO
        // layers) for 'B', and looks up a price for any other code.
        var rawValuation =
                Left(data.Mget("galsalor_bewertung", "B"), MaximumLevels).Trim();
        // The valuation comes from the parameter first, then 'galsalor_bewertung', then 'B'.
        valuation = parameters.Valuation.Trim() != "" ? parameters.Valuation.Trim()
                : rawValuation == "" ? "B" : rawValuation;
        // An empty cost rate keeps the rates stored on operations, parallel resources and time
        // receipts; any other value makes those three places look up data.CostRates by resource id
        // and divide through ResourceCostPer.
        costRate = parameters.CostRate ?? "";
        // Sales figure lines (kinds 210 to 225) of the schema are only evaluated while displaying,
        // that is when the run does not save.
        display = !parameters.Save;

        // Only 'M' and 'A' give material figures a profit center in MaterialAsync and
        // BomMaterialAsync; any other value leaves material out of the profit centers.
        bomProfitCenter = data.Mget("ftstl_profitcenter", "");
        // Compared with '2' only: every other value, '1' included, books operation and parallel
        // resource figures on the operation's or resource's own cost center.
        timeProfitCenter = data.Mget("ftpos_profitcenter", "1");

        // The result carries the valuation text and the period bounds that From and To expose; its
        // Lines and Runs lists are filled by RunAsync and the methods it calls.
        result = new GalsalorResult
        {
            ValuationText = valuation, From = parameters.PeriodStart,
            To = parameters.RecordedPeriodEnd
        };
    }


    /// <summary>
    /// Calculates each selected position in turn and returns the shared result. Per position it
    /// picks the schema, sets the quantities the later steps read from fields, expands the tree
    /// with BomAsync, optionally reads the journal and evaluates the schema; a run record then
    /// keeps that position's totals, surcharges, schema lines and profit centers. Throws
    /// GalsalorUnsupportedException when no position matches or a planned quantity is not above 0.
    /// </summary>
    public async Task<GalsalorResult> RunAsync(CancellationToken ct)
    {
        // The setup is trimmed only for the blank test, so a value with surrounding spaces is used
        // untrimmed; a blank setup becomes 'Std'.
        var standardSchema =
                data.Mget("kalk_schema", "Std").Trim() == "" ? "Std"
                : data.Mget("kalk_schema", "Std");

        // A line number calculates that line only, otherwise every top level line in order.
        var positions = (parameters.LineNumber != 0
                ? data.Positions.Where(p => p.LineNumber == parameters.LineNumber)
                : data.Positions.Where(p => p.Level == 0).OrderBy(p => p.LineNumber))
                .ToList();
        // An unknown line number, or a work order without level 0 lines, stops the run before any
        // display line is added.
        if (positions.Count == 0)
        {
            throw new GalsalorUnsupportedException("POST_CALC_ORDER_NO_POSITIONS",
                    $"Work order {parameters.DocEntry} has no position to calculate.",
                    new Dictionary<string, object?> { ["workOrder"] = parameters.DocEntry });
        }

        // Parallel to positions: entries are filled in below as each position's schema is settled,
        // and entry 0 is the first position's schema id that every later position is compared
        // with.
        var schemaIds = positions.Select(p => p.SchemaId).ToArray();
        var schemaParameter = parameters.SchemaId.Trim();
        var schema = standardSchema;
        for (var positionIndex = 0; positionIndex < positions.Count; positionIndex++)
        {
            var position = positions[positionIndex];
            // New objects instead of clearing: the run record of the previous position keeps a
            // reference to its own profit center dictionary, which clearing would empty. costTypes
            // is read by CostTypeValue while this position's schema is evaluated.
            profitCenters = new Dictionary<string, GalsalorProfitCenter>();
            costTypes = [];
            // Sales price and surcharges start fresh per position, so the running sums of one
            // schema evaluation never carry into the next position.
            var salesPrice = 0m;
            // Seven entries, indexed by the figure-type constants PlannedMarginal (1) to
            // ActualFull (4), so each of the four figure types keeps its own running sums.
            var surcharges = new[]
            {
                new GalsalorSurcharge(), new GalsalorSurcharge(), new GalsalorSurcharge(),
                new GalsalorSurcharge(), new GalsalorSurcharge(), new GalsalorSurcharge(), new GalsalorSurcharge()
            };
            // Schema choice per position: the parameter for all; otherwise the id stored for the
            // position, then the item's schema, then the standard schema. The chosen id is written
            // back so the comparison with entry 0 below sees it.
            if (schemaParameter != "")
            {
                // The parameter overrides every position.
                schema = schemaParameter;
            }
            else
            {
                schema = schemaIds[positionIndex] ?? "";
                if (schema.Trim() == "")
                {
                    schema = (position.ItemSchema ?? "").Trim() == ""
                            ? standardSchema : position.ItemSchema;
                    schemaIds[positionIndex] = schema;
                }
            }

            // The structure sort starts with the top line's number and grows by '-' and the
            // subassembly line number per level in BomAsync, for example '10' and then '10-20'.
            var lineNumber = position.LineNumber;
            var structureSort = lineNumber.ToString();
            // Only the scrap quantity is divided by the unit factor, so a quantity of 100 with
            // scrap 6 and a unit factor of 3 gives 100 + 6 / 3 = 102; a unit factor of 0 divides
            // by 1 instead.
            var mainQuantity =
                    Pb.Nz(position.Quantity, 0m) + Pb.Nz(position.ScrapQuantity, 0m) /
                    (Pb.Nz(position.UnitFactor, 0m) == 0m ? 1m : position.UnitFactor!.Value);
            // The sales price is the position's own one, or its precalculation price when the own
            // one is 0.
            salesPrice += Pb.Nz(Pb.Nz(position.SalesPrice, 0m) == 0m ? position.PrecalculationPrice : position.SalesPrice, 0m);
            var positionStockUnit = position.ItemStockUnit ?? "";
            // Read by SalesPriceLine as the quantity the sales price is multiplied by.
            plannedConsumption = Pb.Nz(position.QuantityConsumption, 0m);
            // Taken before the projection override below, so plannedStockQuantity stays the order
            // quantity; RoutingAsync and BomMaterialAsync divide by it to scale plans to the
            // projection quantity, and LotSize multiplies planned piece prices by it.
            plannedStockQuantity = mainQuantity;
            // Delivered quantity plus the run's receipt quantity; LotSize and schema scripts use
            // it for actual figures when no projection quantity is set.
            goodQuantity = Delivered(lineNumber) + receiptQuantity;
            // With a projection quantity only the shown planned quantity and the sales consumption
            // change; the planned stock quantity keeps the order's figure.
            if (parameters.Type == "1" && projectionQuantity > 0m)
            {
                mainQuantity = projectionQuantity;
                plannedConsumption = projectionQuantity;
            }

            // The check is on the order quantity because it is the divisor of the projection
            // scaling; the exception carries work order, line and quantity for the caller.
            if (plannedStockQuantity <= 0m)
            {
                throw new GalsalorUnsupportedException("POST_CALC_PLANNED_QUANTITY",
                        $"Work order {parameters.DocEntry} / {lineNumber}: the planned quantity is {plannedStockQuantity}. A post calculation needs a planned quantity above 0.",
                        new Dictionary<string, object?>
                        {
                            ["workOrder"] = parameters.DocEntry,
                            ["position"] = lineNumber,
                            ["quantity"] = plannedStockQuantity
                        });
            }

            // The position's own line sits at level 2 with position id 0; its components and
            // operations are added below it at level 3 by BomAsync.
            var positionLine = AddLine(GalsalorLineKind.Item, 2, lineNumber, 0);
            positionLine.HasChildren = true;
            positionLine.ProcurementMethod = "E";
            positionLine.DrawingNumber = position.DrawingNumber;
            positionLine.PlannedQuantity = mainQuantity;
            positionLine.Bitmap = "workorder_assembly";
            positionLine.ItemCode = position.ItemCode?.Trim();
            // An additional text replaces the item name; either way only its first line is shown.
            positionLine.Description =
                    FirstLine(string.IsNullOrWhiteSpace(position.AdditionalText)
                            ? position.ItemName : position.AdditionalText);
            positionLine.Unit = positionStockUnit;
            // BomAsync may still add the position's manually completed quantity to this value.
            positionLine.QuantityComplete = projectionQuantity > 0m ? projectionQuantity : goodQuantity;

            // Level 3 and parent component -1 mark the top of the tree: the lookup of the parent
            // component's movements then reads movements with position id -1 on the line itself.
            // The returned totals cover the whole expanded structure of this position.
            var totals = await BomAsync(lineNumber, 3, positionLine, lineNumber,
                    -1, positionStockUnit, position.ItemCode?.Trim() ?? "", structureSort,
                    position.ItemProfitCenter, ct);
            // Copies the tree's planned and actual totals onto the position's line; external and
            // surcharge totals stay only in the totals object.
            ApplyTotals(positionLine, totals);

            // The schema line number is always the first selected position's one, so installed
            // templates, saved schemas and the journal are looked up under that line for every
            // position.
            var schemaLineNumber = positions[0].LineNumber;
            // Journal sums are only read for a single-level run whose position uses the first
            // position's schema.
            var journal = false;
            List<GalsalorSchemaLine>? installedTemplate = null;
            string? installedSchemaId = null;
            List<GalsalorSchemaLine> template;
            // The first position's own schema: a schema not yet saved for it is installed once.
            if (string.Equals(schema.Trim(), (schemaIds[0] ?? "").Trim(),
                    StringComparison.OrdinalIgnoreCase) || schema == "own")
            {
                if (singleLevel)
                {
                    journal = true;
                }
                // Normalised to lower case without spaces, the form EvaluateSchemaAsync compares
                // the position's schema with when it decides whether group surcharges still have
                // to be applied.
                schemaIds[0] = schema.Trim().ToLowerInvariant();
                // Takes the saved schema lines when the line has any, else the template with the
                // item group's surcharges.
                template = PositionSchema(schemaLineNumber, positions[0]);
                // Installed only when nothing is saved for the line yet, and at most once per line
                // in this engine, because HashSet.Add returns false on a second try.
                if (!(data.PositionSchemas.TryGetValue(schemaLineNumber, out var saved) && saved.Count > 0)
                        && installedTemplates.Add(schemaLineNumber))
                {
                    // A copy is taken before evaluation, because EvaluateSchemaAsync writes sum
                    // ranges and group surcharges into the template rows it walks.
                    installedTemplate = [.. template.Select(t => t.CopyTemplate())];
                    // An id to install under is only named when the first position has no schema
                    // id of its own.
                    installedSchemaId = (positions[0].SchemaId ?? "").Trim() == ""
                            ? InstallSchemaId(positions[0]) : null;
                }
            }
            else
            {
                // Another schema is read from the templates by its lower-case id; an unknown id
                // gives an empty template and so no schema lines.
                template = data.SchemaTemplates.TryGetValue(schema.Trim().ToLowerInvariant(),
                        out var custom)
                        ? [.. custom.Select(r => r.CopyTemplate())]
                        : [];
            }
            // Without a journal the accounts and sort buckets stay empty and the work in progress
            // total stays 0.
            var journalTotal = 0m;
            var accounts = new List<GalsalorAccount>();
            var additional = new List<GalsalorAccount>();
            if (journal)
            {
                // The material movements book onto the sort of the schema's planned full line.
                var sort = (installedTemplate
                        ?? data.PositionSchemas.GetValueOrDefault(schemaLineNumber)
                        ?? [])
                        .FirstOrDefault(s => s.Reference == PlannedFull)?.Sort;
                // Component movements are booked onto the sort found above; when no such schema
                // line exists the sort is null and those movements stay out of the sort buckets.
                var journalResult = await JournalAsync(schemaLineNumber, sort, ct);
                accounts = journalResult.Accounts;
                additional = journalResult.Additional;
                journalTotal = journalResult.Accumulated;
            }
            // Gets the sort buckets of the journal so that schema lines with a matching sort take
            // over their sums.
            var schemaResult = await EvaluateSchemaAsync(
                    template, schema, schemaIds[0], position.Group, totals, surcharges, salesPrice,
                    additional, journal, ct);
            // Keeps everything of this position: the planned quantity is the projection quantity
            // or the order quantity without scrap, the actual one the delivered quantity, and the
            // past receipt quantity includes the run's receipt quantity.
            result.Runs.Add(new GalsalorPositionRun
            {
                LineNumber = lineNumber, SchemaLineNumber = schemaLineNumber,
                SchemaId = schema, Totals = totals, Surcharges = surcharges,
                Schema = schemaResult, ProfitCenters = profitCenters,
                Accounts = accounts, JournalTotal = journalTotal,
                PlannedQuantity = projectionQuantity > 0m ? projectionQuantity
                        : Pb.Nz(position.Quantity, 0m),
                ActualQuantity = Delivered(lineNumber),
                PastReceiptQuantity = goodQuantity, ProjectionQuantity = projectionQuantity,
                StructureSort = structureSort,
                InstalledTemplate = installedTemplate,
                InstalledSchemaId = installedSchemaId,
                ReceiptQuantity = receiptQuantity
            });
            installedTemplate = null;
            installedSchemaId = null;
        }

        return result;
    }


    /// <summary>
    /// The cost schema of a position: its saved schema lines, else the template lines of
    /// its schema with the item group's surcharges.
    /// </summary>
    private List<GalsalorSchemaLine> PositionSchema(int lineNumber, GalsalorPosition position)
    {
        // Saved schema lines of the line win and are returned as copies, so evaluating them cannot
        // change the stored ones.
        if (data.PositionSchemas.TryGetValue(lineNumber, out var representation)
                && representation.Count > 0)
        {
            return [.. representation.Select(r => r.CopyTemplate())];
        }

        // Without its own schema id the position uses the id InstallSchemaId picks.
        var schemaId = (position.SchemaId ?? "").Trim();
        if (schemaId == "")
        {
            schemaId = InstallSchemaId(position);
        }

        // An id without a template yields no lines at all.
        if (!data.SchemaTemplates.TryGetValue(schemaId.ToLowerInvariant(), out var schema))
        {
            return [];
        }

        var lines = new List<GalsalorSchemaLine>();
        foreach (var source in schema)
        {
            // Minutes belong to an evaluation, not to a template, so the copies start without
            // them.
            var line = source.CopyTemplate();
            line.PlannedMinutes = null;
            line.ActualMinutes = null;
            // Only kind 2 lines, the surcharge lines EvaluateLine handles by reference, take item
            // group surcharges, keyed by item group, schema id and booking id, with booking id 0
            // when the line has none.
            if (line.Kind == 2 && position.ItemGroup != null
                    && data.GroupSurcharges.TryGetValue(
                            (position.ItemGroup, schemaId, line.BookingId ?? 0), out var group))
            {
                // Each group value replaces the template's value only when the group holds one, so
                // a group with only a full percent of 8 keeps the template's marginal percent and
                // both values.
                line.MarginalPercent = group.MarginalPercent ?? line.MarginalPercent;
                line.FullPercent = group.FullPercent ?? line.FullPercent;
                line.MarginalValue = group.MarginalValue ?? line.MarginalValue;
                line.FullValue = group.FullValue ?? line.FullValue;
            }

            lines.Add(line);
        }
        return lines;
    }

    /// <summary>
    /// The schema a position's schema is installed under: 'kalk_bschema', else the item's
    /// own schema, else 'kalk_schema', else 'Std'.
    /// </summary>
    private string InstallSchemaId(GalsalorPosition position)
    {
        // Order of preference: the setup 'kalk_bschema', the item's schema, 'kalk_schema', and
        // 'Std' when all are blank.
        var setup = data.Mget("kalk_bschema", "").Trim();
        if (setup != "")
        {
            return setup;
        }

        if ((position.ItemSchema ?? "") != "")
        {
            return position.ItemSchema.Trim();
        }

        var standard = data.Mget("kalk_schema", "Std").Trim();
        return standard != "" ? standard : "Std";
    }

    /// <summary>
    /// What a work order line has delivered plus its manually completed quantity;
    /// 0 while nothing is delivered.
    /// </summary>
    internal decimal Delivered(int lineNumber)
    {
        // Looks the line up among all positions of the work order, not only the selected ones.
        var position = data.Positions.FirstOrDefault(p => p.LineNumber == lineNumber);
        if (position == null)
        {
            return 0m;
        }
        // Without a delivered value the result is 0 even when a manual completion exists;
        // otherwise the two add, so delivered 40 with 5 completed by hand gives 45.
        return !position.Delivered.HasValue
                ? 0m : Pb.Nz(position.ManualComplete, 0m) + position.Delivered.Value;
    }


    /// <summary>Adds a display line to the result.</summary>
    private GalsalorLine AddLine(int kind, int level, int lineNumber, int positionId)
    {
        // Every display line carries the work order's DocEntry; the order of calls is the order of
        // the lines in the result, which makes the display a depth-first walk of the tree.
        var line = new GalsalorLine
        {
            Kind = kind, Level = level,
            DocEntry = parameters.DocEntry, LineNumber = lineNumber,
            PositionId = positionId
        };
        result.Lines.Add(line);
        return line;
    }


    /// <summary>
    /// Copies the actual and planned material, labour, production and minute totals onto a display
    /// line, leaving its other columns as they are.
    /// </summary>
    private static void ApplyTotals(GalsalorLine line, GalsalorFigures totals)
    {
        line.MaterialFull = totals.MaterialFull;
        line.MaterialMarginal = totals.MaterialMarginal;
        line.LabourFull = totals.LabourFull;
        line.LabourMarginal = totals.LabourMarginal;
        line.ProductionFull = totals.ProductionFull;
        line.ProductionMarginal = totals.ProductionMarginal;
        line.Minutes = totals.Minutes;
        line.PlannedMaterialFull = totals.PlannedMaterialFull;
        line.PlannedMaterialMarginal = totals.PlannedMaterialMarginal;
        line.PlannedLabourFull = totals.PlannedLabourFull;
        line.PlannedLabourMarginal = totals.PlannedLabourMarginal;
        line.PlannedProductionFull = totals.PlannedProductionFull;
        line.PlannedProductionMarginal = totals.PlannedProductionMarginal;
        line.PlannedMinutes = totals.PlannedMinutes;
    }


    /// <summary>
    /// Adds planned and actual figures to one cost type.  Entries keep the order of
    /// their first use.
    /// </summary>
    private void AddCostType(string? timeTypeId,
            decimal plannedMarginal, decimal plannedFull,
            decimal plannedMarginalAdditional, decimal plannedFullAdditional, decimal plannedMinutes,
            decimal actualMarginal, decimal actualFull,
            decimal actualMarginalAdditional, decimal actualFullAdditional, decimal actualMinutes)
    {
        // Ids are compared lower-case and trimmed, so 'Setup' and ' setup' add to one entry; an
        // empty id drops the figures.
        var id = (timeTypeId ?? "").ToLowerInvariant().Trim();
        if (id == "")
        {
            return;
        }

        // A linear search over a list keeps the entries in the order of their first use, the order
        // CostTypeValue walks them in.
        var entry = costTypes.FirstOrDefault(c => c.Id == id);
        if (entry == null)
        {
            entry = new GalsalorCostType(id);
            costTypes.Add(entry);
        }
        entry.PlannedMarginal += plannedMarginal;
        entry.PlannedFull += plannedFull;
        entry.PlannedMarginalAdditional += plannedMarginalAdditional;
        entry.PlannedFullAdditional += plannedFullAdditional;
        // Minutes are kept as whole numbers through Pb.ToLong; a null result adds 0.
        entry.PlannedMinutes += Pb.ToLong(plannedMinutes) ?? 0;
        entry.ActualMarginal += actualMarginal;
        entry.ActualFull += actualFull;
        entry.ActualMarginalAdditional += actualMarginalAdditional;
        entry.ActualFullAdditional += actualFullAdditional;
        entry.ActualMinutes += Pb.ToLong(actualMinutes) ?? 0;
    }


    /// <summary>
    /// Adds planned and actual figures to one profit center; lines without a profit
    /// center are left out.
    /// </summary>
    private void AddProfitCenter(string? profitCenter,
            decimal plannedMarginal, decimal plannedFull,
            decimal actualMarginal, decimal actualFull)
    {
        // Profit centers are keyed lower-case and trimmed; a figure without one adds to no entry.
        var id = (profitCenter ?? "").Trim().ToLowerInvariant();
        if (id == "")
        {
            return;
        }

        // The first figure for a key creates its entry; later ones add to it.
        if (!profitCenters.TryGetValue(id, out var entry))
        {
            entry = new GalsalorProfitCenter();
            profitCenters[id] = entry;
        }
        entry.PlannedMarginal += plannedMarginal;
        entry.PlannedFull += plannedFull;
        entry.ActualMarginal += actualMarginal;
        entry.ActualFull += actualFull;
    }

    /// <summary>
    /// Returns the first length characters, so Left("abcdef", 4) is "abcd"; shorter text comes back
    /// unchanged.
    /// </summary>
    private static string Left(string value, int length)
    {
        return value.Length > length ? value[..length] : value;
    }

    /// <summary>
    /// Only the first line of a text becomes a line's description.
    /// </summary>
    private static string? FirstLine(string? value)
    {
        if (value == null)
        {
            return null;
        }
        // Cuts at the first carriage return or line feed; text without either comes back whole.
        var end = value.IndexOfAny(['\r', '\n']);
        return end < 0 ? value : value[..end];
    }

    /// <summary>
    /// A setup value as a whole number, rounded half away from zero; 0 when it is not a number.
    /// </summary>
    private static long ParseLong(string value)
    {
        // NumberStyles.Number with the invariant culture accepts a sign, a decimal point and
        // thousands commas, so '1,200' gives 1200, '2.5' gives 3 and '-2.5' gives -3; other text
        // gives 0.
        return decimal.TryParse(value, NumberStyles.Number,
                CultureInfo.InvariantCulture, out var number)
                ? (long)Math.Round(number, MidpointRounding.AwayFromZero) : 0L;
    }


    /// <summary>
    /// The journal entries booked on a work order line.
    /// </summary>
    private async Task<GalsalorJournal> JournalAsync(
            int lineNumber, int? materialSort, CancellationToken ct)
    {
        // Fetches the journal lines of this work order line and sums them with Journal.
        var rows = await lookups.JournalLinesAsync(
                parameters.DocEntry, lineNumber, ct);
        return Journal(rows, materialSort);
    }

    /// <summary>
    /// Sums journal lines per account and, for work in progress, per schema sort.
    /// </summary>
    internal static GalsalorJournal Journal(
            IEnumerable<GalsalorJournalLine> rows, int? materialSort)
    {
        // Three results: accounts holds the sum per account, additional holds the sums per schema
        // sort keyed by the sort as text, and accumulated is the total of all work in progress
        // amounts.
        var accounts = new List<GalsalorAccount>();
        var additional = new List<GalsalorAccount>();
        // Two duplicate guards: one on table, transaction and line for the tables 'IGE1' and
        // 'IGN1', and one on a text key for lines without a receipt type.
        var seenEntries = new HashSet<string>();
        var seenLines = new HashSet<(string Table, int TransId, int LineId)>();
        var accumulated = 0m;
        foreach (var line in rows)
        {
            // A second line with the same table, transaction and line id from these two tables is
            // skipped before it can touch any sum.
            if (line.Table is "IGE1" or "IGN1"
                    && !seenLines.Add((line.Table, line.TransId, line.LineId)))
            {
                continue;
            }

            var wip = Pb.String2Boolean(line.Wip);
            // Accounts are matched lower-case and trimmed.
            var accountCode = line.Account.Trim().ToLowerInvariant();
            var entry = accounts.FirstOrDefault(a => a.Account == accountCode);
            // An account once seen as work in progress stays so; a later work in progress line
            // upgrades an account first seen without the flag, before this line's amount is used.
            if (entry is { Wip : false } && wip)
            {
                entry.Wip = true;
            }

            // A journal line without receipt type counts only once.
            if ((line.ReceiptType ?? "").Trim() == "")
            {
                // The key has the form '(transaction+account/line)', for instance '(120+4000/3)',
                // and lets a line without receipt type count only once.
                var reference = "(" + line.TransId.ToString(CultureInfo.InvariantCulture)
                        + "+" + line.Account.Trim() + "/"
                        + line.LineId.ToString(CultureInfo.InvariantCulture) + ")";
                if (!seenEntries.Add(reference))
                {
                    continue;
                }
            }

            // Debit minus credit, so a credit of 30 adds -30.
            var amount = line.Debit - line.Credit;
            if (entry == null)
            {
                entry = new GalsalorAccount(accountCode) { Wip = wip, Amount = amount };
                accounts.Add(entry);
            }
            else
            {
                entry.Amount += amount;
            }

            var time = line.TimeReceiptNumber;
            // A line counts as a moved component when its account is work in progress, its table
            // name starts with a lower-case 'i' and it carries a position id above 0.
            var moved = entry.Wip && line.Table.StartsWith('i') && line.PositionId > 0;
            if (moved)
            {
                // A component movement books onto the material line's sort.
                time = materialSort ?? 0;
            }

            // The work in progress total takes every amount of such an account, including those
            // that reach no sort bucket below.
            if (entry.Wip)
            {
                accumulated += amount;
            }

            // Only a receipt of type 'A' with a time above 0 on a work in progress account, or a
            // moved component while the material sort is above 0, reaches the sort buckets; a
            // moved component without a sort, or with sort 0, is left out.
            if (line.ReceiptType != "A" || time <= 0 || !entry.Wip)
            {
                if (!moved || materialSort is not > 0)
                {
                    continue;
                }
            }

            // The bucket key is the sort as invariant text, the same form ApplyJournal builds from
            // a schema line's sort.
            var sort = time.ToString(CultureInfo.InvariantCulture);
            var surcharge = additional.FirstOrDefault(a => a.Account == sort);
            if (surcharge == null)
            {
                surcharge = new GalsalorAccount(sort);
                additional.Add(surcharge);
            }

            surcharge.Amount += amount;
            // The reference splits the bucket into marginal, fixed and full parts; other
            // references only add to the bucket's total amount.
            switch (line.Reference ?? "")
            {
                case "GK-WIP":
                case "MC-WIP":
                case "Grenzkosten - WIP":
                    surcharge.AmountMarginal += amount;
                    break;
                case "FIX-WIP":
                case "Fixkosten - WIP":
                    surcharge.AmountFixed += amount;
                    break;
                case "VK-WIP":
                case "FC-WIP":
                case "Vollkosten - WIP":
                    surcharge.AmountFull += amount;
                    break;
            }
        }

        return new GalsalorJournal(accounts, additional, accumulated);
    }


    /// <summary>
    /// The operations of a work order line: their planned figures, their actual time
    /// receipts and purchases, their parallel resources and their tools.
    /// </summary>
    private async Task<GalsalorFigures> RoutingAsync(int lineNumber, int level, GalsalorFigures figures,
            GalsalorFigures returned, string? profitCenter, CancellationToken ct)
    {
        // Read once and kept for the rest of the run.
        if (timeTypeSetting == "")
        {
            timeTypeSetting = data.Mget("timetyp_sp", "S");
        }
        // The sets of lines with time receipts and with purchase orders decide whether ActualCosts
        // looks for them at all.
        var hasTimeReceipts = data.LinesWithTimeReceipts.Contains(lineNumber);
        var hasPurchases = data.LinesWithPurchaseOrders.Contains(lineNumber);
        var position = data.Positions.FirstOrDefault(p => p.LineNumber == lineNumber);
        // Quantity per is consumption plus scrap of the line; a missing consumption or a sum of 0
        // becomes 1.
        var quantityPer =
                Pb.Nz(position?.QuantityConsumption, 0m)
                + Pb.Nz(position?.ScrapQuantity, 0m);
        if (position?.QuantityConsumption == null || quantityPer == 0m)
        {
            quantityPer = 1m;
        }

        // Without projection the setup counts once. With one, quantity and setup scale by
        // projection over planned stock quantity: consumption 100 on planned stock 100 with
        // projection 250 gives a quantity of 250 and a setup factor of 2.5.
        var plannedGoodQuantity = 1m;
        if (projectionQuantity > 0m && plannedStockQuantity > 0m)
        {
            quantityPer = quantityPer / plannedStockQuantity * projectionQuantity;
            plannedGoodQuantity = projectionQuantity / plannedStockQuantity;
        }
        // Parallel resources of the line are filtered once and then matched per operation by
        // position id.
        var parallelResources = data.ParallelResources.Where(p => p.LineNumber == lineNumber).ToList();

        // Operations are taken in the data's order; each gets its plan line first and its booking
        // lines below it.
        foreach (var operation in data.Operations.Where(o => o.LineNumber == lineNumber))
        {
            // Hidden in post calculation: no line, no totals.
            if (IsHiddenInPostCalculation(operation.Flags))
            {
                continue;
            }

            // The planned figures go straight into figures, profit centers and cost types;
            // quantityPer is passed as the planned quantity and plannedGoodQuantity as the setup
            // factor.
            var plan = await PlanOperationAsync(operation, level, lineNumber,
                    quantityPer, plannedGoodQuantity, figures, profitCenter, ct);
            returned = returned.Copy();
            returned.Minutes = 0m;
            // Actual costs come from time receipts and purchases, shown at level + 1 below the
            // operation's line.
            returned = ActualCosts(lineNumber, operation.PositionId, level + 1,
                    plan.External, hasTimeReceipts, hasPurchases,
                    operation.TimeTypeId, operation.TimeTypeMarginalPercent,
                    operation.TimeTypeFullPercent, operation.ReceiptFactor);
            var plannedGood = returned.ReceiptQuantity;
            // Operations without booked times or external costs may count their planned
            // figures as actual ones.
            if (UseVirtualActuals(returned
                    .Minutes,
                    returned.ExternalMarginal, operation.Bde))
            {
                ApplyPlannedAsActual(operation, plan, figures, profitCenter);
            }
            else
            {
                // Otherwise the booked figures are shown on the operation's line and added to the
                // totals.
                ApplyActuals(plan.Line, returned, figures);
            }

            // Each shown parallel resource hangs below the one before it: the first marks the
            // operation's line as a parent, the next ones the previous resource line.
            var bottom = plan.Line;
            foreach (var parallel in parallelResources.Where(p => p.PositionId == operation.PositionId))
            {
                bottom = ParallelResource(operation, parallel, plan, level, lineNumber,
                        quantityPer, plannedGoodQuantity, plannedGood, figures, profitCenter, bottom);
            }
            // Tools come last, below the operation, with the same quantity the plan used.
            Tools(operation, level, lineNumber, quantityPer);
        }
        return returned;
    }

    /// <summary>Whether the fifth flag hides an operation in post calculation.</summary>
    private static bool IsHiddenInPostCalculation(string? flags)
    {
        // A fifth character of '1' hides, as in '00001'; shorter or null flags never hide.
        var value = flags ?? "";
        return value.Length >= 5 && value[4] == '1';
    }

    /// <summary>
    /// The planned times and costs of one operation, shown on a line of its own and
    /// added to the planned figures, profit centers and cost types.
    /// </summary>
    private async Task<OperationPlan> PlanOperationAsync(GalsalorOperation operation, int level,
            int lineNumber, decimal plannedQuantity, decimal setupFactor, GalsalorFigures figures,
            string? profitCenter, CancellationToken ct)
    {
        // An efficiency of 0 counts as 100, so no time is divided by zero; 80 stretches every time
        // by 100 / 80 = 1.25.
        var efficiency = Pb.Nz(operation.Efficiency, 100m);
        if (efficiency == 0m)
        {
            efficiency = 100m;
        }

        var line = AddLine(GalsalorLineKind.Operation, level, lineNumber, operation.PositionId);
        line.PositionText = operation.PositionText;
        line.Bitmap = operation.Bitmap;
        line.Color = operation.Color;
        line.Description = FirstLine(operation.Description);
        line.Quantity = 0m;
        line.OperationId = operation.OperationId;
        line.ResourceId = operation.ResourceId;
        line.Yield = operation.Yield;
        // Only an exact 'J' makes the operation external; null counts as 'N'.
        var external = (operation.External ?? "N") == "J";
        line.External = external;
        line.PlannedQuantity = plannedQuantity;

        // Count, yield and time per quantity of 0 count as 1, so they never zero or divide a time;
        // quantity per keeps 0 because it selects the formula below.
        var count = operation.Count == 0m ? 1m : operation.Count;
        var yieldFactor = operation.Yield == 0m ? 1m : operation.Yield;
        var quantityPer = operation.QuantityPer;
        var timePer = operation.QuantityTimePer == 0m ? 1m : operation.QuantityTimePer;
        // The setup time scales with the setup factor, which is 1 except in projections.
        var setup = operation.SetupTime * setupFactor;
        // The scrap factor is a percentage on top: 5 gives 1.05.
        var scrap = 1m + operation.ScrapFactor / 100m;
        var costExtended = operation.CostExtended;

        // The time that is costed and the time that is shown.
        decimal costedTime;
        decimal displayTime;
        // 'N' uses production time for both. 'P' costs the sum of production, secondary and wait
        // time but shows only the largest: 10, 2 and 4 minutes cost 16 and show 10. Otherwise the
        // cost extension picks production alone, plus secondary for 2, plus wait for 3.
        if (timeTypeSetting == "N")
        {
            costedTime = operation.ProductionTime;
            displayTime = operation.ProductionTime;
        }
        else if (timeTypeSetting == "P")
        {
            displayTime = Math.Max(Math.Max(operation.ProductionTime, operation.WaitTime),
                    operation.SecondaryTime);
            costedTime = operation.ProductionTime + operation.SecondaryTime + operation.WaitTime;
        }
        else
        {
            displayTime = costExtended switch
            {
                2 => operation.ProductionTime + operation.SecondaryTime,
                3 => operation.ProductionTime + operation.SecondaryTime + operation.WaitTime,
                _ => operation.ProductionTime
            };
            costedTime = displayTime;
        }

        decimal plannedTime;
        decimal shownTime;
        // Without quantity per, the time per lot is multiplied by the setup factor instead of a
        // quantity, so it counts once per lot or scaled to the projection.
        if (quantityPer == 0m)
        {
            plannedTime = (costedTime * setupFactor * scrap / yieldFactor * count + setup)
                    * timePer * 100m / efficiency;
            shownTime = (displayTime * setupFactor * scrap / yieldFactor * count + setup)
                    * timePer * 100m / efficiency;
        }
        else
        {
            // With quantity per: 2 minutes per 1 piece, quantity 50, scrap 1.05, yield and count
            // 1, setup 30, time per 1 and efficiency 100 give 2 × 50 × 1.05 + 30 = 135 minutes.
            plannedTime = (costedTime * plannedQuantity / quantityPer * scrap / yieldFactor * count + setup)
                    * timePer * 100m / efficiency;
            shownTime = (displayTime * plannedQuantity / quantityPer * scrap / yieldFactor * count + setup)
                    * timePer * 100m / efficiency;
        }
        // The line shows the displayed time; the costed time stays in the plan for the totals.
        line.PlannedMinutes = shownTime;
        // With 'N' the extended split is turned off after the times are known, so all cost falls
        // on the production rate.
        if (timeTypeSetting == "N")
        {
            costExtended = 0;
        }

        decimal production;
        decimal wait;
        decimal secondary;
        decimal setupMinutes;
        // An extended operation gets each time component in its own minutes through ExtendedTime
        // with the same factors; otherwise production is the whole planned time and the other
        // parts are 0.
        if (costExtended >= 1)
        {
            production = ExtendedTime(operation.ProductionTime, yieldFactor, count, scrap, timePer,
                    quantityPer, plannedQuantity, efficiency);
            secondary = ExtendedTime(operation.SecondaryTime, yieldFactor, count, scrap, timePer,
                    quantityPer, plannedQuantity, efficiency);
            wait = ExtendedTime(operation.WaitTime, yieldFactor, count, scrap, timePer,
                    quantityPer, plannedQuantity, efficiency);
            // Setup minutes take only time per quantity and efficiency: 30 minutes at efficiency
            // 80 give 37.5.
            setupMinutes = setup * timePer * 100m / efficiency;
        }
        else
        {
            production = plannedTime;
            wait = 0m;
            secondary = 0m;
            setupMinutes = 0m;
        }

        decimal externalPrice;
        decimal externalCost;
        decimal rate;
        // External work adds its planned price to the planned material and external figures inside
        // ExternalPriceAsync; the price is also part of the production cost below.
        if (external)
        {
            (externalPrice, externalCost, rate) =
                    await ExternalPriceAsync(operation, plannedQuantity, figures, line, ct);
        }
        else
        {
            rate = 1m;
            externalCost = 0m;
            externalPrice = 0m;
        }

        // The operation's own per-minute rates apply unless a cost rate set replaces them below.
        var marginalPerMinute = operation.MarginalCostPerMinute;
        var fullPerMinute = operation.FullCostPerMinute;
        // The resource's rates from data.CostRates are divided by 'arbplatz_kstje', checked
        // non-zero first: a rate of 120 with a divisor of 60 gives 2 per minute.
        if (costRate != "" && operation.ResourceId != null
                && data.CostRates.TryGetValue(operation.ResourceId.Trim(), out var rates))
        {
            ResourceCostPer();
            marginalPerMinute = Pb.Nz(rates.Item1, 0m) / resourceCostPer;
            fullPerMinute = Pb.Nz(rates.Item2, 0m) / resourceCostPer;
        }

        decimal productionMarginal;
        decimal productionFull;
        var setupMarginal = 0m;
        var setupFull = 0m;
        var waitMarginal = 0m;
        var waitFull = 0m;
        var secondaryMarginal = 0m;
        var secondaryFull = 0m;
        // Cost extension 0 prices the whole planned time at the production rate. Higher values add
        // setup at the setup rates, from 2 secondary time and from 3 wait time, each with its own
        // rates; the external price sits in the production part either way.
        if (costExtended == 0)
        {
            productionMarginal = externalPrice + plannedTime * marginalPerMinute;
            productionFull = externalPrice + plannedTime * fullPerMinute;
        }
        else
        {
            productionMarginal = externalPrice + production * marginalPerMinute;
            productionFull = externalPrice + production * fullPerMinute;
            setupMarginal = setupMinutes * operation.SetupMarginal;
            setupFull = setupMinutes * operation.SetupFull;
            if (costExtended > 1)
            {
                secondaryMarginal = secondary * operation.SecondaryMarginal;
                secondaryFull = secondary * operation.SecondaryFull;
            }
            if (costExtended > 2)
            {
                waitMarginal = wait * operation.WaitMarginal;
                waitFull = wait * operation.WaitFull;
            }
        }

        var personnelMarginal = 0m;
        var personnelFull = 0m;
        // Personnel costs, when active, price every minute of the operation, setup, wait,
        // secondary and production, at the personnel rates.
        if (operation.PersonnelCostActive == 1)
        {
            personnelMarginal = (setupMinutes + wait + secondary + production) * operation.PersonnelMarginal;
            personnelFull = (setupMinutes + wait + secondary + production) * operation.PersonnelFull;
        }

        // The totals carry the external price; labour is the total without it.
        var totalMarginal = productionMarginal + setupMarginal + waitMarginal + secondaryMarginal
                + personnelMarginal;
        var totalFull = productionFull + setupFull + waitFull + secondaryFull + personnelFull;
        line.PlannedProductionFull = totalFull;
        line.PlannedProductionMarginal = totalMarginal;
        line.PlannedLabourFull = totalFull - externalPrice;
        line.PlannedLabourMarginal = totalMarginal - externalPrice;
        // With an external price the line's planned cost is the converted external cost; otherwise
        // it shows the sum of all per-minute rates, so a production rate of 1.5 and a setup rate
        // of 0.5 show 2.0.
        if (operation.ExternalPrice > 0m)
        {
            line.PlannedCostMarginal = externalCost;
            line.PlannedCostFull = externalCost;
            line.Yield = operation.ReceiptFactor;
        }
        else
        {
            line.PlannedCostMarginal = marginalPerMinute + operation.SetupMarginal
                    + operation.SecondaryMarginal + operation.WaitMarginal + operation.PersonnelMarginal;
            line.PlannedCostFull = fullPerMinute + operation.SetupFull
                    + operation.SecondaryFull + operation.WaitFull + operation.PersonnelFull;
        }

        // Planned minutes add the displayed time, not the costed one.
        figures.PlannedLabourFull += totalFull - externalPrice;
        figures.PlannedLabourMarginal += totalMarginal - externalPrice;
        figures.PlannedProductionFull += totalFull;
        figures.PlannedProductionMarginal += totalMarginal;
        figures.PlannedMinutes += shownTime;
        // Only setting '2' books the plan on the profit center passed down; other values use the
        // operation's cost center.
        AddProfitCenter(timeProfitCenter != "2" ? operation.CostCenter : profitCenter,
                totalMarginal, totalFull, 0m, 0m);
        // Cost types get the amount, the additional share by the time type's percentage (200 at 10
        // percent gives 20) and the minutes; without the split everything goes to the production
        // time type with the displayed time.
        if (costExtended == 0)
        {
            AddCostType(operation.TimeTypeId, productionMarginal, productionFull,
                    productionMarginal / 100m * operation.TimeTypeMarginalPercent,
                    productionFull / 100m * operation.TimeTypeFullPercent, shownTime,
                    0m, 0m, 0m, 0m, 0m);
        }
        else
        {
            // Extended: production, setup, wait and secondary each go to their own time type with
            // their own minutes; an empty time type id drops its part in AddCostType.
            AddCostType(operation.TimeTypeId, productionMarginal, productionFull,
                    productionMarginal / 100m * operation.TimeTypeMarginalPercent,
                    productionFull / 100m * operation.TimeTypeFullPercent, production,
                    0m, 0m, 0m, 0m, 0m);
            AddCostType(operation.SetupTimeTypeId, setupMarginal, setupFull,
                    setupMarginal / 100m * operation.SetupTimeTypeMarginalPercent,
                    setupFull / 100m * operation.SetupTimeTypeFullPercent, setupMinutes,
                    0m, 0m, 0m, 0m, 0m);
            AddCostType(operation.WaitTimeTypeId, waitMarginal, waitFull,
                    waitMarginal / 100m * operation.WaitTimeTypeMarginalPercent,
                    waitFull / 100m * operation.WaitTimeTypeFullPercent, wait,
                    0m, 0m, 0m, 0m, 0m);
            AddCostType(operation.SecondaryTimeTypeId, secondaryMarginal, secondaryFull,
                    secondaryMarginal / 100m * operation.SecondaryTimeTypeMarginalPercent,
                    secondaryFull / 100m * operation.SecondaryTimeTypeFullPercent, secondary,
                    0m, 0m, 0m, 0m, 0m);
        }

        // Personnel costs go to the personnel time type with the minutes of all parts.
        if (operation.PersonnelCostActive == 1)
        {
            AddCostType(operation.PersonnelTimeTypeId, personnelMarginal, personnelFull,
                    personnelMarginal / 100m * operation.PersonnelTimeTypeMarginalPercent,
                    personnelFull / 100m * operation.PersonnelTimeTypeFullPercent,
                    production + wait + secondary + setupMinutes,
                    0m, 0m, 0m, 0m, 0m);
        }

        // The plan keeps every part so that ApplyPlannedAsActual can book the same figures as
        // actual ones.
        return new OperationPlan(line, external, plannedTime, shownTime, production, setupMinutes,
                wait, secondary, externalPrice, externalCost, rate,
                productionMarginal, productionFull, setupMarginal, setupFull,
                waitMarginal, waitFull, secondaryMarginal, secondaryFull,
                personnelMarginal, personnelFull, totalMarginal, totalFull,
                marginalPerMinute, fullPerMinute, costExtended);
    }

    /// <summary>One time component of an operation in minutes, as its cost extension counts it.</summary>
    private static decimal ExtendedTime(decimal time, decimal yieldFactor, decimal count,
            decimal scrap, decimal timePer, decimal quantityPer, decimal plannedQuantity,
            decimal efficiency)
    {
        // With quantity per: 3 minutes, yield 1, count 1, scrap 1.05, time per 1, quantity per 1,
        // planned 50 and efficiency 100 give 3 × 1.05 × 50 = 157.5; without it the time is not
        // scaled by the quantity.
        return quantityPer != 0m
                ? time / yieldFactor * count * scrap * timePer / quantityPer * plannedQuantity
                        * 100m / efficiency
                : time / yieldFactor * count * scrap * timePer * 100m / efficiency;
    }

    /// <summary>Reads 'arbplatz_kstje' once; a value of 0 cannot divide the cost rates.</summary>
    private void ResourceCostPer()
    {
        // Reads the setup while the cached divisor is still 0, so a 0 from the setup is read again
        // on the next call before it fails again.
        if (resourceCostPer == 0L)
        {
            resourceCostPer = ParseLong(data.Mget("arbplatz_kstje", "1"));
        }

        // Stops the run rather than divide the cost rates by 0.
        if (resourceCostPer == 0L)
        {
            throw new GalsalorUnsupportedException("POST_CALC_RESOURCE_COST_UNIT_ZERO",
                    "The setup arbplatz_kstje is 0: the desktop divides the resource cost rates by it.");
        }
    }

    /// <summary>
    /// The planned price of external work: the price per unit, at least the minimum price,
    /// plus transports, converted from the external currency.
    /// </summary>
    private async Task<(decimal Price, decimal Cost, decimal Rate)> ExternalPriceAsync(
            GalsalorOperation operation, decimal plannedQuantity, GalsalorFigures figures, GalsalorLine line,
            CancellationToken ct)
    {
        // A price unit of 0 counts as 1.
        var pricePer = operation.ExternalPricePer == 0m ? 1m : operation.ExternalPricePer;
        // A price unit of -1 together with an item code is not valued here and stops the
        // calculation.
        if (pricePer == -1m && operation.ExternalItemCode != "")
        {
            throw new GalsalorUnsupportedException("POST_CALC_EXTERNAL_BY_SUPPLIER",
                    $"Operation {operation.PositionId} prices its external work by supplier ({operation.ExternalItemCode}), which only the beas desktop can value.",
                    new Dictionary<string, object?>
                    {
                        ["operation"] = operation.PositionId,
                        ["item"] = operation.ExternalItemCode
                    });
        }

        // The cost is the external price per price unit, without quantity, converted below like
        // the price.
        var cost = operation.ExternalPrice;
        // Price over price unit, times quantity, over the receipt factor: 50 per 10 pieces for 40
        // pieces at receipt factor 1 gives 200.
        var price = operation.ExternalPrice / pricePer * plannedQuantity / operation.ReceiptFactor;
        // The minimum price only lifts a positive planned quantity, so a quantity of 0 keeps the
        // price 0.
        if (price < operation.ExternalMinimumPrice && plannedQuantity > 0m)
        {
            price = operation.ExternalMinimumPrice;
        }

        // Transports add to the price only with a transport price above 0.
        if (operation.ExternalTransportPrice > 0m)
        {
            var transports = 1m;
            // Without a quantity per transport one transport is charged; otherwise the count comes
            // from the quantity per transport, with one more when planned quantity over transport
            // quantity is not a whole number.
            if (operation.ExternalTransportPer > 0m)
            {
                var exact = plannedQuantity / operation.ExternalTransportPer;
                decimal whole = Pb.ToLong(Pb.ToLong(plannedQuantity / operation.ReceiptFactor)
                        / operation.ExternalTransportPer) ?? 0;
                transports = (Pb.ToLong(exact) ?? 0) != exact ? whole + 1m : whole;
            }
            price += transports * operation.ExternalTransportPrice;
        }

        // A blank currency keeps rate 1; otherwise the rate for the document date converts both
        // price and cost.
        var rate = 1m;
        if (operation.ExternalCurrency.Trim() != "")
        {
            rate = await lookups.CurrencyRateAsync(operation.ExternalCurrency, data.DocumentDate, ct);
            if (rate != 1m)
            {
                price *= rate;
                cost *= rate;
            }
        }

        // The planned external price counts as material and as external cost, on the operation's
        // line and in the totals.
        line.PlannedMaterialFull = price;
        line.PlannedMaterialMarginal = price;
        figures.PlannedMaterialFull += price;
        figures.PlannedMaterialMarginal += price;
        figures.PlannedExternalFull += price;
        figures.PlannedExternalMarginal += price;
        return (price, cost, rate);
    }

    /// <summary>Whether an operation without actual minutes and external costs counts its planned figures.</summary>
    private bool UseVirtualActuals(decimal minutes, decimal external, string? bde)
    {
        // All three must hold: no booked minutes, no external costs, and the setting allowing
        // planned figures for this kind of operation.
        return minutes == 0m && external == 0m && UnbookedAtPlan(bde);
    }

    /// <summary>
    /// 'J' counts operations without time recording at plan, 'J2' those with time
    /// recording, 'J3' all.
    /// </summary>
    private bool UnbookedAtPlan(string? bde)
    {
        // && binds before ||: with 'J' an operation whose time recording flag is not 'J' counts,
        // with 'J2' one whose flag is 'J', and with 'J3' every one; setting 'J' with flag 'J'
        // gives false.
        return bde != "J" && unbookedOperationValuation == "J"
                || bde == "J" && unbookedOperationValuation == "J2"
                || unbookedOperationValuation == "J3";
    }

    /// <summary>Counts an operation's planned figures as its actual ones.</summary>
    private void ApplyPlannedAsActual(GalsalorOperation operation, OperationPlan plan,
            GalsalorFigures figures, string? profitCenter)
    {
        // Mirrors the plan into the actual columns, profit centers and cost types.
        var line = plan.Line;
        var labourMarginal = plan.TotalMarginal - plan.ExternalPrice;
        var labourFull = plan.TotalFull - plan.ExternalPrice;
        // The line shows the displayed time while the totals below add the costed time.
        line.Minutes = plan.ShownTime;
        line.LabourFull = labourFull;
        line.LabourMarginal = labourMarginal;
        line.CostMarginal = plan.MarginalPerMinute + operation.SetupMarginal
                + operation.SecondaryMarginal + operation.WaitMarginal + operation.PersonnelMarginal;
        line.CostFull = plan.FullPerMinute + operation.SetupFull
                + operation.SecondaryFull + operation.WaitFull + operation.PersonnelFull;
        line.ProductionFull = plan.TotalFull;
        line.ProductionMarginal = plan.TotalMarginal;
        figures.LabourFull += labourFull;
        figures.LabourMarginal += labourMarginal;
        figures.ProductionFull += plan.TotalFull;
        figures.ProductionMarginal += plan.TotalMarginal;
        figures.Minutes += plan.PlannedTime;
        // The same profit center choice as the plan, so planned and actual figures land on one
        // entry.
        var costCenter = timeProfitCenter != "2" ? operation.CostCenter : profitCenter;
        AddProfitCenter(costCenter, 0m, 0m, labourMarginal, labourFull);
        // Cost types follow the same split as the plan; unsplit labour goes to the production time
        // type with the displayed time.
        if (plan.CostExtended == 0)
        {
            AddCostType(operation.TimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    labourMarginal, labourFull,
                    labourMarginal / 100m * operation.TimeTypeMarginalPercent,
                    labourFull / 100m * operation.TimeTypeFullPercent, plan.ShownTime);
        }
        else
        {
            AddCostType(operation.TimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.ProductionMarginal, plan.ProductionFull,
                    plan.ProductionMarginal / 100m * operation.TimeTypeMarginalPercent,
                    plan.ProductionFull / 100m * operation.TimeTypeFullPercent, plan.ProductionMinutes);
            AddCostType(operation.SetupTimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.SetupMarginal, plan.SetupFull,
                    plan.SetupMarginal / 100m * operation.SetupTimeTypeMarginalPercent,
                    plan.SetupFull / 100m * operation.SetupTimeTypeFullPercent, plan.SetupMinutes);
            AddCostType(operation.WaitTimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.WaitMarginal, plan.WaitFull,
                    plan.WaitMarginal / 100m * operation.WaitTimeTypeMarginalPercent,
                    plan.WaitFull / 100m * operation.WaitTimeTypeFullPercent, plan.WaitMinutes);
            AddCostType(operation.SecondaryTimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.SecondaryMarginal, plan.SecondaryFull,
                    plan.SecondaryMarginal / 100m * operation.SecondaryTimeTypeMarginalPercent,
                    plan.SecondaryFull / 100m * operation.SecondaryTimeTypeFullPercent, plan.SecondaryMinutes);
        }

        if (operation.PersonnelCostActive == 1)
        {
            AddCostType(operation.PersonnelTimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.PersonnelMarginal, plan.PersonnelFull,
                    plan.PersonnelMarginal / 100m * operation.PersonnelTimeTypeMarginalPercent,
                    plan.PersonnelFull / 100m * operation.PersonnelTimeTypeFullPercent,
                    plan.ProductionMinutes + plan.WaitMinutes + plan.SecondaryMinutes + plan.SetupMinutes);
        }

        // External work also counts its planned price as actual material, external and production
        // cost on its line, profit center and time type.
        if (plan.External)
        {
            line.MaterialFull = plan.ExternalPrice;
            line.MaterialMarginal = plan.ExternalPrice;
            if (operation.ExternalPrice > 0m)
            {
                // The unit cost shown is the external price converted with the plan's rate.
                line.CostMarginal = operation.ExternalPrice * plan.Rate;
                line.CostFull = operation.ExternalPrice * plan.Rate;
            }
            line.ProductionFull = plan.ExternalPrice;
            line.ProductionMarginal = plan.ExternalPrice;
            figures.MaterialFull += plan.ExternalPrice;
            figures.MaterialMarginal += plan.ExternalPrice;
            figures.ExternalFull += plan.ExternalPrice;
            figures.ExternalMarginal += plan.ExternalPrice;
            figures.ProductionFull += plan.ExternalPrice;
            figures.ProductionMarginal += plan.ExternalPrice;
            AddProfitCenter(costCenter, 0m, 0m, plan.ExternalPrice, plan.ExternalPrice);
            AddCostType(operation.TimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    plan.ExternalPrice, plan.ExternalPrice,
                    plan.ExternalPrice / 100m * operation.TimeTypeMarginalPercent,
                    plan.ExternalPrice / 100m * operation.TimeTypeFullPercent, 0m);
        }

        // The planned quantity stands as the actual one.
        line.Quantity = plan.Line.PlannedQuantity;
    }

    /// <summary>Shows the actual figures on a line and adds them to the totals.</summary>
    private static void ApplyActuals(GalsalorLine line, GalsalorFigures returned, GalsalorFigures figures)
    {
        // The line shows the booked figures; the totals also take the external parts, which have
        // no column on the line.
        line.MaterialFull = returned.MaterialFull;
        line.MaterialMarginal = returned.MaterialMarginal;
        line.LabourFull = returned.LabourFull;
        line.LabourMarginal = returned.LabourMarginal;
        line.ProductionFull = returned.ProductionFull;
        line.ProductionMarginal = returned.ProductionMarginal;
        line.Minutes = returned.Minutes;
        line.Quantity = returned.Quantity;
        figures.MaterialFull += returned.MaterialFull;
        figures.MaterialMarginal += returned.MaterialMarginal;
        figures.ExternalFull += returned.ExternalFull;
        figures.ExternalMarginal += returned.ExternalMarginal;
        figures.LabourFull += returned.LabourFull;
        figures.LabourMarginal += returned.LabourMarginal;
        figures.ProductionFull += returned.ProductionFull;
        figures.ProductionMarginal += returned.ProductionMarginal;
        figures.Minutes += returned.Minutes;
    }

    /// <summary>
    /// A parallel resource of an operation: its planned time and costs, its time
    /// receipts, or its planned figures as actual ones when nothing is booked.
    /// </summary>
    private GalsalorLine ParallelResource(GalsalorOperation operation, GalsalorParallelResource parallel,
            OperationPlan plan, int level, int lineNumber, decimal plannedQuantity,
            decimal setupFactor, decimal receiptQuantityOfOperation, GalsalorFigures figures,
            string? profitCenter, GalsalorLine last)
    {
        // The previous line becomes a parent even when this resource turns out inactive and adds
        // no line.
        last.HasChildren = true;
        // An inactive resource with booked times is still shown, without planned figures.
        if (parallel.Active == 0 && timeReceiptsLoaded
                && data.TimeReceipts.Any(t => t.LineNumber == lineNumber
                        && t.PositionId == operation.PositionId
                        && t.ResourcePositionId == parallel.ResourcePositionId))
        {
            // The status is written on the shared data object, so it stays for the rest of the
            // run; timeReceiptsLoaded is only true once TimeReceipts has run.
            parallel.Active = 2;
        }

        // An inactive resource adds nothing and returns the previous line, so the next resource
        // hangs on that one.
        if (parallel.Active == 0)
        {
            return last;
        }

        // The resource line sits one level below the operation and uses the resource's position
        // id.
        var line = AddLine(GalsalorLineKind.Operation, level + 1, lineNumber, parallel.ResourcePositionId);
        line.Bitmap = "operation_parallel";
        line.Description = "";
        line.Quantity = 0m;
        line.ResourceId = parallel.ResourceId;
        line.Yield = 1m;
        line.External = (parallel.External ?? "N") == "J";
        // A quantity per of 0 counts as 1.
        var quantityPer = Pb.Nz(parallel.QuantityPer, 1m) == 0m ? 1m : Pb.Nz(parallel.QuantityPer, 1m);
        var productionTime = Pb.Nz(parallel.ProductionTime, 0m);
        // The setup time scales by the operation's setup factor.
        var setupTime = Pb.Nz(parallel.SetupTime, 0m) * setupFactor;
        var timePer = Pb.Nz(parallel.QuantityTimePer, 1m);
        decimal minutes;
        // Status 2 shows the line without planned minutes. Own times give (setup + production ×
        // quantity / quantity per) × time per, divided by a yield and multiplied by a count above
        // 0: setup 10, production 2, quantity 50 and count 2 give 220. Without own times the share
        // is a percentage of the operation's costed planned time: 20 of 135 gives 27.
        if (parallel.Active == 2)
        {
            minutes = 0m;
        }
        else if (setupTime > 0m || productionTime > 0m)
        {
            minutes = (setupTime + productionTime * plannedQuantity / quantityPer) * timePer;
            if (parallel.Yield > 0m)
            {
                minutes /= parallel.Yield.Value;
            }
            if (parallel.Count > 0m)
            {
                minutes *= parallel.Count.Value;
            }
        }
        else
        {
            // A share of the operation's planned time.
            minutes = plan.PlannedTime / 100m * Pb.Nz(parallel.Share, 0m);
        }

        // With a cost rate set, the resource's rates are replaced on the shared parallel object,
        // divided by 'arbplatz_kstje'.
        if (costRate != "" && parallel.ResourceId != null
                && data.CostRates.TryGetValue(parallel.ResourceId.Trim(), out var rates))
        {
            ResourceCostPer();
            parallel.MarginalCostPerMinute = Pb.Nz(rates.Item1, 0m) / resourceCostPer;
            parallel.FullCostPerMinute = Pb.Nz(rates.Item2, 0m) / resourceCostPer;
        }

        if (parallel.Active != 2)
        {
            // A resource that ignores its own price is priced at 0, stored on the shared object,
            // so its planned costs are 0 while its minutes still count.
            if (parallel.IgnoreOwnResourcePrice == 1)
            {
                parallel.MarginalCostPerMinute = 0m;
                parallel.FullCostPerMinute = 0m;
            }

            // Planned figures of active resources go into labour and production, the profit center
            // and the resource's time type.
            var plannedMarginal = minutes * Pb.Nz(parallel.MarginalCostPerMinute, 0m);
            var plannedFull = minutes * Pb.Nz(parallel.FullCostPerMinute, 0m);
            line.PlannedProductionFull = plannedFull;
            line.PlannedProductionMarginal = plannedMarginal;
            line.PlannedMinutes = minutes;
            line.PlannedLabourFull = plannedFull;
            line.PlannedLabourMarginal = plannedMarginal;
            line.PlannedCostMarginal = Pb.Nz(parallel.MarginalCostPerMinute, 0m);
            line.PlannedCostFull = Pb.Nz(parallel.FullCostPerMinute, 0m);
            figures.PlannedLabourFull += plannedFull;
            figures.PlannedLabourMarginal += plannedMarginal;
            figures.PlannedProductionFull += plannedFull;
            figures.PlannedProductionMarginal += plannedMarginal;
            figures.PlannedMinutes += minutes;
            AddProfitCenter(timeProfitCenter != "2" ? parallel.CostCenter : profitCenter,
                    plannedMarginal, plannedFull, 0m, 0m);
            AddCostType(parallel.TimeTypeId, plannedMarginal, plannedFull,
                    plannedMarginal / 100m * Pb.Nz(parallel.TimeTypeMarginalPercent, 0m),
                    plannedFull / 100m * Pb.Nz(parallel.TimeTypeFullPercent, 0m), minutes,
                    0m, 0m, 0m, 0m, 0m);
        }

        // Its own time receipts, shown two levels below the operation, are summed into a separate
        // figures object first.
        var actuals = new GalsalorFigures();
        TimeReceipts(lineNumber, operation.PositionId, level + 2, actuals,
                parallel.ResourcePositionId, receiptQuantityOfOperation);
        // Without booked minutes and with planned-as-actual allowed, the planned minutes count as
        // actual at the resource's rates and the planned quantity as quantity.
        if (actuals.Minutes == 0m && UnbookedAtPlan(operation.Bde))
        {
            var actualMarginal = minutes * Pb.Nz(parallel.MarginalCostPerMinute, 0m);
            var actualFull = minutes * Pb.Nz(parallel.FullCostPerMinute, 0m);
            line.LabourFull = actualFull;
            line.LabourMarginal = actualMarginal;
            line.CostMarginal = parallel.MarginalCostPerMinute;
            line.CostFull = parallel.FullCostPerMinute;
            figures.LabourFull += actualFull;
            figures.LabourMarginal += actualMarginal;
            figures.ProductionFull += actualFull;
            figures.ProductionMarginal += actualMarginal;
            figures.Minutes += minutes;
            line.Minutes = minutes;
            line.ProductionFull = actualFull;
            line.ProductionMarginal = actualMarginal;
            line.Quantity = plannedQuantity;
            AddProfitCenter(timeProfitCenter != "2" ? parallel.CostCenter : profitCenter,
                    0m, 0m, actualMarginal, actualFull);
            AddCostType(parallel.TimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    actualMarginal, actualFull,
                    actualMarginal / 100m * Pb.Nz(parallel.TimeTypeMarginalPercent, 0m),
                    actualFull / 100m * Pb.Nz(parallel.TimeTypeFullPercent, 0m), minutes);
        }
        else if (parallel.IgnoreOwnResourcePrice != 1)
        {
            // Booked times are shown below the resource line and added, unless the resource
            // ignores its own price; then its booking lines stay shown but add nothing.
            line.HasChildren = true;
            ApplyActuals(line, actuals, figures);
        }

        return line;
    }

    /// <summary>
    /// The tools of an operation: costs per piece over their operating life, or per
    /// minute over their operating time, with their maintenance costs.
    /// </summary>
    private void Tools(GalsalorOperation operation, int level, int lineNumber, decimal plannedQuantity)
    {
        // Tools of the operation in tool position order, each with a line one level below the
        // operation.
        foreach (var tool in data.Tools
                .Where(t => t.LineNumber == lineNumber && t.PositionId == operation.PositionId)
                .OrderBy(t => t.ToolPositionId))
        {
            var line = AddLine(GalsalorLineKind.Tool, level + 1, lineNumber, tool.ToolPositionId);
            line.Bitmap = "mservice";
            line.Description = tool.Description;
            line.ResourceId = tool.ToolId;
            // Without usage for the operation both usage values stay 0; the first multiplies
            // per-piece costs, the second time-based costs.
            data.ToolUsage.TryGetValue((lineNumber, operation.PositionId), out var usage);
            // Cost per 0 spreads the cost over the operating life; a life of 0 or below skips the
            // figures and leaves the tool's line empty.
            if (Pb.Nz(tool.CostPer, 0m) == 0m)
            {
                var life = Pb.Nz(tool.OperatingLife, 1m);
                if (life <= 0m)
                {
                    continue;
                }

                var cost = Pb.Nz(tool.Cost, 0m);
                // A cost of 1000 over a life of 500 for 50 planned gives 100; the actual figure
                // uses the first usage value.
                var planned = cost / life * plannedQuantity;
                var actual = cost / life * usage.Item1;
                ShowTool(line, planned, actual);
                AddCostType(tool.CostTimeTypeId, planned, planned,
                        planned / 100m * Pb.Nz(tool.CostTimeTypeMarginalPercent, 0m),
                        planned / 100m * Pb.Nz(tool.CostTimeTypeFullPercent, 0m), 0m,
                        actual, actual,
                        actual / 100m * Pb.Nz(tool.CostTimeTypeMarginalPercent, 0m),
                        actual / 100m * Pb.Nz(tool.CostTimeTypeFullPercent, 0m), 0m);
                // Maintenance is spread over its own quantity, 1 when none is set, and goes to the
                // maintenance time type.
                var maintenancePer = Pb.Nz(tool.MaintenancePer, 0m) != 0m
                        ? tool.MaintenancePer!.Value : 1m;
                var plannedMaintenance = Pb.Nz(tool.MaintenanceCost, 0m) / maintenancePer * plannedQuantity;
                var actualMaintenance = Pb.Nz(tool.MaintenanceCost, 0m) / maintenancePer * usage.Item1;
                AddCostType(tool.MaintenanceTimeTypeId, plannedMaintenance, plannedMaintenance,
                        plannedMaintenance / 100m * Pb.Nz(tool.MaintenanceTimeTypeMarginalPercent, 0m),
                        plannedMaintenance / 100m * Pb.Nz(tool.MaintenanceTimeTypeFullPercent, 0m), 0m,
                        actualMaintenance, actualMaintenance,
                        actualMaintenance / 100m * Pb.Nz(tool.MaintenanceTimeTypeMarginalPercent, 0m),
                        actualMaintenance / 100m * Pb.Nz(tool.MaintenanceTimeTypeFullPercent, 0m), 0m);
            }
            else if (tool.CostPer == 1m)
            {
                // Cost per 1 spreads the cost over the operating time instead; an operating time
                // of 0 or below skips the figures. Other cost per values leave the line without
                // figures.
                var operatingTime = Pb.Nz(tool.OperatingTime, 1m);
                if (operatingTime <= 0m)
                {
                    continue;
                }

                var quantityPer = operation.QuantityPer == 0m ? 1m : operation.QuantityPer;
                var timePer = operation.QuantityTimePer == 0m ? 1m : operation.QuantityTimePer;
                var cost = Pb.Nz(tool.Cost, 0m);
                // Cost over operating time over 60, times the production minutes for the planned
                // quantity: 1200 over 10 over 60 is 2, times 3 minutes per piece and 50 pieces
                // gives 300.
                var planned = cost / operatingTime / 60m
                        * (operation.ProductionTime * timePer / quantityPer) * plannedQuantity;
                var actual = cost / operatingTime / 60m * usage.Item2;
                ShowTool(line, planned, actual);
                AddCostType(tool.CostTimeTypeId, planned, planned,
                        planned / 100m * Pb.Nz(tool.CostTimeTypeMarginalPercent, 0m),
                        planned / 100m * Pb.Nz(tool.CostTimeTypeFullPercent, 0m), 0m,
                        actual, actual,
                        actual / 100m * Pb.Nz(tool.CostTimeTypeMarginalPercent, 0m),
                        actual / 100m * Pb.Nz(tool.CostTimeTypeFullPercent, 0m), 0m);
                // Time costs need a quantity per; an operation without one stops the calculation
                // here.
                var timeCostPer = Pb.Nz(tool.TimeCostPer, 1m);
                if (operation.QuantityPer == 0m)
                {
                    throw new GalsalorUnsupportedException("POST_CALC_TOOL_WITHOUT_QUANTITY",
                            $"Operation {operation.PositionId}: a time-dependent tool on an operation without quantity per divides by zero in the desktop.",
                            new Dictionary<string, object?> { ["operation"] = operation.PositionId });
                }

                // Time costs use the operation's production minutes for the planned quantity and
                // the second usage value for the actual ones; they go to the maintenance time
                // type.
                var toolMinutes = operation.ProductionTime * timePer / operation.QuantityPer * plannedQuantity;
                var plannedMarginal = Pb.Nz(tool.TimeCostMarginal, 0m) / timeCostPer * toolMinutes;
                var plannedFull = Pb.Nz(tool.TimeCostFull, 0m) / timeCostPer * toolMinutes;
                var actualMarginal = Pb.Nz(tool.TimeCostMarginal, 0m) / timeCostPer * usage.Item2;
                var actualFull = Pb.Nz(tool.TimeCostFull, 0m) / timeCostPer * usage.Item2;
                AddCostType(tool.MaintenanceTimeTypeId, plannedMarginal, plannedFull,
                        plannedMarginal / 100m * Pb.Nz(tool.MaintenanceTimeTypeMarginalPercent, 0m),
                        plannedFull / 100m * Pb.Nz(tool.MaintenanceTimeTypeFullPercent, 0m), 0m,
                        actualMarginal, actualFull,
                        actualMarginal / 100m * Pb.Nz(tool.MaintenanceTimeTypeMarginalPercent, 0m),
                        actualFull / 100m * Pb.Nz(tool.MaintenanceTimeTypeFullPercent, 0m), 0m);
            }
        }
    }

    /// <summary>
    /// Fills the cost and material columns of a tool line from the planned and the actual tool
    /// cost; full and marginal are equal.
    /// </summary>
    private static void ShowTool(GalsalorLine line, decimal planned, decimal actual)
    {
        line.CostMarginal = planned;
        line.CostFull = planned;
        line.PlannedCostMarginal = actual;
        line.PlannedCostFull = actual;
        line.MaterialFull = actual;
        line.MaterialMarginal = actual;
        line.PlannedMaterialFull = planned;
        line.PlannedMaterialMarginal = planned;
    }

    /// <summary>
    /// The actual costs of one operation: its time receipts and its external purchases.
    /// </summary>
    private GalsalorFigures ActualCosts(int lineNumber, int positionId, int level,
            bool external, bool hasTimeReceipts, bool hasPurchases,
            string? timeTypeId, decimal marginalPercent, decimal fullPercent,
            decimal receiptFactor)
    {
        // Fresh figures per operation; the caller adds them to the line's totals.
        var figures = new GalsalorFigures();
        // A projection counts its quantity as received.
        if (projectionQuantity > 0m)
        {
            figures.Quantity += projectionQuantity;
        }

        // Time receipts are only read for lines known to have some.
        if (hasTimeReceipts)
        {
            TimeReceipts(lineNumber, positionId, level, figures, 0, 0m);
        }

        // Without purchase orders on the line the time receipts are the whole actual cost.
        if (!hasPurchases)
        {
            return figures;
        }

        var externalSum = 0m;
        var externalQuantity = 0m;
        // Every purchase of the operation gets its own booking line.
        foreach (var purchase in from p in data.Purchases
                                 where p.LineNumber == lineNumber && p.PositionId == positionId
                                 select p)
        {
            // Purchases of type 'O' are only valued when the run includes orders.
            if (purchase.Type == "O" && !valueOrders)
            {
                continue;
            }

            var line = AddLine(GalsalorLineKind.Booking, level, lineNumber, positionId);
            line.PersonnelId = purchase.CardCode?.Trim();
            line.PersonnelName = purchase.CardName?.Trim();
            line.Bitmap = "operation_external";
            line.External = external;
            // The unit price is price over quantity, null when either is missing; full and
            // marginal are the same.
            line.CostFull = purchase.Price is { } unitPrice && purchase.Quantity is { } unitQuantity
                    ? unitPrice / unitQuantity : null;
            line.CostMarginal = purchase.Price is { } costPrice && purchase.Quantity is { } costQuantity
                    ? costPrice / costQuantity : null;
            line.Quantity = purchase.Quantity;
            line.ProductionFull = purchase.Price;
            line.ProductionMarginal = purchase.Price;
            // The description reads name, document number and the document date as yyyy-MM-dd.
            line.Description = purchase.Name + ": "
                    + purchase.DocNum.ToString(CultureInfo.InvariantCulture) + "  "
                    + purchase.DocDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            externalQuantity += purchase.Quantity ?? 0m;
            externalSum += purchase.Price ?? 0m;
        }

        // Otherwise the purchased quantity counts as received.
        if (projectionQuantity <= 0m)
        {
            figures.Quantity += externalQuantity;
        }
        // Purchases add to material, external and production cost alike, and go to the operation's
        // time type with its percentages.
        figures.MaterialFull += externalSum;
        figures.MaterialMarginal += externalSum;
        figures.ExternalFull += externalSum;
        figures.ExternalMarginal += externalSum;
        figures.ProductionFull += externalSum;
        figures.ProductionMarginal += externalSum;
        AddCostType(timeTypeId, 0m, 0m, 0m, 0m, 0m,
                externalSum, externalSum,
                externalSum / 100m * marginalPercent, externalSum / 100m * fullPercent, 0m);

        // Service purchase orders cost the operation at their price.
        foreach (var service in from p in data.ServicePurchases
                                 where p.LineNumber == lineNumber && p.PositionId == positionId
                                 select p)
        {
            // Service purchases are always valued, with quantity 1, and do not add to the received
            // quantity.
            var line = AddLine(GalsalorLineKind.Booking, level, lineNumber, positionId);
            line.PersonnelId = service.CardCode?.Trim();
            line.PersonnelName = service.CardName?.Trim();
            line.Bitmap = "operation_external";
            line.Quantity = 1m;
            line.External = external;
            line.MaterialFull = service.Price;
            line.MaterialMarginal = service.Price;
            line.ProductionFull = service.Price;
            line.ProductionMarginal = service.Price;
            line.Description = "Purchase order: " + service.DocNum.ToString(CultureInfo.InvariantCulture)
                    + "  " + service.DocDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            figures.MaterialFull += service.Price;
            figures.MaterialMarginal += service.Price;
            figures.ExternalFull += service.Price;
            figures.ExternalMarginal += service.Price;
            AddCostType(timeTypeId, 0m, 0m, 0m, 0m, 0m,
                    service.Price, service.Price,
                    service.Price / 100m * marginalPercent, service.Price / 100m * fullPercent, 0m);
            figures.ProductionFull += service.Price;
            figures.ProductionMarginal += service.Price;
        }

        return figures;
    }


    /// <summary>
    /// The time receipts of one operation or of one of its parallel resources, as display
    /// lines, recosted with the chosen cost rate set.
    /// </summary>
    private void TimeReceipts(int lineNumber, int positionId, int level, GalsalorFigures figures,
            int resourcePositionId, decimal receiptQuantityOfOperation)
    {
        // Marks that receipts were read, which ParallelResource needs before it keeps inactive
        // resources with bookings.
        timeReceiptsLoaded = true;
        var externalTotal = 0m;
        var externalMarginal = 0m;
        var materialTotal = 0m;
        var materialMarginal = 0m;
        var laborTotal = 0m;
        var laborMarginal = 0m;
        var productionTotal = 0m;
        var productionMarginal = 0m;

        // Only the receipts of the given parallel resource, 0 for the operation itself.
        foreach (var receipt in from t in data.TimeReceipts
                                where t.LineNumber == lineNumber && t.PositionId == positionId
                                && t.ResourcePositionId == resourcePositionId
                                select t)
        {
            // With a cost rate set, the receipt's costs are recomputed from its minutes and
            // written back on it: rate 120, divisor 60 and 45 minutes give 90.
            if (costRate != "" && receipt.ResourceId != null
                    && data.CostRates.TryGetValue(receipt.ResourceId.Trim(), out var rate))
            {
                ResourceCostPer();
                receipt.Marginal = Pb.Nz(rate.Item1, 0m) / resourceCostPer * receipt.Minutes;
                receipt.Full = Pb.Nz(rate.Item2, 0m) / resourceCostPer * receipt.Minutes;
            }
            // External costs of the receipt add to both full and marginal costs.
            var full = Pb.Nz(receipt.Full, 0m) + receipt.ExternalCost;
            var marginal = Pb.Nz(receipt.Marginal, 0m) + receipt.ExternalCost;
            // Only an exact 'J' marks the receipt as external.
            var external = receipt.External == "J";
            var line = AddLine(GalsalorLineKind.Booking, level, lineNumber, positionId);
            line.PersonnelId = receipt.PersonnelId;
            line.PersonnelName = receipt.PersonnelName;
            line.ResourceId = receipt.ResourceId;
            line.Bitmap = "timereceipt_gray";
            line.Quantity = receipt.QuantityGood;
            line.External = external;
            // External receipts count as material and external cost, others as labour; personnel
            // costs are added in both cases.
            if (external)
            {
                line.MaterialFull = full + receipt.PersonnelFull;
                line.MaterialMarginal = marginal + receipt.PersonnelMarginal;
                externalTotal += full + receipt.PersonnelFull;
                externalMarginal += marginal + receipt.PersonnelMarginal;
                materialTotal += full + receipt.PersonnelFull;
                materialMarginal += marginal + receipt.PersonnelMarginal;
            }
            else
            {
                line.LabourFull = full + receipt.PersonnelFull;
                line.LabourMarginal = marginal + receipt.PersonnelMarginal;
                laborTotal += full + receipt.PersonnelFull;
                laborMarginal += marginal + receipt.PersonnelMarginal;
            }
            line.Minutes = receipt.Minutes;
            // Minutes add up per receipt and go to the receipt's time type together with its own
            // additional amounts.
            figures.Minutes += Pb.Nz(receipt.Minutes, 0m);
            // The receipt's time type collects its actual costs.
            AddCostType(receipt.TimeTypeId, 0m, 0m, 0m, 0m, 0m,
                    marginal, full, receipt.AdditionalMarginal, receipt.AdditionalFull,
                    Pb.Nz(receipt.Minutes, 0m));
            // Personnel costs count on the personnel's time type.
            if (receipt.PersonnelMarginal != 0m || receipt.PersonnelFull != 0m)
            {
                AddCostType(receipt.PersonnelTimeTypeId, 0m, 0m, 0m, 0m, 0m,
                        receipt.PersonnelMarginal, receipt.PersonnelFull,
                        receipt.AdditionalPersonnelMarginal, receipt.AdditionalPersonnelFull,
                        Pb.Nz(receipt.Minutes, 0m));
            }

            // Receipts book on their own cost center, whatever the profit center setting says.
            AddProfitCenter(receipt.CostCenter, 0m, 0m, marginal + receipt.PersonnelMarginal,
                    full + receipt.PersonnelFull);
            line.ProductionFull = full + receipt.PersonnelFull;
            line.ProductionMarginal = marginal + receipt.PersonnelMarginal;
            productionTotal += full + receipt.PersonnelFull;
            productionMarginal += marginal + receipt.PersonnelMarginal;
            // The recorded period, and the receipt's times as the description.
            line.BookedFrom = receipt.RecordedStart;
            line.BookedTo = receipt.RecordedEnd;
            // A receipt over several days shows date and time at both ends; within one day the end
            // shows only the time.
            line.Description = receipt.Start.Date != receipt.End.Date
                    ? receipt.Start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " - "
                            + receipt.End.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)
                    : receipt.Start.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture) + " - "
                            + receipt.End.ToString("HH:mm", CultureInfo.InvariantCulture);
        }

        // The sums are added once after the loop; production includes labour and external costs.
        figures.ExternalFull += externalTotal;
        figures.ExternalMarginal += externalMarginal;
        figures.MaterialFull += materialTotal;
        figures.MaterialMarginal += materialMarginal;
        figures.LabourFull += laborTotal;
        figures.LabourMarginal += laborMarginal;
        figures.ProductionFull += productionTotal;
        figures.ProductionMarginal += productionMarginal;
    }

    /// <summary>
    /// Evaluates the schema lines for the four figure types and builds their display lines.
    /// </summary>
    private Task<List<GalsalorSchemaLine>> EvaluateSchemaAsync(
            List<GalsalorSchemaLine> template, string schema, string? firstSchemaId,
            string? positionGroup, GalsalorFigures totals, GalsalorSurcharge[] surcharges, decimal salesPrice,
            IReadOnlyList<GalsalorAccount> journalLines, bool journal, CancellationToken ct)
    {
        // Result lines are copies of the template rows up to kind 999; previous is the last of
        // them and collects the evaluation.
        var lines = new List<GalsalorSchemaLine>();
        GalsalorSchemaLine? previous = null;
        var sumRange = 0;
        // A position whose schema differs from the first one's did not get group surcharges in
        // PositionSchema, so they are applied here.
        var laterPosition = !string.Equals(schema.Trim(), (firstSchemaId ?? "").Trim(),
                StringComparison.OrdinalIgnoreCase);
        foreach (var row in template)
        {
            // Sales figures only while displaying and with a sales price.
            if ((salesPrice <= 0m || !display) && row.Kind is >= 210 and <= 225)
            {
                continue;
            }

            // The key takes the position's group, the schema as given and the row's booking id;
            // each value only replaces the row's own when the group has one.
            if (laterPosition && positionGroup != null
                    && data.GroupSurcharges.TryGetValue(
                            (positionGroup, schema, row.BookingId ?? 0), out var groupSurcharge))
            {
                row.MarginalPercent = groupSurcharge.MarginalPercent ?? row.MarginalPercent;
                row.FullPercent = groupSurcharge.FullPercent ?? row.FullPercent;
                row.MarginalValue = groupSurcharge.MarginalValue ?? row.MarginalValue;
                row.FullValue = groupSurcharge.FullValue ?? row.FullValue;
            }

            // Rows above kind 999 get a display line but no result line.
            if (row.Kind <= 999)
            {
                previous = row.CopyTemplate();
                lines.Add(previous);
                // Journal sums are copied into the new line before its figures are evaluated.
                if (journal)
                {
                    ApplyJournal(previous, journalLines);
                }
            }
            // Every row gets a display line at level 0 with the work order as line number, in the
            // template's order.
            var shown = AddLine(GalsalorLineKind.SchemaLine, 0, parameters.DocEntry, 0);
            shown.Description = data.Translate == null ? row.Description
                    : data.Translate(row.Description);
            shown.Color = row.Color;
            shown.VisibleTime = row.VisibleTime;

            // A line's own sum range above the running one takes over; otherwise the
            // running one is written into the line.
            sumRange = NextSumRange(row, sumRange);
            // A row's own sum range above the running one becomes the running range, for example 3
            // over a running 1.
            if (row.SumRange > sumRange)
            {
                sumRange = row.SumRange.Value;
            }
            else
            {
                // Writing into previous too matters: it was copied from the row before the range
                // was settled.
                row.SumRange = sumRange;
                if (previous != null)
                {
                    previous.SumRange = sumRange;
                }
            }
            // Each result line is evaluated for planned marginal, actual marginal, planned full
            // and actual full in that order; rows above 999 do not evaluate the earlier line
            // again.
            if (previous != null && row.Kind <= 999)
            {
                for (var typ = PlannedMarginal; typ <= ActualFull; typ++)
                {
                    EvaluateLine(previous, totals, surcharges, typ, salesPrice, shown);
                }
                // Rows up to kind 210, the sales price line included, can store their results for
                // later lines through SaveAs.
                if (row.Kind <= 210)
                {
                    SaveAs(previous, surcharges);
                }
            }
        }
        // Everything above runs synchronously; the task is already complete.
        return Task.FromResult(lines);
    }


    /// <summary>
    /// The sum range a schema line belongs to, carried on from the previous line:
    /// 1 from the material sum, 2 from the labour section, 3 after it, a summary line
    /// by its price type, and 6 for the sales figures.
    /// </summary>
    private static int NextSumRange(GalsalorSchemaLine row, int sumRange)
    {
        // From range 1 a kind 2 line with reference 6, or a kind 201 or 202 line, starts range 2;
        // kind 200 starts range 1 from 0, and a kind above 202 moves ranges up to 2 on to 3. Kinds
        // 200, 2, 201, 203 in a row give 1, 1, 2, 3.
        if (sumRange == 1 && (row.Kind == 2 && row.Reference == 6 || row.Kind is 201 or 202))
        {
            sumRange = 2;
        }
        else if (sumRange == 0 && row.Kind == 200)
        {
            sumRange = 1;
        }
        else if (sumRange <= 2 && row.Kind > 202)
        {
            sumRange = 3;
        }

        // A kind 202 line within the first three ranges takes its range from the sum price type:
        // 'H' 3, 'S' 4, 'N' 5, 'B' 6, others keep the range; every kind from 210 is range 6.
        if (row.Kind == 202 && sumRange <= 3)
        {
            sumRange = row.SumPriceType switch
            {
                "H" => 3,
                "S" => 4,
                "N" => 5,
                "B" => 6,
                _ => sumRange
            };
        }
        else if (row.Kind >= 210)
        {
            sumRange = 6;
        }

        return sumRange;
    }


    /// <summary>
    /// Stores a line's results as the material or labour surcharge or as one of the
    /// values 10 to 19.
    /// </summary>
    private static void SaveAs(GalsalorSchemaLine line, GalsalorSurcharge[] surcharges)
    {
        // Index 0 is a placeholder so the figure-type constants index the values directly; a
        // missing value stores 0.
        decimal?[] values = [null, line.PlannedMarginal, line.ActualMarginal,
            line.PlannedFull, line.ActualFull];
        // Target 1 is the material surcharge, 2 the labour surcharge, 10 to 19 the slots 0 to 9 of
        // Values; any other target stores nothing.
        var target = line.SaveAs ?? 0;
        for (var typ = PlannedMarginal; typ <= ActualFull; typ++)
        {
            var value = values[typ] ?? 0m;
            if (target == 1)
            {
                surcharges[typ].MaterialSurcharge = value;
            }
            else if (target == 2)
            {
                surcharges[typ].LabourSurcharge = value;
            }
            else if (target is >= 10 and <= 19)
            {
                // Target 12 lands in slot 2.
                surcharges[typ].Values[target - 10] = value;
            }
        }
    }

    /// <summary>
    /// Adopts the journal sums booked on the line's sort.
    /// </summary>
    private static void ApplyJournal(GalsalorSchemaLine line,
            IReadOnlyList<GalsalorAccount> journalLines)
    {
        // The sort as invariant text matches the bucket keys of Journal; a line without a matching
        // bucket keeps no journal sums.
        var sort = (line.Sort?.ToString(CultureInfo.InvariantCulture) ?? "");
        var entry = journalLines.FirstOrDefault(a => a.Account == sort);
        if (entry == null)
        {
            return;
        }

        line.JournalSum = entry.Amount;
        line.JournalSumMarginal = entry.AmountMarginal;
        line.JournalSumFixed = entry.AmountFixed;
        line.JournalSumFull = entry.AmountFull;
    }

    /// <summary>
    /// Evaluates one result line for one figure type, using and updating that type's running sums
    /// in surcharges[typ] and writing into the line's display columns.
    /// </summary>
    private void EvaluateLine(GalsalorSchemaLine line, GalsalorFigures totals,
            GalsalorSurcharge[] surcharges, int typ, decimal salesPrice, GalsalorLine shown)
    {
        var sum = surcharges[typ];
        var value = 0m;
        var minutes = 0m;
        var info = "";
        // The running sums of the line's range are built first, so a surcharge or closing line
        // finds its base.
        AddSumRangeTotals(sum, line.SumRange);
        switch (line.Kind)
        {
            // Surcharge lines compute their value by reference, show it and add it to the range's
            // sums.
            case 2:
                (value, minutes, info) = Surcharge(line, totals, sum, typ, shown);
                WriteSurchargeResult(line, typ, value, minutes, info, shown);
                AccumulateSurcharge(line, sum, typ, value);
                break;
            // Material and labour sum lines show the summed cost and make it the last sum for
            // percentages that follow.
            case 200:
                SetResult(line, typ, sum.MaterialCost);
                ShowSum(shown, typ, sum.MaterialCost, GalsalorSumColumn.Material);
                sum.LastSum = sum.MaterialCost;
                break;
            case 201:
                SetResult(line, typ, sum.LabourCost);
                ShowSum(shown, typ, sum.LabourCost, GalsalorSumColumn.Labour);
                sum.LastSum = sum.LabourCost;
                break;
            // A closing line folds the range's surcharges into its sum.
            case 202:
                CloseSumRange(line, sum, typ, shown);
                break;
            // The sales price line sets the sales price and the base prices of all four types.
            case 210:
                SalesPriceLine(line, surcharges, salesPrice, shown);
                SetResult(line, typ, sum.SalesPrice);
                break;
            case 211:
                // The sales prices and the actual full base price in the production columns.
                shown.PlannedProductionMarginal = surcharges[PlannedMarginal].SalesPrice;
                shown.PlannedProductionFull = surcharges[PlannedFull].SalesPrice;
                shown.ProductionMarginal = surcharges[ActualMarginal].SalesPrice;
                shown.ProductionFull = surcharges[ActualFull].SalesPriceBase;
                SetResult(line, typ, typ == ActualFull ? sum.SalesPriceBase : sum.SalesPrice);
                break;
            // The margin: sales price minus base price.
            case 215:
                ShowSalesFigure(line, shown, typ, sum.SalesPrice - sum.SalesPriceBase);
                break;
            case 220:
                // No percentage of a zero base price.
                if (sum.SalesPriceBase != 0m)
                {
                    // Margin over base in percent: 1200 against 1000 gives 20.
                    ShowSalesFigure(line, shown, typ, (sum.SalesPrice - sum.SalesPriceBase) / sum.SalesPriceBase * 100m);
                }
                break;
            case 225:
                // The margin per 60 minutes of planned or actual time: 200 over 120 minutes gives
                // 100; no time shows nothing.
                var divisor = typ is PlannedFull or PlannedMarginal
                        ? totals.PlannedMinutes : totals.Minutes;
                if (divisor > 0m)
                {
                    ShowSalesFigure(line, shown, typ,
                            (sum.SalesPrice - sum.SalesPriceBase) / divisor * 60m);
                }
                break;
        }

        // A line that left the last sum at 0 passes its own value on, so the next percentage line
        // can use it.
        if (sum.LastSum == 0m)
        {
            sum.LastSum = value;
        }
    }


    /// <summary>
    /// Builds the running sum a range starts from, once per range.
    /// </summary>
    private static void AddSumRangeTotals(GalsalorSurcharge sum, int? sumRange)
    {
        // Each range's base is built only while still 0, from the lower ones: material 600 and
        // labour 400 give production 1000, and with a production surcharge of 100 cost of sales
        // 1100; range 5 adds the cost of sales surcharge for net, range 6 the net surcharge for
        // gross.
        switch (sumRange)
        {
            // A base of exactly 0 is rebuilt each time it is reached, since 0 is the test for not
            // yet built.
            case 3 when sum.ProductionCost == 0m:
                sum.ProductionCost = sum.MaterialCost + sum.LabourCost;
                break;
            case 4 when sum.CostOfSales == 0m:
                sum.ProductionCost = sum.ProductionCost == 0m
                        ? sum.MaterialCost + sum.LabourCost : sum.ProductionCost;
                sum.CostOfSales = sum.ProductionCost + sum.ProductionSurcharge;
                break;
            case 5 when sum.Net == 0m:
                sum.ProductionCost = sum.ProductionCost == 0m
                        ? sum.MaterialCost + sum.LabourCost : sum.ProductionCost;
                sum.CostOfSales = sum.CostOfSales == 0m
                        ? sum.ProductionCost + sum.ProductionSurcharge : sum.CostOfSales;
                sum.Net = sum.CostOfSales + sum.CostOfSalesSurcharge;
                break;
            case 6 when sum.Gross == 0m:
                sum.ProductionCost = sum.ProductionCost == 0m
                        ? sum.MaterialCost + sum.LabourCost : sum.ProductionCost;
                sum.CostOfSales = sum.CostOfSales == 0m
                        ? sum.ProductionCost + sum.ProductionSurcharge : sum.CostOfSales;
                sum.Net = sum.Net == 0m ? sum.CostOfSales : sum.Net;
                sum.Gross = sum.Net + sum.NetSurcharge;
                break;
        }
    }


    /// <summary>
    /// Gets a surcharge line's value for one figure type by its reference: 0 manual, 1 the material
    /// surcharge summed from component percentages, 3 material without external work, 4 external
    /// work, 6 labour, 50 and 51 one cost type, 60 and 61 a cost type group, 99 a script; any other
    /// reference gives 0.
    /// </summary>
    private (decimal Value, decimal Minutes, string Info) Surcharge(
            GalsalorSchemaLine line, GalsalorFigures totals, GalsalorSurcharge sum, int typ, GalsalorLine shown)
    {
        var planned = typ is PlannedFull or PlannedMarginal;
        var marginal = typ is PlannedMarginal or ActualMarginal;
        switch (line.Reference ?? 0)
        {
            case 0:
                return Manual(line, totals, sum, typ);
            // References 1, 3, 4 and 6 also make their value the last sum.
            case 1:
                var material = planned
                        ? (marginal ? totals.PlannedMaterialSurchargeMarginal
                                : totals.PlannedMaterialSurchargeFull)
                        : (marginal ? totals.MaterialSurchargeMarginal
                                : totals.MaterialSurchargeFull);
                sum.LastSum = material;
                return (material, 0m, "");
            case 3:
                material = Pick(totals, typ,
                        f => f.PlannedMaterialMarginal - f.PlannedExternalMarginal,
                        f => f.MaterialMarginal - f.ExternalMarginal,
                        f => f.PlannedMaterialFull - f.PlannedExternalFull,
                        f => f.MaterialFull - f.ExternalFull);
                sum.LastSum = material;
                return (material, 0m, "");
            case 4:
                var external = Pick(totals, typ,
                        f => f.PlannedExternalMarginal,
                        f => f.ExternalMarginal,
                        f => f.PlannedExternalFull,
                        f => f.ExternalFull);
                sum.LastSum = external;
                return (external, 0m, "");
            case 6:
                var labour = Pick(totals, typ,
                        f => f.PlannedLabourMarginal,
                        f => f.LabourMarginal,
                        f => f.PlannedLabourFull,
                        f => f.LabourFull);
                sum.LastSum = labour;
                return (labour, 0m, "");
            case 50:
            case 51:
                return CostTypeValue(line, typ, false);
            case 60:
            case 61:
                return CostTypeValue(line, typ, true);
            case 99:
                return (PostScript(line, totals, sum, typ, shown), 0m, "");
            default:
                return (0m, 0m, "");
        }
    }

    /// <summary>
    /// Runs a schema line's script with the figures of one type: its 'cost' becomes the
    /// value and a 'description' it sets the line's text.
    /// </summary>
    private decimal PostScript(GalsalorSchemaLine line, GalsalorFigures f, GalsalorSurcharge sum, int typ,
            GalsalorLine shown)
    {
        // Numbers go to the script as invariant text with six decimals, rounded half away from
        // zero: 1.2345675 becomes '1.234568'.
        string N(decimal value)
        {
            return Math.Round(value, 6, MidpointRounding.AwayFromZero)
                    .ToString("0.000000", CultureInfo.InvariantCulture);
        }

        // A missing or blank script gives 0 and leaves the line's text.
        if (!data.SchemaScripts.TryGetValue(line.ScriptId ?? 0, out var source)
                || source.Trim() == "")
        {
            return 0m;
        }

        // Each line runs with a new context carrying the script id, the data's Sql,
        // ScriptSetupValue as setup lookup, and the host's user, language and logger.
        var context = new BeasScriptContext(line.ScriptId ?? 0)
        {
            Sql = data.ScriptSql, Setup = ScriptSetupValue,
            User = data.ScriptHost.User, Language = data.ScriptHost.Language,
            Logger = data.ScriptHost.Logger
        };
        (string Typ, decimal Material, decimal Labor, decimal Manufacturing, decimal Quantity) typed = typ switch
        {
            PlannedMarginal => ("mc.plan", f.PlannedMaterialMarginal - f.PlannedExternalMarginal,
                    f.PlannedLabourMarginal, f.PlannedExternalMarginal, plannedStockQuantity),
            ActualMarginal => ("mc.actual", f.MaterialMarginal - f.ExternalMarginal, f.LabourMarginal,
                    f.ExternalMarginal, goodQuantity),
            PlannedFull => ("fc.plan", f.PlannedMaterialFull - f.PlannedExternalFull,
                    f.PlannedLabourFull, f.PlannedExternalFull, plannedStockQuantity),
            _ => ("fc.actual", f.MaterialFull - f.ExternalFull, f.LabourFull,
                    f.ExternalFull, goodQuantity)
        };
        // sum.typ names the figure type as 'mc.plan', 'mc.actual', 'fc.plan' or 'fc.actual';
        // material excludes external work, which the script gets as manufacturing.
        context.Set("sum.typ", typed.Typ);
        context.Set("sum.material", N(typed.Material));
        context.Set("sum.labor", N(typed.Labor));
        context.Set("sum.manufacturing", N(typed.Manufacturing));
        // The quantity is the projection quantity, else the planned stock quantity for planned and
        // the good quantity for actual figures.
        context.Set("sum.quantity", N(projectionQuantity > 0m ? projectionQuantity : typed.Quantity));
        context.Set("sum.production", N(sum.ProductionCost));
        // Description and cost start empty so that only what the script sets is read back.
        context.Set("description", "");
        context.Set("cost", "");
        context.Set("e_batch", "J");
        context.Set("str_parm.belnr_id", parameters.DocEntry.ToString(CultureInfo.InvariantCulture));
        BeasScriptInterpreter.Run(source, context);
        // A non-empty description replaces the display line's text.
        var description = context.Get("description");
        if (description != "")
        {
            shown.Description = description;
        }

        // An empty cost gives 0; otherwise the context's number reading of it is the value.
        return context.Get("cost") == "" ? 0m : context.Number("cost");
    }


    /// <summary>
    /// A setup value for scripts: the script setup first, then the general setup.
    /// </summary>
    private string? ScriptSetupValue(string name)
    {
        // The script setup is searched before the general setup; keys compare trimmed and
        // case-insensitive, and the first match wins.
        foreach (var dictionary in new[] { data.ScriptSetup, data.Setup })
        {
            foreach (var pair in dictionary)
            {
                if (string.Equals(pair.Key.Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return pair.Value;
                }
            }
        }

        // An unknown name gives null.
        return null;
    }


    /// <summary>
    /// A manual surcharge: a percentage of a base or of the last sum, with or without
    /// discount arithmetic, plus a lot price and a price per piece.
    /// </summary>
    private (decimal Value, decimal Minutes, string Info) Manual(
            GalsalorSchemaLine line, GalsalorFigures totals, GalsalorSurcharge sum, int typ)
    {
        // Marginal figure types read the marginal percent, lot price and piece price, full types
        // the full ones.
        var marginal = typ is PlannedMarginal or ActualMarginal;
        var percent = Pb.Nz(marginal ? line.MarginalPercent : line.FullPercent, 0m);
        var lotPrice = Pb.Nz(marginal ? line.MarginalValue : line.FullValue, 0m);
        var piecePrice = Pb.Nz(marginal ? line.MarginalPerPiece : line.FullPerPiece, 0m);
        // 1 computes the percentage on the price net of the surcharge.
        var discount = (line.PercentOnDiscount ?? 0) == 1;
        var value = 0m;
        var info = "";
        // A percentage writes its info as, for example, '12.5%' and applies to base 1 material
        // without external work, 2 labour, 3 external work, 4 all material, or else to the last
        // sum.
        if (percent != 0m)
        {
            info = percent.ToString("#,##0.0", CultureInfo.InvariantCulture) + "%";
            decimal? basePrice = line.PercentBase switch
            {
                1 => Pick(totals, typ,
                        f => f.PlannedMaterialMarginal - f.PlannedExternalMarginal,
                        f => f.MaterialMarginal - f.ExternalMarginal,
                        f => f.PlannedMaterialFull - f.PlannedExternalFull,
                        f => f.MaterialFull - f.ExternalFull),
                2 => Pick(totals, typ,
                        f => f.PlannedLabourMarginal,
                        f => f.LabourMarginal,
                        f => f.PlannedLabourFull,
                        f => f.LabourFull),
                3 => Pick(totals, typ,
                        f => f.PlannedExternalMarginal,
                        f => f.ExternalMarginal,
                        f => f.PlannedExternalFull,
                        f => f.ExternalFull),
                4 => Pick(totals, typ,
                        f => f.PlannedMaterialMarginal,
                        f => f.MaterialMarginal,
                        f => f.PlannedMaterialFull,
                        f => f.MaterialFull),
                _ => null
            };
            if (basePrice.HasValue)
            {
                // With discount the percentage is taken from the result: 20 percent on 1000 gives
                // 1000 / 0.8 - 1000 = 250 instead of 200.
                value += discount
                        ? basePrice.Value / (1 - percent / 100m) - basePrice.Value
                        : basePrice.Value / 100m * percent;
            }
            else if (line.SumRange is >= 0 and <= 6)
            {
                // Otherwise a percentage of the last sum.
                value += discount ? sum.LastSum / (1 - percent / 100m) - sum.LastSum
                        : sum.LastSum / 100m * percent;
            }
        }

        // A lot price goes before the percentage in the info, as '150.00 12.5%'.
        if (lotPrice != 0m)
        {
            info = (lotPrice.ToString("#,##0.00", CultureInfo.InvariantCulture) + " " + info).Trim();
        }

        // The lot price plus the quantity times the price per piece.
        value += LotSize(typ, lotPrice, piecePrice);
        return (value, 0m, info);
    }

    /// <summary>
    /// The surcharge rule's lot size: the planned figures multiply by the
    /// planned stock quantity, every other figure by the current one.
    /// </summary>
    private decimal LotSize(int typ, decimal lotPrice, decimal piecePrice)
    {
        // Lot price 50, piece price 2 and planned stock 100 give 250; a negative piece total
        // counts as 0, so piece price -2 gives just 50.
        decimal quantity;
        if (typ is PlannedFull or PlannedMarginal)
        {
            quantity = plannedStockQuantity;
        }
        else
        {
            // Actual figures use the projection quantity, else the good quantity.
            quantity = projectionQuantity > 0m ? projectionQuantity : goodQuantity;
        }

        return lotPrice + Math.Max(piecePrice * quantity, 0m);
    }

    /// <summary>
    /// Finds the collected figures of the time type, or with byGroup of every time type in the
    /// group, that the line names; references 51 and 61 take the additional shares instead of the
    /// amounts.
    /// </summary>
    private (decimal Value, decimal Minutes, string Info) CostTypeValue(
            GalsalorSchemaLine line, int typ, bool byGroup)
    {
        // The wanted name is compared lower-case and trimmed, the form AddCostType stores ids in,
        // so a single time type matches at most one entry.
        var wanted = (line.TimeTypeOrGroup ?? "").Trim().ToLowerInvariant();
        var additional = byGroup
                ? line.Reference == 61 : line.Reference == 51;
        var value = 0m;
        var minutes = 0m;
        var group = "";
        foreach (var cost in costTypes)
        {
            if (byGroup && data.TimeTypeGroups.TryGetValue(cost.Id, out var name))
            {
                group = (name ?? "").Trim().ToLowerInvariant();
            }

            var timeType = byGroup ? group : cost.Id.Trim();
            if (timeType != wanted)
            {
                continue;
            }

            var amount = typ switch
            {
                PlannedMarginal => additional ? cost.PlannedMarginalAdditional
                        : cost.PlannedMarginal,
                ActualMarginal => additional ? cost.ActualMarginalAdditional
                        : cost.ActualMarginal,
                PlannedFull => additional ? cost.PlannedFullAdditional : cost.PlannedFull,
                _ => additional ? cost.ActualFullAdditional : cost.ActualFull
            };
            // Planned figure types take planned minutes, actual ones actual minutes.
            var time = typ is PlannedFull or PlannedMarginal ? cost.PlannedMinutes : cost.ActualMinutes;
            // A group adds up all its time types; a single time type takes its one entry.
            if (byGroup)
            {
                value += amount;
                minutes += time;
            }
            else
            {
                value = amount;
                minutes = time;
            }
        }

        return (value, minutes, "");
    }


    /// <summary>
    /// Writes a surcharge's value, minutes and info into the schema line and the display line.
    /// </summary>
    private static void WriteSurchargeResult(GalsalorSchemaLine line, int typ,
            decimal value, decimal minutes, string info, GalsalorLine shown)
    {
        SetResult(line, typ, value);
        // Minutes go to the planned or actual columns by figure type, the info text to the
        // marginal or full column.
        if (typ is PlannedFull or PlannedMarginal)
        {
            line.PlannedMinutes = minutes;
            shown.PlannedMinutes = minutes;
        }
        else
        {
            line.ActualMinutes = minutes;
            shown.Minutes = minutes;
        }

        if (typ is PlannedMarginal or ActualMarginal)
        {
            shown.MarginalInfo = info;
        }
        else
        {
            shown.FullInfo = info;
        }

        // Ranges up to 1 show in the material columns, 2 in labour, all others and a missing range
        // in production.
        var column = line.SumRange <= 1 ? GalsalorSumColumn.Material
                : line.SumRange == 2 ? GalsalorSumColumn.Labour : GalsalorSumColumn.Production;
        ShowSum(shown, typ, value, column);
    }

    /// <summary>
    /// Adds a surcharge line's value to the running sum of its range for one figure type.
    /// </summary>
    private static void AccumulateSurcharge(GalsalorSchemaLine line, GalsalorSurcharge sum,
            int typ, decimal value)
    {
        // A line that is not calculated for planned or actual figures adds nothing to them.
        var planned = typ is PlannedFull or PlannedMarginal;
        // Missing calculate flags count as 1.
        if ((line.CalculatePlanned ?? 1) != 1 && planned
                || (line.CalculateActual ?? 1) != 1 && !planned)
        {
            return;
        }

        switch (line.SumRange)
        {
            // Material range values also add to the first later sum that is already positive, in
            // the order gross surcharge, net surcharge, cost of sales, production surcharge: with
            // cost of sales at 1100, a value of 50 raises both material cost and cost of sales.
            case 0:
            case 1:
                sum.MaterialCost += value;
                if (sum.GrossSurcharge > 0m)
                {
                    sum.GrossSurcharge += value;
                }
                else if (sum.NetSurcharge > 0m)
                {
                    sum.NetSurcharge += value;
                }
                else if (sum.CostOfSales > 0m)
                {
                    sum.CostOfSales += value;
                }
                else if (sum.ProductionSurcharge > 0m)
                {
                    sum.ProductionSurcharge += value;
                }
                break;
            // Other ranges add only to their own sum or surcharge, which the range's closing line
            // folds in.
            case 2:
                sum.LabourCost += value;
                break;
            case 3:
                sum.ProductionSurcharge += value;
                break;
            case 4:
                sum.CostOfSalesSurcharge += value;
                break;
            case 5:
                sum.NetSurcharge += value;
                break;
            case 6:
                sum.GrossSurcharge += value;
                break;
        }
    }


    /// <summary>
    /// Closes a sum range: adds its surcharges to its sum and shows the result.
    /// </summary>
    private static void CloseSumRange(GalsalorSchemaLine line, GalsalorSurcharge sum, int typ,
            GalsalorLine shown)
    {
        decimal value;
        switch (line.SumRange)
        {
            // Closing range 3 moves the production surcharge into the production cost. For actual
            // marginal figures it also clears the cost of sales surcharge.
            case 3:
                // Production 1000 with surcharge 100 closes at 1100, and the surcharge returns to
                // 0 so it cannot count twice.
                sum.ProductionCost += sum.ProductionSurcharge;
                if (typ == ActualMarginal)
                {
                    sum.CostOfSalesSurcharge = 0m;
                }

                sum.ProductionSurcharge = 0m;

                value = sum.ProductionCost;
                break;
            case 4:
                sum.CostOfSales += sum.CostOfSalesSurcharge;
                sum.CostOfSalesSurcharge = 0m;
                value = sum.CostOfSales;
                break;
            case 5:
                sum.Net += sum.NetSurcharge;
                sum.NetSurcharge = 0m;
                value = sum.Net;
                break;
            case 6:
                sum.Gross += sum.GrossSurcharge;
                sum.GrossSurcharge = 0m;
                value = sum.Gross;
                break;
            // Ranges below 3 have no closing sum and leave the line without a result.
            default:
                return;
        }

        // The closing value is the line's result, shown in production and made the new last sum.
        SetResult(line, typ, value);
        ShowSum(shown, typ, value, GalsalorSumColumn.Production);
        sum.LastSum = value;
    }


    /// <summary>
    /// The sales price line: the sales price times the planned consumption, and per figure
    /// type the base price the proceeds are measured against, chosen by the reference.
    /// </summary>
    private void SalesPriceLine(GalsalorSchemaLine line, GalsalorSurcharge[] surcharges,
            decimal salesPrice, GalsalorLine shown)
    {
        // Price 12 with planned consumption 100 gives 1200, shown in all four production columns
        // and set as every type's sales price.
        var planned = salesPrice * plannedConsumption;
        shown.PlannedProductionMarginal = planned;
        shown.PlannedProductionFull = planned;
        shown.ProductionMarginal = planned;
        shown.ProductionFull = planned;

        // References 0 to 2 measure against gross, 3 to 5 against net, others against cost of
        // sales.
        Func<GalsalorSurcharge, decimal> basePrice = (line.Reference ?? 0) switch
        {
            0 or 1 or 2 => s => s.Gross,
            3 or 4 or 5 => s => s.Net,
            _ => s => s.CostOfSales
        };
        // References 1, 4 and 7 take the marginal sums' bases for both marginal and full types, 2,
        // 5 and 8 the full sums' bases for all four, others each type its own.
        var (forPlannedMarginal, forActualMarginal, forPlannedFull, forActualFull) = (line.Reference ?? 0) switch
        {
            1 or 4 or 7 => (1, 2, 1, 2),
            2 or 5 or 8 => (3, 4, 3, 4),
            _ => (1, 2, 3, 4)
        };
        // A reference outside 0 to 8 sets every base to 0.
        var inRange = (line.Reference ?? 0) is >= 0 and <= 8;
        var plannedMarginalBase = inRange ? basePrice(surcharges[forPlannedMarginal]) : 0m;
        var actualMarginalBase = inRange ? basePrice(surcharges[forActualMarginal]) : 0m;
        var plannedFullBase = inRange ? basePrice(surcharges[forPlannedFull]) : 0m;
        var actualFullBase = inRange ? basePrice(surcharges[forActualFull]) : 0m;
        surcharges[PlannedMarginal].SalesPriceBase = plannedMarginalBase;
        surcharges[ActualMarginal].SalesPriceBase = actualMarginalBase;
        surcharges[PlannedFull].SalesPriceBase = plannedFullBase;
        surcharges[ActualFull].SalesPriceBase = actualFullBase;
        for (var typ = PlannedMarginal; typ <= ActualFull; typ++)
        {
            surcharges[typ].SalesPrice = planned;
        }
    }

    /// <summary>
    /// A proceeds figure, shown in the production column.
    /// </summary>
    private static void ShowSalesFigure(GalsalorSchemaLine line, GalsalorLine shown, int typ,
            decimal value)
    {
        ShowSum(shown, typ, value, GalsalorSumColumn.Production);
        SetResult(line, typ, value);
    }

    /// <summary>
    /// Writes a value into the result field of the figure type; any type other than 1 to 3 lands in
    /// actual full.
    /// </summary>
    private static void SetResult(GalsalorSchemaLine line, int typ, decimal value)
    {
        switch (typ)
        {
            case PlannedMarginal:
                line.PlannedMarginal = value;
                break;
            case ActualMarginal:
                line.ActualMarginal = value;
                break;
            case PlannedFull:
                line.PlannedFull = value;
                break;
            default:
                line.ActualFull = value;
                break;
        }
    }

    /// <summary>
    /// Which column of a display line a sum lands in.
    /// </summary>
    private enum GalsalorSumColumn
    {
        /// <summary>The material columns.</summary>
        Material,

        /// <summary>The labour columns.</summary>
        Labour,

        /// <summary>The production columns.</summary>
        Production
    }


    /// <summary>
    /// Puts a value into the display column of the given group and figure type; every group other
    /// than material and labour lands in production.
    /// </summary>
    private static void ShowSum(GalsalorLine shown, int typ, decimal value,
            GalsalorSumColumn column)
    {
        switch ((column, typ))
        {
            case (GalsalorSumColumn.Material, PlannedMarginal):
                shown.PlannedMaterialMarginal = value;
                break;
            case (GalsalorSumColumn.Material, ActualMarginal):
                shown.MaterialMarginal = value;
                break;
            case (GalsalorSumColumn.Material, PlannedFull):
                shown.PlannedMaterialFull = value;
                break;
            case (GalsalorSumColumn.Material, _):
                shown.MaterialFull = value;
                break;
            case (GalsalorSumColumn.Labour, PlannedMarginal):
                shown.PlannedLabourMarginal = value;
                break;
            case (GalsalorSumColumn.Labour, ActualMarginal):
                shown.LabourMarginal = value;
                break;
            case (GalsalorSumColumn.Labour, PlannedFull):
                shown.PlannedLabourFull = value;
                break;
            case (GalsalorSumColumn.Labour, _):
                shown.LabourFull = value;
                break;
            case (_, PlannedMarginal):
                shown.PlannedProductionMarginal = value;
                break;
            case (_, ActualMarginal):
                shown.ProductionMarginal = value;
                break;
            case (_, PlannedFull):
                shown.PlannedProductionFull = value;
                break;
            default:
                shown.ProductionFull = value;
                break;
        }
    }

    /// <summary>
    /// Calls only the selector of the requested type; any type other than 1 to 3 takes the actual
    /// full one.
    /// </summary>
    private static decimal Pick(GalsalorFigures totals, int typ, Func<GalsalorFigures, decimal> plannedMarginal,
            Func<GalsalorFigures, decimal> actualMarginal,
            Func<GalsalorFigures, decimal> plannedFull,
            Func<GalsalorFigures, decimal> actualFull)
    {
        return typ switch
        {
            PlannedMarginal => plannedMarginal(totals),
            ActualMarginal => actualMarginal(totals),
            PlannedFull => plannedFull(totals),
            _ => actualFull(totals)
        };
    }


    /// <summary>
    /// Evaluates one work order line: its receipts, its components and subassemblies and
    /// its operations.
    /// </summary>
    private async Task<GalsalorFigures> BomAsync(int lineNumber, int level, GalsalorLine parentLine,
            int parentLineNumber, int parentBomLine, string stockUnit,
            string itemCode, string structureSort, string? profitCenter, CancellationToken ct)
    {
        // Top lines start at level 3, so the tree expands at most through level 20, that is 18
        // levels, and a deeper call returns zero figures without lines.
        if (level > MaximumLevels)
        {
            return new GalsalorFigures();
        }

        // line is the current display line: the parent's until the first component line is added.
        var line = parentLine;
        // Collects what has been completed here, by hand and by receipts; it decides whether
        // subassembly actuals count.
        var assemblyComplete = 0m;
        var figures = new GalsalorFigures();
        var @returned = new GalsalorFigures();
        var position = data.Positions.FirstOrDefault(p => p.LineNumber == lineNumber);
        // A manual completion raises the parent line's completed quantity and counts as completed
        // here.
        var resultComplete = Pb.Nz(position?.ManualComplete, 0m);
        // A manually completed quantity counts as finished.
        if (position != null && resultComplete > 0m)
        {
            parentLine.QuantityComplete =
                    Pb.Nz(parentLine.QuantityComplete, 0m) + resultComplete;
            assemblyComplete += resultComplete;
        }

        // The line's own receipts, movements with position id 0 on this line, are read unless the
        // run is single level or at plan cost; their quantity always counts as completed, their
        // value only under 'J'.
        if (!singleLevel && materialAtPlannedCost != "J")
        {
            // The line's own receipts.
            @returned = await MaterialAsync(0, level, stockUnit,
                    itemCode, lineNumber, AssemblyMovements, lineNumber, true,
                    0m, 0m, 0m, 0m, profitCenter, ct);
            assemblyComplete += @returned.Quantity;
            if (assemblyValuation == "J")
            {
                figures.MaterialMarginal += @returned.MaterialMarginal;
                figures.MaterialFull += @returned.MaterialFull;
                figures.ProductionMarginal += @returned.ProductionMarginal;
                figures.ProductionFull += @returned.ProductionFull;
            }
        }

        if (materialAtPlannedCost != "J")
        {
            // Then the movements of the parent's component on the parent line; their value counts
            // as material and production cost of this line.
            @returned = await MaterialAsync(parentBomLine, level, stockUnit,
                    itemCode, parentLineNumber, AssemblyMovements, lineNumber, true,
                    0m, 0m, 0m, 0m, profitCenter, ct);
            figures.MaterialMarginal += @returned.MaterialMarginal;
            figures.MaterialFull += @returned.MaterialFull;
            figures.MaterialSurchargeMarginal = @returned.MaterialSurchargeMarginal;
            figures.MaterialSurchargeFull = @returned.MaterialSurchargeFull;
            figures.ProductionMarginal += @returned.ProductionMarginal;
            figures.ProductionFull += @returned.ProductionFull;
        }

        if (singleLevel && level > 3)
        {
            return figures;
        }

        // Components in position order; subassemblies are the work order lines under this line
        // that name a component, ordered by it, and there are none in single-level runs.
        var bomLines = data.BomLines.Where(b => b.LineNumber == lineNumber)
                .OrderBy(b => b.PositionId).ToList();
        // The work order lines that produce a component of this line.
        var subassemblies = singleLevel ? []
                : data.Positions
                        .Where(p => (p.ParentLine ?? 0) == lineNumber && (p.ParentBomLine ?? -1) != -1)
                        .OrderBy(p => p.ParentBomLine).ToList();
        // Each component gets a display line; a component produced by subassembly lines is
        // expanded through them, every other one is valued as material.
        foreach (var bomLine in bomLines)
        {
            line = AddBomLine(bomLine, level, lineNumber);
            // Every subassembly of a component gets a line of its own.
            var start = subassemblies.FindIndex(s => s.ParentBomLine == bomLine.PositionId);
            // Because subassemblies are sorted by component, those of one component are adjacent:
            // components [10, 10, 20] give the range 0 to 1 for 10 and 2 to 2 for 20.
            if (start >= 0)
            {
                var past = subassemblies.FindIndex(start + 1,
                        m => m.ParentBomLine > bomLine.PositionId);
                var end = past < 0 ? subassemblies.Count - 1 : Math.Max(past - 1, start);
                for (var s = start; s <= end; s++)
                {
                    // Each further subassembly of the same component repeats the component line.
                    if (s > start)
                    {
                        line = AddBomLine(bomLine, level, lineNumber);
                    }

                    var sub = subassemblies[s];
                    // A closed subassembly without its own bitmap shows the assembly or bom
                    // picture.
                    if (sub.Closed == "J" && string.IsNullOrWhiteSpace(bomLine.Bitmap))
                    {
                        line.Bitmap = bomLine.SubassemblyLine.HasValue
                                && bomLine.ProcurementMethod == "M"
                                ? "workorder_assembly" : "item_bom";
                    }
                    // The display line takes the subassembly's line number.
                    line.LineNumber = sub.LineNumber;
                    var nextSort = structureSort + '-' + sub.LineNumber.ToString(CultureInfo.InvariantCulture);
                    // Recursion one level deeper, under this component, with an empty profit
                    // center, so bookings that take the passed-down profit center add to none
                    // below this level.
                    returned = await BomAsync(sub.LineNumber, level + 1, line, lineNumber,
                            bomLine.PositionId, bomLine.StockUnit ?? "",
                            bomLine.ItemCode ?? "", nextSort, "", ct);
                    // The planned quantity is the subassembly's consumption plus scrap, passed
                    // with the component's rounding settings.
                    var plannedQuantity = Pb.OfRound(
                            RoundSetting(bomLine.RoundType), RoundSetting(bomLine.RoundDecimals),
                            Pb.Nz(sub.QuantityConsumption, 0m)
                            + Pb.Nz(sub.ScrapQuantity, 0m));
                    line.PlannedQuantity = plannedQuantity;
                    // A planned quantity of 0 leaves the planned unit cost unset.
                    if (plannedQuantity != 0m)
                    {
                        line.PlannedCostFull = returned.PlannedProductionFull / plannedQuantity;
                        line.PlannedCostMarginal = returned.PlannedProductionMarginal / plannedQuantity;
                    }
                    line.PlannedMinutes = returned.PlannedMinutes;
                    line.Description = sub.ItemName;
                    line.PlannedMaterialFull = returned.PlannedMaterialFull;
                    line.PlannedMaterialMarginal = returned.PlannedMaterialMarginal;
                    line.PlannedLabourFull = returned.PlannedLabourFull;
                    line.PlannedLabourMarginal = returned.PlannedLabourMarginal;
                    line.PlannedProductionFull = returned.PlannedProductionFull;
                    line.PlannedProductionMarginal = returned.PlannedProductionMarginal;
                    // Planned figures of the subassembly always add to this line's figures.
                    figures.PlannedMaterialFull += returned.PlannedMaterialFull;
                    figures.PlannedMaterialMarginal += returned.PlannedMaterialMarginal;
                    figures.PlannedExternalFull += returned.PlannedExternalFull;
                    figures.PlannedExternalMarginal += returned.PlannedExternalMarginal;
                    figures.PlannedLabourFull += returned.PlannedLabourFull;
                    figures.PlannedLabourMarginal += returned.PlannedLabourMarginal;
                    figures.PlannedProductionFull += returned.PlannedProductionFull;
                    figures.PlannedProductionMarginal += returned.PlannedProductionMarginal;
                    figures.PlannedMinutes += returned.PlannedMinutes;
                    figures.PlannedMaterialSurchargeFull += returned.PlannedMaterialSurchargeFull;
                    figures.PlannedMaterialSurchargeMarginal += returned.PlannedMaterialSurchargeMarginal;
                    // Actual figures only add when something was completed here or the run is of
                    // type 'A', where they count in full.
                    if (assemblyComplete > 0m || typ == "A")
                    {
                        decimal surchargeable;
                        if (typ == "A")
                        {
                            surchargeable = 1m;
                        }
                        else
                        {
                            surchargeable = 1m / assemblyComplete * 0m;
                            // The actual cost per completed unit: 500 for 10 completed gives 50.
                            line.CostFull = returned.ProductionFull / assemblyComplete;
                            line.CostMarginal = returned.ProductionMarginal / assemblyComplete;
                        }
                        line.MaterialFull = returned.MaterialFull * surchargeable;
                        line.MaterialMarginal = returned.MaterialMarginal * surchargeable;
                        line.LabourFull = returned.LabourFull * surchargeable;
                        line.LabourMarginal = returned.LabourMarginal * surchargeable;
                        line.ProductionFull = returned.ProductionFull * surchargeable;
                        line.ProductionMarginal = returned.ProductionMarginal * surchargeable;
                        line.Minutes = returned.Minutes * surchargeable;
                        figures.ExternalFull += returned.ExternalFull * surchargeable;
                        figures.ExternalMarginal += returned.ExternalMarginal * surchargeable;
                        figures.MaterialMarginal += returned.MaterialMarginal * surchargeable;
                        figures.MaterialFull += returned.MaterialFull * surchargeable;
                        figures.LabourFull += returned.LabourFull * surchargeable;
                        figures.LabourMarginal += returned.LabourMarginal * surchargeable;
                        figures.ProductionFull += returned.ProductionFull * surchargeable;
                        figures.ProductionMarginal += returned.ProductionMarginal * surchargeable;
                        figures.Minutes += returned.Minutes * surchargeable;
                        figures.MaterialSurchargeFull += returned.MaterialSurchargeFull * surchargeable;
                        figures.MaterialSurchargeMarginal += returned.MaterialSurchargeMarginal * surchargeable;
                    }
                }
            }
            else
            {
                // A component without subassembly is valued by BomMaterialAsync.
                returned = await BomMaterialAsync(bomLine, lineNumber, level, profitCenter, line,
                        figures, returned, ct);
            }
        }

        // Operations come after the components, so their lines follow in the display.
        returned = await RoutingAsync(lineNumber, level, figures, returned, profitCenter, ct);
        if (parameters.Save)
        {
            // The saved structure sort is cut to 250 characters; the figures are copied so the
            // update stays apart from the object returned.
            PositionUpdates.Add(new GalsalorPositionUpdate
            {
                LineNumber = lineNumber, Level = level,
                PlannedQuantity = Pb.Nz(position?.Quantity, 0m),
                StructureSort = structureSort.Length > 250
                        ? structureSort[..250] : structureSort,
                Figures = figures.Copy(),
                PlannedMaterialSurchargeMarginal = figures.PlannedMaterialSurchargeMarginal,
                PlannedMaterialSurchargeFull = figures.PlannedMaterialSurchargeFull
            });
        }

        return figures;
    }


    /// <summary>
    /// Values one component: planned price and quantity, then actual figures from its movements or,
    /// at plan cost, from the plan, adding both to the line's figures and profit centers.
    /// </summary>
    private async Task<GalsalorFigures> BomMaterialAsync(GalsalorBomLine bomLine, int lineNumber,
            int level, string? profitCenter, GalsalorLine line, GalsalorFigures figures,
                    GalsalorFigures @returned, CancellationToken ct)
    {
        // A closed component shows the assembly or bom picture.
        if (bomLine.Closed == "J")
        {
            line.Bitmap = bomLine.SubassemblyLine.HasValue && bomLine.ProcurementMethod == "M"
                    ? "workorder_assembly" : "item_bom";
        }

        // The stock quantity, passed with the component's rounding settings.
        var plannedQuantity = Pb.OfRound(
                RoundSetting(bomLine.RoundType), RoundSetting(bomLine.RoundDecimals),
                Pb.Nz(bomLine.StockQuantity, 0m));
        // 4 per planned stock of 100 under a projection of 250 gives 10.
        if (projectionQuantity > 0m && plannedStockQuantity > 0m)
        {
            plannedQuantity = plannedQuantity / plannedStockQuantity * projectionQuantity;
        }
        var itemCode = bomLine.ItemCode ?? "";
        var valuation = plannedMaterialValuation;
        // Read only while still empty; type '1' and a non-empty parameter set it beforehand.
        if (oneLevelCalculation == "")
        {
            oneLevelCalculation = data.Mget("onelevelcalc", "S") == ""
                    ? "S" : data.Mget("onelevelcalc", "S");
        }
        // 'V' values manufactured components at their standard cost.
        if (bomLine.ProcurementMethod == "M" && oneLevelCalculation == "V")
        {
            (valuation, @returned) = await StandardCostAsync(bomLine, lineNumber, level,
                    profitCenter, line,
                    figures, @returned, plannedQuantity, ct);
        }
        // 'NO' from StandardCostAsync means the component is fully valued.
        if (valuation == "NO")
        {
            return @returned;
        }

        // The planned unit price by the planned material valuation.
        var plannedPrice = await PlannedMaterialPriceAsync(
                valuation, bomLine, lineNumber, plannedQuantity, ct);
        // A negative planned quantity is priced 0 unless 'kalk_negqty' allows it.
        if (plannedQuantity < 0m && !valueNegativeBomQuantities)
        {
            plannedPrice = 0m;
        }
        line.MaterialFull = bomLine.AveragePrice;
        line.MaterialMarginal = bomLine.AveragePrice;
        line.PlannedQuantity = plannedQuantity;
        line.PlannedCostFull = plannedPrice;
        line.PlannedCostMarginal = plannedPrice;
        line.PlannedMaterialFull = plannedPrice * plannedQuantity;
        line.PlannedMaterialMarginal = plannedPrice * plannedQuantity;
        line.PlannedProductionFull = plannedPrice * plannedQuantity;
        line.PlannedProductionMarginal = plannedPrice * plannedQuantity;

        // Actual figures come from the component's movements, shown one level below its line.
        if (materialAtPlannedCost != "J")
        {
            // Negative planned quantities value their movements only under 'kalk_negqty'.
            var actualMaterial = plannedQuantity > 0m || valueNegativeBomQuantities;
            @returned = await MaterialAsync(bomLine.PositionId, level + 1, bomLine.StockUnit ?? "",
                    itemCode, lineNumber, MaterialMovements,
                    lineNumber, actualMaterial,
                    Pb.Nz(bomLine.FullSurcharge, 0m), Pb.Nz(bomLine.MarginalSurcharge, 0m),
                    Pb.Nz(bomLine.MaterialCost, 0m),
                    plannedQuantity, profitCenter, ct);
        }
        else
        {
            // At plan cost the copy is reset and the planned value and quantity stand as actual,
            // booked as actual on the profit center.
            @returned = @returned.Copy();
            @returned.Quantity = 0m;
            @returned.MaterialFull = 0m;
            @returned.MaterialMarginal = 0m;
            @returned.ProductionFull = 0m;
            @returned.ProductionMarginal = 0m;
            @returned.ExternalMarginal = 0m;
            @returned.ExternalFull = 0m;
            @returned.Quantity = plannedQuantity;
            @returned.MaterialFull = plannedPrice * plannedQuantity;
            @returned.MaterialMarginal = plannedPrice * plannedQuantity;
            @returned.ProductionFull = plannedPrice * plannedQuantity;
            @returned.ProductionMarginal = plannedPrice * plannedQuantity;
            if (bomProfitCenter == "M")
            {
                AddProfitCenter(bomLine.ItemProfitCenter, 0m, 0m,
                        plannedPrice * plannedQuantity, plannedPrice * plannedQuantity);
            }
            else if (bomProfitCenter == "A")
            {
                AddProfitCenter(profitCenter, 0m, 0m,
                        plannedPrice * plannedQuantity, plannedPrice * plannedQuantity);
            }
        }

        // The line shows the actual quantity and value.
        line.Quantity = @returned.Quantity;
        line.MaterialFull = @returned.MaterialFull;
        line.MaterialMarginal = @returned.MaterialMarginal;
        line.ProductionFull = @returned.ProductionFull;
        line.ProductionMarginal = @returned.ProductionMarginal;
        figures.MaterialMarginal += @returned.MaterialMarginal;
        figures.MaterialFull += @returned.MaterialFull;
        figures.ExternalMarginal += @returned.ExternalMarginal;
        figures.ExternalFull += @returned.ExternalFull;
        figures.ProductionMarginal += @returned.ProductionMarginal;
        figures.ProductionFull += @returned.ProductionFull;
        figures.MaterialSurchargeMarginal += @returned.MaterialSurchargeMarginal;
        figures.MaterialSurchargeFull += @returned.MaterialSurchargeFull;
        figures.PlannedMaterialMarginal += plannedPrice * plannedQuantity;
        figures.PlannedMaterialFull += plannedPrice * plannedQuantity;
        figures.PlannedProductionMarginal += plannedPrice * plannedQuantity;
        figures.PlannedProductionFull += plannedPrice * plannedQuantity;
        // The planned value books on the item's or the line's profit center by
        // 'ftstl_profitcenter'.
        if (bomProfitCenter == "M")
        {
            AddProfitCenter(bomLine.ItemProfitCenter,
                    plannedPrice * plannedQuantity, plannedPrice * plannedQuantity,
                    0m, 0m);
        }
        else if (bomProfitCenter == "A")
        {
            AddProfitCenter(profitCenter,
                    plannedPrice * plannedQuantity, plannedPrice * plannedQuantity,
                    0m, 0m);
        }
        // Planned surcharges take the component's percentages: 1000 planned at 5 percent gives 50.
        figures.PlannedMaterialSurchargeMarginal += plannedPrice * plannedQuantity / 100m
                * Pb.Nz(bomLine.MarginalSurcharge, 0m);
        figures.PlannedMaterialSurchargeFull += plannedPrice * plannedQuantity / 100m
                * Pb.Nz(bomLine.FullSurcharge, 0m);
        return @returned;
    }


    /// <summary>
    /// Values a manufactured component at its standard cost ('bkstandardcost'): planned
    /// figures by the planned quantity, actual ones by the received quantity.  "NO" tells
    /// the caller that the component is done; without a standard cost the planned
    /// material valuation applies.
    /// </summary>
    private async Task<(string Valuation, GalsalorFigures Figures)> StandardCostAsync(GalsalorBomLine bomLine,
            int lineNumber, int level, string? profitCenter, GalsalorLine line,
            GalsalorFigures figures, GalsalorFigures @returned, decimal plannedQuantity,
            CancellationToken ct)
    {
        // Read once; an empty setup is kept as 'no' so it is not read again.
        if (standardCalculation == "")
        {
            standardCalculation = data.Mget("bkstandardcost", "");
            if (standardCalculation == "")
            {
                standardCalculation = "no";
            }
        }
        // Without a standard cost setup the planned material valuation applies.
        if (standardCalculation == "no")
        {
            return (plannedMaterialValuation, @returned);
        }

        // Movements are read with valuing off, and the quantity of all of them becomes the actual
        // quantity.
        if (materialAtPlannedCost != "J")
        {
            // The movements are shown but not valued; their quantity counts.
            @returned = await MaterialAsync(bomLine.PositionId, level + 1, bomLine.StockUnit ?? "",
                    bomLine.ItemCode ?? "", lineNumber, MaterialMovements,
                    lineNumber, false,
                    Pb.Nz(bomLine.FullSurcharge, 0m), Pb.Nz(bomLine.MarginalSurcharge, 0m),
                    Pb.Nz(bomLine.MaterialCost, 0m), plannedQuantity, profitCenter, ct);
            @returned.Quantity = @returned.ReceiptQuantity;
        }
        // The item's standard cost under the setup; none means the planned valuation applies after
        // all.
        var standard = await lookups.StandardCostAsync(standardCalculation,
                bomLine.ItemCode ?? "", ct);
        if (standard == null)
        {
            return (plannedMaterialValuation, @returned);
        }

        if (materialAtPlannedCost == "J")
        {
            @returned.Quantity = plannedQuantity;
        }
        // Standard material 3 and labour 2 with planned 10 and actual 8 give planned production 50
        // and actual 40.
        var quantity = @returned.Quantity;
        figures.PlannedMaterialFull += standard.MaterialFull * plannedQuantity;
        figures.PlannedMaterialMarginal += standard.MaterialMarginal * plannedQuantity;
        figures.PlannedLabourFull += standard.LabourFull * plannedQuantity;
        figures.PlannedLabourMarginal += standard.LabourMarginal * plannedQuantity;
        figures.PlannedMaterialSurchargeFull += standard.SurchargeFull * plannedQuantity;
        figures.PlannedMaterialSurchargeMarginal += standard.SurchargeMarginal * plannedQuantity;
        figures.PlannedProductionFull +=
                (standard.MaterialFull + standard.LabourFull) * plannedQuantity;
        figures.PlannedProductionMarginal +=
                (standard.MaterialMarginal + standard.LabourMarginal) * plannedQuantity;
        figures.MaterialFull += standard.MaterialFull * quantity;
        figures.MaterialMarginal += standard.MaterialMarginal * quantity;
        figures.LabourFull += standard.LabourFull * quantity;
        figures.LabourMarginal += standard.LabourMarginal * quantity;
        figures.MaterialSurchargeFull += standard.SurchargeFull * quantity;
        figures.MaterialSurchargeMarginal += standard.SurchargeMarginal * quantity;
        figures.ProductionFull += (standard.MaterialFull + standard.LabourFull) * quantity;
        figures.ProductionMarginal +=
                (standard.MaterialMarginal + standard.LabourMarginal) * quantity;
        // The component line shows the same figures.
        line.MaterialFull = standard.MaterialFull * quantity;
        line.MaterialMarginal = standard.MaterialMarginal * quantity;
        line.LabourFull = standard.LabourFull * quantity;
        line.LabourMarginal = standard.LabourMarginal * quantity;
        line.ProductionFull = (standard.MaterialFull + standard.LabourFull) * quantity;
        line.ProductionMarginal =
                (standard.MaterialMarginal + standard.LabourMarginal) * quantity;
        line.Quantity = quantity;
        line.PlannedQuantity = plannedQuantity;
        line.PlannedMaterialFull = standard.MaterialFull * plannedQuantity;
        line.PlannedMaterialMarginal = standard.MaterialMarginal * plannedQuantity;
        line.PlannedLabourFull = standard.LabourFull * plannedQuantity;
        line.PlannedLabourMarginal = standard.LabourMarginal * plannedQuantity;
        line.PlannedProductionFull =
                (standard.MaterialFull + standard.LabourFull) * plannedQuantity;
        line.PlannedProductionMarginal =
                (standard.MaterialMarginal + standard.LabourMarginal) * plannedQuantity;
        // 'NO' stops BomMaterialAsync from valuing the component again.
        return ("NO", @returned);
    }

    /// <summary>
    /// Finds the planned unit price of a component for a valuation code.
    /// </summary>
    private async Task<decimal> PlannedMaterialPriceAsync(string plannedValuation,
            GalsalorBomLine bomLine, int lineNumber, decimal plannedQuantity, CancellationToken ct)
    {
        var itemCode = bomLine.ItemCode ?? "";
        switch (plannedValuation)
        {
            // 'W': the last goods receipt price, else the last purchase price.
            case "W":
                return await lookups.LastGoodsReceiptPriceAsync(itemCode, ct)
                        ?? await lookups.LastPurchasePriceAsync(itemCode, ct);
            // 'B': the last issue of this component on this work order line; none or 0 gives 0.
            case "B":
                var issued = await lookups.LastIssuePriceAsync(itemCode, parameters.DocEntry,
                        lineNumber, bomLine.PositionId, ct);
                return issued is null or 0m ? 0m : issued.Value;
            // 'V' and empty use the component's material cost.
            case "V":
            case "":
                return Pb.Nz(bomLine.MaterialCost, 0m);
            // Any other code is looked up as a price for the planned quantity in the component's
            // warehouse.
            default:
                return await lookups.PriceAsync(plannedMaterialValuation, itemCode,
                        plannedQuantity, bomLine.WhsCode ?? "", ct);
        }
    }

    /// <summary>
    /// Adds a component's display line with its picture and texts and zero actual columns, so a
    /// component without movements shows 0.
    /// </summary>
    private GalsalorLine AddBomLine(GalsalorBomLine bomLine, int level, int lineNumber)
    {
        var line = AddLine(GalsalorLineKind.Item, level, lineNumber, bomLine.PositionId);
        // Colour 0 means none.
        line.Color = bomLine.ColorId == 0 ? null : bomLine.ColorId;
        line.DrawingNumber = bomLine.DrawingNumber;
        // A component made by a subassembly line shows that line's number as position text.
        var subassembly = bomLine.SubassemblyLine.HasValue
                && bomLine.ProcurementMethod == "M";
        line.Bitmap = string.IsNullOrWhiteSpace(bomLine.Bitmap)
                ? subassembly ? "item_assembly" : "item_bom" : bomLine.Bitmap;
        line.PositionText = subassembly
                ? bomLine.SubassemblyLine!.Value.ToString(CultureInfo.InvariantCulture)
                : bomLine.PositionText;
        line.Description = FirstLine(bomLine.Description);
        line.Unit = bomLine.StockUnit;
        line.ItemCode = bomLine.ItemCode;
        line.ProcurementMethod = bomLine.ProcurementMethod;
        line.MaterialFull = line.MaterialMarginal = line.LabourFull = line.LabourMarginal
                = line.ProductionFull = line.ProductionMarginal = 0m;
        line.Minutes = 0m;
        return line;
    }

    /// <summary>
    /// A rounding setting as a whole number; 0 when it is not a number.
    /// </summary>
    private static decimal? RoundSetting(string? value)
    {
        // Null stays null, '2.7' gives 2, '-2.7' gives -2, and text that is not a number gives 0.
        return value == null ? null
                : decimal.TryParse(value.Trim(), NumberStyles.Number,
                        CultureInfo.InvariantCulture, out var number)
                ? Math.Truncate(number) : 0m;
    }


    /// <summary>
    /// The material movements of a component (movement type 0) or of a subassembly's
    /// receipt (movement type 1), shown as lines and summed.
    /// </summary>
    private async Task<GalsalorFigures> MaterialAsync(int positionId, int level, string stockUnit,
            string itemCode, int lineNumber, int movementType, int originalLineNumber,
            bool value, decimal fullSurcharge, decimal marginalSurcharge, decimal precalculationPrice,
            decimal plannedQuantity, string? profitCenter, CancellationToken ct)
    {
        // Sums start at 0; a display line is added per movement.
        var figures = new GalsalorFigures();
        itemCode = itemCode.Trim();
        var surchargeFull = 0m;
        var surchargeMarginal = 0m;
        var movementProfitCenter = "";
        // All movements booked on this line and position id.
        foreach (var movement in data.Movements.Where(
                m => m.LineNumber == lineNumber && m.PositionId == positionId))
        {
            var movedItem = movement.ItemCode ?? "";
            bool sameItem;
            // Another item than the component takes its item group's surcharges and profit center;
            // the values stay for later movements when no group is found.
            if (movedItem != itemCode)
            {
                sameItem = false;
                var schema = await lookups.ItemGroupSurchargeAsync(movedItem, ct);
                if (schema != null)
                {
                    surchargeFull = schema.Value.Item1 ?? 0m;
                    surchargeMarginal = schema.Value.Item2 ?? 0m;
                    movementProfitCenter = schema.Value.Item3;
                }
                // Another item carries the profit center of its item group.
                movement.ProfitCenter = movementProfitCenter;
            }
            else
            {
                // The component's own item uses the component's surcharges.
                sameItem = true;
                surchargeFull = fullSurcharge;
                surchargeMarginal = marginalSurcharge;
            }

            // Valuation 'V' prices at the material cost, codes other than 'B' by price lookup; 'B'
            // keeps the movement's booked value except for FIFO movements.
            if (valuation == "V")
            {
                // Valued at the component's material cost.
                movement.Price = precalculationPrice;
                movement.Total = movement.Quantity * precalculationPrice;
            }
            else if (valuation != "B")
            {
                var price = await lookups.PriceAsync(valuation, movedItem,
                        Pb.Nz(movement.Quantity, 0m), null, ct);
                movement.Total = movement.Quantity * price;
                movement.Price = price;
            }
            else if (movement.EvalSystem == "F")
            {
                // FIFO: the value of the transaction's inventory layers.
                var layerValue = await lookups.LayerValueAsync(
                        movement.TransType, movement.DocEntry, movement.LineNum, ct);
                // A layer value of 90 for 3 pieces gives a price of 30; a quantity of 0 shows the
                // layer value as price.
                movement.Total = layerValue;
                movement.Price = Pb.Nz(movement.Quantity, 0m) == 0m ? layerValue
                        : layerValue / movement.Quantity;
            }
            // Movement type 0 or -1 is a component, 1 the line's receipt.
            var component = movementType == MaterialMovements || movementType == -1;
            // Receipts count negative on a component, issues negative on a receipt.
            decimal quantity;
            // Receipts reduce a component and issues reduce a receipt: a component issue of 5
            // worth 50 gives +5 and +50, a return of 2 worth 20 gives -2 and -20.
            if (movement.Type == "r")
            {
                quantity = component
                        ? -Pb.Nz(movement.Quantity, 0m) : Pb.Nz(movement.Quantity, 0m);
                if (component)
                {
                    movement.Total = -movement.Total;
                }
            }
            else
            {
                quantity = component
                        ? Pb.Nz(movement.Quantity, 0m) : -Pb.Nz(movement.Quantity, 0m);
                if (!component)
                {
                    movement.Total = -movement.Total;
                }
            }
            // With subassembly valuation the receipt value is turned around once more, so a
            // receipt of 10 worth 100 counts -100.
            if (movementType == AssemblyMovements && assemblyValuation == "J")
            {
                movement.Total = -movement.Total;
            }
            // The line sits on the original line number and uses the movement's document entry as
            // its position id.
            var shown = AddLine(GalsalorLineKind.Movement, level, originalLineNumber, movement.DocEntry);
            shown.ItemCode = movement.ItemCode;
            shown.Description = FirstLine(movement.Description);
            shown.Unit = stockUnit;
            shown.Bitmap = movement.Type == "r" ? "item_receipt" : "item_issue";
            shown.Quantity = quantity;
            var total = Pb.Nz(movement.Total, 0m);
            // Component movements, and receipts while subassemblies are valued, show their cost.
            if (component || assemblyValuation == "J")
            {
                shown.CostMarginal = movement.Price;
                shown.CostFull = movement.Price;
                // Unvalued movements still show their price and count their quantity.
                if (value)
                {
                    shown.MaterialMarginal = movement.Total;
                    shown.MaterialFull = movement.Total;
                    shown.ProductionMarginal = movement.Total;
                    shown.ProductionFull = movement.Total;
                    figures.ProductionFull += total;
                    figures.ProductionMarginal += total;
                    figures.MaterialFull += total;
                    figures.MaterialMarginal += total;
                    figures.MaterialSurchargeFull += total / 100m * surchargeFull;
                    figures.MaterialSurchargeMarginal += total / 100m * surchargeMarginal;
                    if (bomProfitCenter == "M")
                    {
                        AddProfitCenter(movement.ProfitCenter, 0m, 0m, total, total);
                    }
                    else if (bomProfitCenter == "A")
                    {
                        AddProfitCenter(profitCenter, 0m, 0m, total, total);
                    }
                }
            }
            // Only the component's own item counts towards its quantity; the receipt quantity
            // counts every movement.
            if (sameItem)
            {
                figures.Quantity += quantity;
            }
            figures.ReceiptQuantity += quantity;
        }

        return figures;
    }


    /// <summary>The journal sums of a position: per account, per schema sort, and the work in progress total.</summary>
    internal sealed record GalsalorJournal(
            List<GalsalorAccount> Accounts, List<GalsalorAccount> Additional, decimal Accumulated);

    /// <summary>The planned times and costs of one operation.</summary>
    private sealed record OperationPlan(
            GalsalorLine Line, bool External, decimal PlannedTime, decimal ShownTime,
            decimal ProductionMinutes, decimal SetupMinutes, decimal WaitMinutes,
            decimal SecondaryMinutes, decimal ExternalPrice, decimal ExternalCost, decimal Rate,
            decimal ProductionMarginal, decimal ProductionFull,
            decimal SetupMarginal, decimal SetupFull,
            decimal WaitMarginal, decimal WaitFull,
            decimal SecondaryMarginal, decimal SecondaryFull,
            decimal PersonnelMarginal, decimal PersonnelFull,
            decimal TotalMarginal, decimal TotalFull,
            decimal MarginalPerMinute, decimal FullPerMinute, int CostExtended);
}
