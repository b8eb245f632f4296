/*
 * Builds the rows of a precalculation by walking an item's bill of materials and routing from the
 * database into the shared row buffer adw. CreateAsync must run first: it loads seven setup
 * values, rejects configured calculations and reads the company's default weight unit.
 * InsertRootAsync fills the top row from the header. BuildNewAsync or InsertItemAsync then recurse
 * level by level, with InsertItemAsync adding each material through InsertPositionAsync and each
 * routing operation, plus its tools, through ToolsAsync and ToolAsync. Material rows are priced by
 * ValuateAsync, and row numbers returned by each insert are threaded through the calls so that
 * later rows land after earlier ones.
 */
using System.Globalization;
using BeasBusiness.Data;
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Models.UnitOfMeasure;
using BeasBusiness.Others.Shared.Sap;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Others.Precalculation.Engine;

/// <summary>
/// The bill-of-materials and routing explosion of <c>f_calc_snippet</c>: the root line,
/// <c>f_calc_insert_bom_route</c> (also used for a modified position), <c>f_calc_insert_bom_item</c>,
/// <c>f_calc_insert_bom_pos</c> and <c>f_calc_insert_bom_tool</c>.
/// </summary>
internal sealed class PkExplosion
{
    /// <summary>The deepest explosion level.</summary>
    private const int MaxLevels = 20;

    /// <summary>The line colour of a live line (<c>p_Color.GREEN</c>).</summary>
    private const long Green = 32768L;

    private readonly BeasBusiness.Data.BeasDbContext db;
    /// <summary>
    /// Runs every statement of the explosion; the constructor builds it on the same context that is
    /// passed in.
    /// </summary>
    private readonly PkSql sql;
    /// <summary>
    /// Prices material rows in ValuateAsync and supplies the currency rate for external-operation
    /// prices in the routing loop.
    /// </summary>
    private readonly PkValuation valuation;
    private readonly IUnitsOfMeasureRepository unitsOfMeasure;
    /// <summary>
    /// The calculation being built; it supplies the root values, OneLevel, ConfigurationId and the
    /// Id written into each valuation line.
    /// </summary>
    private readonly PrecalculationDB header;
    /// <summary>
    /// The row buffer shared with the caller and exposed through Rows; every insert and Set in this
    /// class writes into it, and the row numbers passed between methods index it.
    /// </summary>
    private readonly PkBuffer adw;
    /// <summary>
    /// Setting values fetched once in CreateAsync and read through Mget.
    /// </summary>
    private readonly IReadOnlyDictionary<string, string> setup;
    /// <summary>
    /// True only when modul_caft is exactly "J"; then BOM and routing rows carrying CAFT info or
    /// scripts stop the explosion.
    /// </summary>
    private readonly bool caftModule;
    /// <summary>
    /// True when header.OneLevel is 1; below level one it limits expansion to phantom positions and
    /// skips routings.
    /// </summary>
    private readonly bool oneLevel;
    /// <summary>
    /// Chooses the density source in InsertPositionAsync: U_spezgew when true, the BEAS_WST density
    /// otherwise.
    /// </summary>
    private readonly bool specificGravity;
    /// <summary>
    /// When true, an item that appears as father in ITT1 aborts InsertItemAsync once its own BOM
    /// level has been inserted.
    /// </summary>
    private readonly bool itt1;
    /// <summary>
    /// Default st_menge_je for a material row, at least 1; see the constructor.
    /// </summary>
    private readonly long stlQuantityPer;
    /// <summary>
    /// Default ag_menge_je for a routing operation whose menge_je is null, at least 1.
    /// </summary>
    private readonly long aplQuantityPer;
    /// <summary>
    /// Default ag_menge_zeitje for a routing operation whose menge_zeitje is zero, at least 1.
    /// </summary>
    private readonly long aplTimePer;
    /// <summary>
    /// Conversion factor of the company's default weight unit. It stays 1 unless CreateAsync reads
    /// a positive value, and it is used for items without a weight unit of their own.
    /// </summary>
    private decimal weightFactor = 1m;
    /// <summary>
    /// Display name of the default weight unit, set in CreateAsync; it is null when the company has
    /// no matching OWGT row.
    /// </summary>
    private string weightUnit;

    /// <summary>
    /// Item master query for InsertPositionAsync, where {0} is the item code. The LEFT OUTER JOINs
    /// keep the item even without a material group, BEAS_WST entry or weight unit, and leave those
    /// columns null. Later lookups read the columns by lowercase name.
    /// </summary>
    private const string ItemSql = "SELECT \"OITM\".\"ItemCode\", \"OITM\".\"ItemName\", \"OITM\".\"OrdrMulti\", \"OITM\".\"CardCode\", \"OITM\".\"U_match\", \"OITM\".\"U_znr\", \"OITM\".\"InvntryUom\", \"OITM\".\"U_me_verbr\", \"OITM\".\"U_losgr\", \"OITM\".\"U_aussch\", \"OITM\".\"U_wst_id\", \"OITM\".\"U_gruppe\", \"OITM\".\"Phantom\", \"OITM\".\"U_dispo\", \"OITM\".\"PrcrmntMtd\", \"OITM\".\"U_verfb\", \"OITM\".\"BLength1\", \"OITM\".\"BWidth1\", \"OITM\".\"BHeight1\", \"OITM\".\"BWeight1\", \"OITM\".\"FirmCode\", \"OITM\".\"SWW\", \"OITM\".\"U_text_d\", \"OITM\".\"U_text_eng\", \"OITM\".\"U_sa\", \"OITM\".\"UserText\", \"OITM\".\"U_spezgew\", \"OITM\".\"DfltWH\", \"OITM\".\"U_brgew\", \"OITM\".\"BWght1Unit\", \"OITM\".\"U_din\", \"OITM\".\"U_uland\", \"BEAS_MATGRP\".\"GEKOZUSCHLAGGK\", \"BEAS_MATGRP\".\"GEKOZUSCHLAGVK\", \"BEAS_WST\".\"DICHTE\", \"OWGT\".\"UnitDisply\", \"OWGT\".\"WightInMG\", \"OITM\".\"UgpEntry\", \"OITM\".\"U_beas_prlotsizeU\", \"OITM\".\"validFor\", \"OITM\".\"validFrom\", \"OITM\".\"validTo\", \"OITM\".\"frozenFor\", \"OITM\".\"frozenFrom\", \"OITM\".\"frozenTo\" FROM \"OITM\" LEFT OUTER JOIN \"BEAS_MATGRP\" ON \"BEAS_MATGRP\".\"GRUPPE\" = \"OITM\".\"U_gruppe\" LEFT OUTER JOIN \"BEAS_WST\" ON \"BEAS_WST\".\"WST_ID\" = \"OITM\".\"U_wst_id\" LEFT OUTER JOIN \"OWGT\" ON \"OWGT\".\"UnitCode\" = \"OITM\".\"BWght1Unit\" WHERE \"OITM\".\"ItemCode\" = {0}";

    /// <summary>
    /// Private, so callers go through CreateAsync, which also fills weightUnit and weightFactor.
    /// </summary>
    private PkExplosion(BeasBusiness.Data.BeasDbContext db, PkValuation valuation, IUnitsOfMeasureRepository unitsOfMeasure,
        PrecalculationDB header, PkBuffer rows, IReadOnlyDictionary<string, string> setup)
    {
        this.db = db;
        sql = new PkSql(db);
        this.valuation = valuation;
        this.unitsOfMeasure = unitsOfMeasure;
        this.header = header;
        adw = rows;
        this.setup = setup;
        // These flags compare exactly with "J", so "j" or "Y" leaves them off. Only
        // artikel_spezgew is upper-cased and checked by prefix, so "ja" also switches it on.
        caftModule = Mget("modul_caft", "N") == "J";
        itt1 = Mget("itt1aktiv", "N") == "J";
        specificGravity = Mget("artikel_spezgew", "N").ToUpperInvariant().StartsWith('J');
        oneLevel = header.OneLevel.GetValueOrDefault() == 1;
        // Long turns a blank or unparsable setting into 0, so an unset st_stl_je gives
        // stlQuantityPer 1, and "2.5" truncates to 2.
        var settingQuantity = Long(Mget("st_stl_je", ""));
        stlQuantityPer = settingQuantity > 0 ? settingQuantity : 1;
        // Math.Max keeps both routing defaults at 1 or more; a setting of -3 or 0 becomes 1.
        aplQuantityPer = Math.Max(1, Long(Mget("st_apl_je", "")));
        aplTimePer = Math.Max(1, Long(Mget("st_apl_zeit", "")));
    }

    /// <summary>
    /// Builds the explosion; <paramref name="explode"/> is false for a calculation whose lines are
    /// already there (<c>TraeEinzelpos</c>), which only needs the valuation settings.
    /// </summary>
    public static async Task<PkExplosion> CreateAsync(BeasBusiness.Data.BeasDbContext db, ISystemSettingsRepository settings,
        IUnitsOfMeasureRepository unitsOfMeasure, PrecalculationDB header, PkBuffer rows,
        CancellationToken ct = default, bool explode = true, ISapItemPriceService? itemPrices = null)
    {
        // Reads in one call every setup key this class uses; kalk_stlbewertung is read later, by
        // BuildNewAsync.
        var setupValues = await settings.GetMapAsync(new[]
        {
            "modul_caft", "itt1aktiv", "artikel_spezgew", "st_stl_je", "st_apl_je", "st_apl_zeit", "kalk_stlbewertung"
        });
        // PkValuation gets the same context and the optional itemPrices service; it prices
        // material rows in ValuateAsync.
        var explosion = new PkExplosion(db, new PkValuation(db, settings, itemPrices), unitsOfMeasure, header, rows, setupValues);
        // Only a real explosion rejects a configured header. With explode false the same header is
        // accepted, because only the valuation settings are needed.
        if (explode && header.ConfigurationId > 0)
        {
            throw new PkUnsupportedException("the calculation is configured (product configurator)");
        }

        // f_calc_exec_start: m_kgew := DEFWEIGHTU.UnitDisply, m_kgew_umr := DEFWEIGHTU.WeightInMG
        var weight = await explosion.sql.FirstAsync(
            "SELECT \"OWGT\".\"UnitDisply\", \"OWGT\".\"WightInMG\" FROM \"OWGT\" INNER JOIN \"OADM\" ON \"OADM\".\"DefWeightU\" = \"OWGT\".\"UnitCode\"", ct);
        // With no matching OWGT row, weight is null, so weightUnit becomes null and the factor
        // falls back on the next lines.
        explosion.weightUnit = PkSql.Str(weight?[0]);
        var factor = PkSql.Dec(weight?[1]);
        // A missing, zero or negative conversion gives 1, so st_gewicht_umr is not written as zero
        // from this default.
        explosion.weightFactor = factor is > 0 ? factor.Value : 1m;
        return explosion;
    }

    /// <summary>The rows built so far.</summary>
    public PkBuffer Rows => adw;

    // ------------------------------------------------------------------
    // f_calc_exec_run: the root line
    // ------------------------------------------------------------------

    public async Task InsertRootAsync(CancellationToken ct = default)
    {
        // The root row is marked with kind RootLine (100) instead of the material kind 50 that
        // InsertPositionAsync writes.
        const int root = RootLine;
        var as_itemcode = header.ItemCode?.Trim() ?? "";
        // Inserts at position 0, which the other methods use for a row past the end, and keeps the
        // row number that InsertRow returns.
        var ll_row = adw.InsertRow(0);
        // A negative row tells InsertPositionAsync to fill the existing row -al_row instead of
        // inserting a new one. Quantity 1, level 1 and price 0 are passed, and the valuation
        // inside runs only when this row number is above 1.
        await InsertPositionAsync(as_itemcode, 1m, -ll_row, 1, 0m, ct);
        var r = adw[ll_row];
        // Everything set from here on overwrites what InsertPositionAsync wrote, so the order
        // matters: the header's description, scrap and waste values win over the item master's.
        r.Set("bmpname", "SPRDSHT.png");
        r.Set("bez", header.Description);
        r.Set("st_itemcode", as_itemcode);
        r.Set("s_open", 0m);
        r.Set("child", 1m);
        r.Set("siblings", 1m);
        r.Set("s_level", 1m);
        r.Set("art", root);
        r.Set("st_menge_lager", 1m);
        r.Set("st_ausschproz", header.ScrapPercent);
        r.Set("menge1", header.Waste1);
        r.Set("menge2", header.Waste2);
        r.Set("menge3", header.Waste3);
        r.Set("menge4", header.Waste4);
        r.Set("version", header.Version ?? "");
        r.Set("bomstlitemcode", header.BomItemCode ?? "");
        r.Set("bomroutingplan", header.RoutingId ?? "");
    }

    // ------------------------------------------------------------------
    // f_calc_insert_bom_route: the bill of materials and the routing for a modified position
    // ------------------------------------------------------------------

    public async Task BuildNewAsync(string itemCode, string? version, string? stlItemCode, string? routingId, CancellationToken ct = default)
    {
        const int newline = 1;
        // Reads only the procurement method; a missing item gives an empty string, which counts as
        // not "M".
        var procurementRow = await sql.FirstAsync("SELECT \"PrcrmntMtd\" FROM \"OITM\" WHERE \"ItemCode\" = {0}", ct, itemCode);
        var procurement = PkSql.Str(procurementRow?[0]) ?? "";
        var stlValuation = Mget("kalk_stlbewertung", "");
        // Explodes the BOM and routing unless kalk_stlbewertung is "J" for a non-"M" item, in
        // which case one valued position replaces the explosion. For example, setting "J" with
        // procurement "M" still explodes.
        if (stlValuation != "J" || procurement == "M")
        {
            // Price code -3 inserts no row for the item itself but expands both its BOM and its
            // routing. It starts at row 2, level 2, which InsertItemAsync steps back to row 1,
            // level 1, so the children land at level 2.
            await InsertItemAsync(2, 2, itemCode, version, newline, -3m, "", stlItemCode, routingId, ct);
        }
        else
        {
            // Inserts the item as one material at row 2, level 2, with price 0;
            // InsertPositionAsync values it once already.
            await InsertPositionAsync(itemCode, newline, 2, 2, 0m, ct);
            // Sets the per-quantity to the newline constant 1 before the row is valued a second
            // time.
            adw[2].Set("st_menge_je", newline);
            await ValuateAsync(adw[2].Str("st_itemcode"), 2, ct);
        }

        // f_calc_insert_bom_position
        if (stlValuation != "J" && procurement != "M")
        {
            var bomCount = PkSql.Dec((await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_STL\" WHERE \"ItemCode\" = {0}", ct, stlItemCode ?? ""))?[0]);
            var routeingCount = PkSql.Dec((await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_APL\" WHERE \"ItemCode\" = {0}", ct, routingId ?? ""))?[0]);
            if (bomCount == 0 && routeingCount == 0)
            {
                // Since the explosion found nothing to add, a plain valued position is inserted at
                // row 2.
                await InsertPositionAsync(itemCode, newline, 2, 2, 0m, ct);
                adw[2].Set("st_menge_je", newline);
                await ValuateAsync(adw[2].Str("st_itemcode"), 2, ct);
            }
        }
    }

    // ------------------------------------------------------------------
    // f_calc_insert_bom_item: one level of the bill of materials and the routings of its materials
    // ------------------------------------------------------------------

    public async Task<long> InsertItemAsync(long al_row, long ai_stufe, string as_art_id, string as_version, decimal? ac_menge, decimal ac_preis,
        string? as_fromitem, string? as_stlitemcode, string? as_routingid, CancellationToken ct = default)
    {
        // Operation rows get kind 52, a level one below the item, and aktiv calc (1). The returned
        // row number is where the calling BOM loop continues.
        const int operation = 52;
        const int calc = 1;
        const long green = Green;
        // Depth guard: a level above 20 returns al_row unchanged and inserts nothing, so even a
        // BOM that cycles back to its parents ends after twenty levels.
        if (ai_stufe > MaxLevels)
        {
            return al_row; // MAXSTUFE exit
        }
        as_stlitemcode ??= "";
        if (as_stlitemcode == "") // m_calctype == 0: the calculation of the version
        {
            as_stlitemcode = as_art_id;
            as_routingid = as_art_id;
        }

        var lb_in_stl = ac_preis == -1m; // b_in_stl: position is included, but not priced from SAP
        // Price codes: zero or above inserts the item with that price, and -5 inserts it with
        // price 0. Every other negative code inserts nothing and works on rows already there.
        if (ac_preis >= 0m)
        {
            await InsertPositionAsync(as_art_id, ac_menge, al_row, ai_stufe, ac_preis, ct);
        }
        else if (ac_preis == -5m)
        {
            await InsertPositionAsync(as_art_id, ac_menge, al_row, ai_stufe, 0m, ct);
        }

        var ll_row = al_row;
        // The version is written to al_row only when it is an existing row between 1 and RowCount;
        // 0 or a row past the end is skipped.
        if (ll_row is >= 1 && ll_row <= adw.RowCount)
        {
            adw[ll_row].Set("version", as_version);
        }
        // With no new row, the item is taken to sit one row above; stepping the row and level back
        // puts its children under that row. For example, row 5 at level 3 becomes row 4 at level
        // 2, and the children go in at level 3.
        if (ac_preis < 0m && ll_row > 1)
        {
            ll_row--;
            ai_stufe--;
        }

        // BOM expansion runs for a price of zero or above and for codes -1, -3 and -4; code -2 and
        // the other negative codes skip it.
        if (ac_preis >= 0m || ac_preis == -1m || ac_preis == -3m || ac_preis == -4m)
        {
            // With OneLevel set, items at level 2 or deeper are not expanded unless their st_dispo
            // matches "S", which InsertPositionAsync writes for phantom items.
            if (ai_stufe >= 2 && oneLevel && !Pb.Eq(adw[ll_row].Str("st_dispo"), "S"))
            {
                // only the level-one BOM was wanted and this position is not a phantom
            }
            else
            {
                as_art_id = as_art_id.Trim();
                // Clamps the level so that stepping back from level 1 still puts the children at
                // level 2; for example, level 1 stepped back to 0 becomes 1 again.
                if (ai_stufe < 1)
                {
                    ai_stufe = 1;
                }
                if (as_art_id != "")
                {
                    // No BOM is read when the BOM code is blank or the item equals its parent
                    // as_fromitem, which stops an item listed in its own BOM from recursing.
                    var bom = as_stlitemcode != "" && as_art_id != as_fromitem ? await BomAsync(as_stlitemcode, ct) : [];
                    // Moves to the row under the item. Each child insert starts there, and the
                    // recursive call returns the row where the next child goes.
                    ll_row++;
                    foreach (var item in bom)
                    {
                        // The version filter applies only when a version is given, and comparison
                        // is ordinal. For version "B", a row valid from "A" to "C" stays, a row
                        // from "C" is dropped, and an empty versionto has no upper limit.
                        if (as_version != "")
                        {
                            var versionFrom = Text(item, "versionfrom") ?? "";
                            var versionTo = Text(item, "versionto") ?? "";
                            if (string.CompareOrdinal(versionFrom, as_version) > 0 || (string.CompareOrdinal(versionTo, as_version) < 0 && versionTo != ""))
                            {
                                continue;
                            }
                            // A non-blank version area must contain the version in single quotes,
                            // so area "'A','B'" keeps version B while "AB" drops it.
                            var area = Text(item, "versionarea") ?? "";
                            if (area.Trim() != "" && !area.Contains("'" + as_version + "'", StringComparison.Ordinal))
                            {
                                continue;
                            }
                        }
                        // With the CAFT module on, any BOM row carrying CAFT info or scripts stops
                        // the whole explosion.
                        if (caftModule && ((Text(item, "caftinfo") ?? "").Trim() != "" || (Text(item, "scripts") ?? "") != ""))
                        {
                            throw new PkUnsupportedException($"the bill of materials of {as_art_id} runs scripts or formulas");
                        }

                        // A non-zero input quantity replaces the consumption quantity. When the
                        // check finds no usable factor, 1 is stored, so an input quantity of 6
                        // with factor 0 gives 6.
                        if (Pb.Nz(Dec(item, "input_qty"), 0m) != 0m)
                        {
                            if (Pb.Nz(Dec(item, "input_factor"), 0m) == 0m)
                            {
                                item["input_factor"] = 1m;
                            }
                            item["menge_verbrauch"] = Dec(item, "input_qty") / Dec(item, "input_factor"); // decimal
                        }
                        // A negative price code is reset to 0 once the item has BOM rows to
                        // process; the children themselves are passed price 0 below.
                        if (ac_preis < 0m)
                        {
                            ac_preis = 0m;
                        }
                        // art1_id is the child item code. A child equal to its parent gets
                        // bomitems 0 here, and its row is marked "K" in st_ke and st_dispo below.
                        var child = Text(item, "art1_id") ?? "";
                        if (string.Equals(as_art_id.Trim(), child.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            item["bomitems"] = 0m; // root position
                        }
                        // Remembers the child's own row before recursing, because the recursive
                        // call moves ll_row past the child's sub-rows; row 0 is mapped to
                        // RowCount+1, the number after the current last row.
                        var ll_orgrow = ll_row == 0 ? adw.RowCount + 1 : ll_row;
                        // The child's routing comes from ROUTINGID2 of the BOM query. A blank
                        // routing falls back to the child item code, and so does a blank BOM code.
                        item["routingid"] = item.GetValueOrDefault("routingid2");
                        if ((Text(item, "routingid") ?? "") == "")
                        {
                            item["routingid"] = child;
                        }
                        if ((Text(item, "stlitemcode") ?? "") == "")
                        {
                            item["stlitemcode"] = child;
                        }
                        // Recurses one level down with price 0, so the child is inserted, valued
                        // and then expanded in turn; as_art_id is passed as the parent for the
                        // self-reference check.
                        ll_row = await InsertItemAsync(ll_row, ai_stufe + 1, child, Text(item, "version") ?? "", Dec(item, "menge_lager"), 0m,
                            as_art_id, Text(item, "stlitemcode"), Text(item, "routingid"), ct);
                        // A returned row of 0 or less leaves the child's BOM fields unset.
                        if (ll_row > 0)
                        {
                            // The fields below copy the BOM row onto the child's row after
                            // recursion, overwriting the item-master values that
                            // InsertPositionAsync wrote.
                            var current = adw[ll_orgrow];
                            if (string.Equals(as_art_id.Trim(), child.Trim(), StringComparison.OrdinalIgnoreCase))
                            {
                                current.Set("st_ke", "K");
                                current.Set("st_dispo", "K");
                            }
                            current.Set("st_menge_verbrauch", Dec(item, "menge_verbrauch"));
                            if (Pb.Nz(Dec(item, "input_qty"), 0m) != 0m)
                            {
                                // With an input quantity, consumption is stored as input quantity
                                // divided by factor. For example, 10 with factor 4 gives 2.5.
                                current.Set("st_menge_verbrauch", Dec(item, "input_qty") / Dec(item, "input_factor")); // decimal
                                current.Set("input_qty", Dec(item, "input_qty"));
                                current.Set("input_unit", Left(Text(item, "input_unit"), MaxLevels));
                                current.Set("input_factor", Dec(item, "input_factor"));
                            }
                            else
                            {
                                // Without an input quantity, the consumption quantity also serves
                                // as the input quantity.
                                current.Set("st_menge_verbrauch", Dec(item, "menge_verbrauch"));
                                current.Set("input_qty", Dec(item, "menge_verbrauch"));
                            }
                            current.Set("pos_o", Dec(item, "pos_id"));
                            current.Set("st_abm1", Dec(item, "abm1"));
                            current.Set("pos_text", Text(item, "pos_text"));
                            current.Set("st_abm2", Dec(item, "abm2"));
                            current.Set("st_abm3", Dec(item, "abm3"));
                            // The warehouse comes from the BOM row, or else from the child's
                            // default warehouse in OITM.
                            current.Set("whscode", (Text(item, "whscode") ?? "") != "" ? Text(item, "whscode") : Text(item, "oitm_dfltwh"));
                            current.Set("bincode", Text(item, "bincode"));
                            current.Set("bomstlitemcode", Text(item, "stlitemcode"));
                            current.Set("bomroutingplan", Text(item, "routingid"));
                            current.Set("shortvariant", Text(item, "shortvariant"));
                            current.Set("st_menge_lager", Dec(item, "menge_lager"));
                            current.Set("st_scrappercent", Dec(item, "scrappercent"));
                            current.SetValue("st_dontbookscrap", item.GetValueOrDefault("dontbookscrap"));
                            // A null per-quantity on the BOM row falls back to the st_stl_je
                            // setting held in stlQuantityPer.
                            current.Set("st_menge_je", Dec(item, "menge_je") ?? stlQuantityPer);
                            current.Set("shortvariantdef", Text(item, "shortvariantdef") ?? "");
                            // When the BOM row leaves them null, round_type defaults to -1 and
                            // round_dec to 0.
                            current.Set("round_type", Dec(item, "round_type") ?? -1m);
                            current.Set("round_dec", Dec(item, "round_dec") ?? 0m);
                            current.Set("ag_tl", Dec(item, "pos_id"));
                            current.Set("version", Text(item, "version") ?? "");
                            current.Set("agtyp", Left(Text(item, "itemcode"), MaxLevels));
                            // Validity dates are copied only when they fall after 1 January 2000;
                            // earlier or missing dates leave the row's values as they were.
                            if (After2000(item.GetValueOrDefault("gueltig_von")))
                            {
                                current.SetValue("gueltig_von", item["gueltig_von"]);
                            }
                            if (After2000(item.GetValueOrDefault("gueltig_bis")))
                            {
                                current.SetValue("gueltig_bis", item["gueltig_bis"]);
                            }
                            current.Set("bez", Text(item, "itemname"));
                            current.Set("st_znr", Text(item, "znr"));
                            current.Set("st_info", Text(item, "info"));
                            current.Set("info", Text(item, "usertext"));
                            // BOM columns udf1 to udf15 map to the row fields udf_1 to udf_4 and
                            // udf5 to udf15, so udf3 goes to udf_3 but udf7 goes to udf7.
                            for (var i = 1; i <= 15; i++)
                            {
                                current.SetValue(i <= 4 ? $"udf_{i}" : $"udf{i}", item.GetValueOrDefault($"udf{i}"));
                            }
                            current.Set("bitmapname", Text(item, "bitmapname"));
                            current.SetValue("colorid", item.GetValueOrDefault("colorid"));
                            current.Set("ausschuss", Dec(item, "ausschuss"));
                            // A linked routing position above 0 is stored as a whole-number string
                            // in ag_ag_id (20 gives "20"), together with that position's text from
                            // the BOM query's join.
                            if (Pb.Nz(Dec(item, "aplanpos_id"), 0m) > 0m)
                            {
                                current.Set("ag_ag_id", Pb.ToLong(Dec(item, "aplanpos_id")).Value.ToString(CultureInfo.InvariantCulture));
                                current.Set("qs_id", Text(item, "apl_pos_text"));
                            }
                            // Only an explicit "N" deactivates the child; any other value keeps
                            // the aktiv that InsertPositionAsync set.
                            if (Text(item, "aktiv") == "N")
                            {
                                current.Set("aktiv", 0m);
                            }
                            // Values the row again now that quantity, warehouse and the other BOM
                            // fields are on it, because ValuateAsync reads its inputs from the
                            // row.
                            await ValuateAsync(child, ll_orgrow, ct);
                        }
                    }
                    // Steps back to the last used row, so the routing loop below, which increments
                    // before each insert, places operations right after the BOM rows.
                    ll_row--;

                    // the materials must not be expanded to their bill of materials from SAP (ITT1)
                    if (itt1 && Pb.Nz(PkSql.Dec((await sql.FirstAsync("SELECT COUNT(*) FROM \"ITT1\" WHERE \"Father\" = {0}", ct, as_art_id))?[0]), 0m) > 0m)
                    {
                        throw new PkUnsupportedException($"the bill of materials of {as_art_id} comes from SAP (ITT1)");
                    }
                }
            }
        }

        // the routing of the article, unless the position was supplied by the routing plan
        if (!lb_in_stl && (ac_preis >= 0m || ac_preis == -2m || ac_preis == -3m || ac_preis == -4m))
        {
            // With OneLevel set, operations below level one are skipped and only the row counter
            // advances.
            if (ai_stufe >= 2 && oneLevel)
            {
                // only the level-one BOM was wanted
                ll_row++;
            }
            else
            {
                // A row past the end is replaced by 0 before the loop, and the same mapping
                // repeats for each operation.
                if (ll_row > adw.RowCount)
                {
                    ll_row = 0; // CHANGE_ROW_AFTERSCROLL
                }
                // An item equal to its parent gets no routing; otherwise a null routing id falls
                // back to the item code.
                var routing = as_art_id == as_fromitem ? [] : await RoutingAsync(as_routingid ?? as_art_id, ct);
                foreach (var item in routing)
                {
                    if (as_version != "")
                    {
                        var versionFrom = Text(item, "versionfrom") ?? "";
                        var versionTo = Text(item, "versionto") ?? "";
                        if (string.CompareOrdinal(versionFrom, as_version) > 0 || (string.CompareOrdinal(versionTo, as_version) < 0 && versionTo != ""))
                        {
                            continue;
                        }
                        var area = Text(item, "versionarea") ?? "";
                        if (area.Trim() != "" && !area.Contains("'" + as_version + "'", StringComparison.Ordinal))
                        {
                            continue;
                        }
                    }
                    // Besides CAFT info and scripts, a '<' in an operation's description also
                    // stops the explosion.
                    if (caftModule && ((Text(item, "caftinfo") ?? "").Trim() != "" || (Text(item, "bez") ?? "").Contains('<') || (Text(item, "scripts") ?? "") != ""))
                    {
                        throw new PkUnsupportedException($"the routing of {as_art_id} runs scripts or formulas");
                    }
                    ll_row++;
                    if (ll_row > adw.RowCount)
                    {
                        ll_row = 0; // CHANGE_ROW_AFTERSCROLL
                    }
                    // ll_row takes whatever row InsertRow reports, so the next operation follows
                    // it.
                    ll_row = adw.InsertRow(ll_row);
                    var r = adw[ll_row];
                    r.Set("art", operation);
                    r.Set("s_level", ai_stufe + 1);
                    r.Set("aktiv", calc);
                    r.Set("pos_o", Dec(item, "pos_id"));
                    // Resource data goes on the row first, so ag_auswertsbearbeitung is set before
                    // the external-processing check further down.
                    await ResourceAsync(Text(item, "aplatz_id"), r, ct);
                    r.Set("whscode", Text(item, "po_whs"));
                    r.Set("ag_ag_id", Text(item, "ag_id"));
                    r.Set("agtyp", Text(item, "agtyp"));
                    r.Set("ag_tr2", Dec(item, "tr2aplatz"));
                    r.Set("ag_tr_ges", Dec(item, "traplatz"));
                    r.Set("ag_te", Dec(item, "teaplatz"));
                    r.Set("ag_th", Dec(item, "thaplatz"));
                    r.Set("ag_tn", Dec(item, "tnaplatz"));
                    r.Set("ag_aplatz_id", Text(item, "aplatz_id"));
                    r.Set("ag_nutzen", Dec(item, "nutzen"));
                    r.Set("ag_anzahl", Dec(item, "anzahl"));
                    r.Set("shortvariantdef", Text(item, "shortvariantdef") ?? "");
                    r.Set("st_ausschproz", Dec(item, "ausschussfaktor") ?? 0m);
                    r.Set("ag_bea", Text(item, "bearbeitungs_art"));
                    // Per-quantities fall back to the settings: st_apl_je when menge_je is null,
                    // and st_apl_zeit when menge_zeitje matches zero.
                    r.Set("ag_menge_je", Dec(item, "menge_je") ?? aplQuantityPer);
                    if (Pb.Eq(Dec(item, "menge_zeitje"), 0m))
                    {
                        item["menge_zeitje"] = (decimal)aplTimePer;
                    }
                    r.Set("ag_menge_zeitje", Dec(item, "menge_zeitje"));
                    r.Set("ausschuss", Dec(item, "mengenausschuss"));
                    r.Set("ag_mehrmasch_bed", Dec(item, "mehrmasch_bed"));
                    r.Set("ag_ueblgrz", Dec(item, "ueblgrz"));
                    r.Set("ag_anzls", Dec(item, "anzls"));
                    r.Set("cardcode", Text(item, "cardcode"));
                    r.Set("ag_tl", Dec(item, "tl"));
                    r.Set("version", "");
                    r.Set("pos_text", Text(item, "pos_text"));
                    r.Set("st_umr", Dec(item, "rm_faktor"));
                    r.Set("st_me_verbrauch", Text(item, "rm_me_id"));
                    r.Set("st_abm1", Dec(item, "master_pos_id"));
                    r.Set("iseu", Text(item, "bde"));
                    r.Set("mehrmaschinenbelegung", Text(item, "mehrmaschinenbelegung") ?? "N");
                    r.Set("mehrmaschinenbelegung_anz", Dec(item, "mehrmaschinenbelegung_anz"));
                    r.SetValue("colorid", item.GetValueOrDefault("colorid"));
                    r.Set("timetype_id", Text(item, "timetype_id"));
                    r.Set("thtimetype_id", Text(item, "thtimetype_id"));
                    r.Set("tntimetype_id", Text(item, "tntimetype_id"));
                    r.Set("trtimetype_id", Text(item, "trtimetype_id"));
                    r.Set("ptimetype_id", Text(item, "ptimetype_id"));
                    r.Set("flags", Text(item, "flags"));
                    r.SetValue("milestone", item.GetValueOrDefault("milestone"));
                    var timeType = Text(item, "timetype_id");
                    // Only a time type found in BEAS_TIMETYPE writes its surcharge percentages; an
                    // unknown one leaves the values ResourceAsync wrote.
                    if (!string.IsNullOrEmpty(timeType) && await TimeTypeAsync(timeType, ct) is { } surcharge)
                    {
                        r.Set("timetype_gk_pz", surcharge.PerUnitAtCost);
                        r.Set("timetype_vk_pz", surcharge.PerUnitAtSelling);
                    }
                    // Currency amounts are converted by RateAsync, so with a rate of 1.1 a
                    // fag_price of 10 is stored as 11. fag_priceje and fag_transportpricea are
                    // copied unconverted, and no currency means a rate of 1.
                    var fagCurrency = (Text(item, "fag_currency") ?? "").ToUpperInvariant();
                    var fagRate = fagCurrency != "" ? await valuation.RateAsync(fagCurrency, null, ct) : 1m;
                    r.Set("fag_price", (Dec(item, "fag_price") ?? 0m) * fagRate);
                    r.Set("fag_priceje", Dec(item, "fag_priceje") ?? 1m);
                    r.Set("fag_minprice", (Dec(item, "fag_minprice") ?? 0m) * fagRate);
                    r.Set("fag_transportprice", (Dec(item, "fag_transportprice") ?? 0m) * fagRate);
                    r.Set("fag_transportpricea", Dec(item, "fag_transportpricea") ?? 0m);
                    r.SetValue("gueltig_von", item.GetValueOrDefault("gueltig_von"));
                    r.SetValue("gueltig_bis", item.GetValueOrDefault("gueltig_bis"));
                    // Operations get the Green line colour, while InsertPositionAsync gives
                    // material rows colour 0.
                    r.Set("farbe", green);
                    r.Set("bez", Text(item, "bez"));
                    r.Set("bmpname", Text(item, "bitmap"));
                    r.Set("bitmapname", Text(item, "bitmap"));
                    r.Set("qs_id", Text(item, "qs_id"));
                    for (var i = 1; i <= 15; i++)
                    {
                        r.SetValue(i <= 4 ? $"udf_{i}" : $"udf{i}", item.GetValueOrDefault($"udf{i}"));
                    }
                    r.Set("info", Text(item, "anweisungen"));
                    r.Set("st_matchcode", Text(item, "fag_itemcode"));
                    r.Set("child", 0m);
                    // Token splits aktivformel on '=': "Z=5=10" gives formula Z, aktiv_wert1 5 and
                    // aktiv_wert2 10. "N" switches the operation off, and an unknown or empty
                    // formula is stored as "J" and keeps aktiv at 1.
                    var activeFormula = Text(item, "aktivformel") ?? "";
                    var formula = Token(ref activeFormula).ToUpperInvariant();
                    r.Set("aktiv_formel", formula);
                    switch (formula)
                    {
                        case "N": r.Set("aktiv", 0m); break;
                        case "G":
                        case "K":
                        case "Z": r.Set("aktiv", 1m); r.Set("aktiv_wert1", Long(Token(ref activeFormula))); r.Set("aktiv_wert2", Long(Token(ref activeFormula))); break;
                        default: r.Set("aktiv_formel", "J"); break;
                    }
                    // When the resource is flagged for external processing and the row carries an
                    // item in st_matchcode, the row goes to ValuateAsync. For an operation row,
                    // ValuateAsync clears the eight quantity and price pairs and accepts the row
                    // only when fag_priceje is not negative.
                    if ((r.Str("ag_auswertsbearbeitung") ?? "N") == "J")
                    {
                        if ((r.Str("st_matchcode")?.Trim() ?? "") != "")
                        {
                            await ValuateAsync(r.Str("st_matchcode"), ll_row, ct);
                        }
                    }
                    // SUBITEMS counts all tool rows of the routing item, not just this
                    // operation's, so ToolsAsync may find none for this position; scripts also
                    // trigger the call.
                    if (Pb.Nz(Dec(item, "subitems"), 0m) > 0m || (Text(item, "scripts") ?? "") != "")
                    {
                        // The tools are inserted after the operation, and ll_row moves to the last
                        // of them.
                        ll_row = await ToolsAsync(as_routingid ?? as_art_id, Pb.ToLong(Dec(item, "pos_id")).GetValueOrDefault(), ll_row, ai_stufe, ct);
                    }
                }
                // Leaves ll_row one past the last row handled, as the value returned to the
                // caller.
                ll_row++;
            }
        }
        else
        {
            // When neither the BOM nor the routing applies, the row counter still advances by one.
            ll_row++;
        }

        return ll_row;
    }

    // ------------------------------------------------------------------
    // f_calc_insert_bom_pos: one row of the bill of materials (a material, or the header with
    // PIIS_BOM_NOT_PRICED_FROM_MAX)
    // ------------------------------------------------------------------

    public async Task InsertPositionAsync(string as_itemcode, decimal? ac_menge, long al_row, long ai_stufe, decimal ac_preis, CancellationToken ct)
    {
        // child and aktiv both start at tl (1), and kind 50 marks a material row.
        const int tl = 1;
        const int material = 50;
        // PIIS_STL_SCRIPT_START "SELECT Inhalt FROM BEAS_OITM_PARAMETER WHERE ItemCode = m_itemcode AND Parameter = 'script-start'"
        if (!string.IsNullOrEmpty(PkSql.Str((await sql.FirstAsync("SELECT \"INHALT\" FROM \"BEAS_OITM_PARAMETER\" WHERE \"ItemCode\" = {0} AND \"Parameter\" = 'script-start'", ct, as_itemcode))?[0])))
        {
            throw new PkUnsupportedException($"item {as_itemcode} runs a start script");
        }
        var rows = await sql.RowsAsync(ItemSql, ct, as_itemcode);
        // An item missing from OITM still yields a row named "Material" with the given code, and
        // its other columns read as null.
        var item = rows.FirstOrDefault() ?? new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase)
        {
            ["itemcode"] = as_itemcode, ["itemname"] = "Material", ["u_kalk_pr"] = 0m,
            ["avgprice"] = 0m, ["lastpurprc"] = 0m
        };

        // A position requested at row 1 is inserted at row 2, which keeps it below the first row.
        if (al_row == 1)
        {
            al_row++; // CHANGE_ROW_UNDERNEITH
        }
        if (al_row > adw.RowCount)
        {
            al_row = 0; // CHANGE_ROW_AFTERSCROLL
        }
        // A negative al_row fills the existing row -al_row, as InsertRootAsync does; otherwise a
        // new row is inserted.
        var ll_row = al_row < 0 ? -al_row : adw.InsertRow(al_row);
        var r = adw[ll_row];
        r.Set("s_open", 0m);
        r.Set("siblings", 0m);
        r.Set("child", tl);
        r.Set("s_level", ai_stufe);
        r.Set("aktiv", tl);
        r.Set("art", material);
        r.Set("st_gewicht", Dec(item, "bweight1"));
        r.Set("st_gewichtbr", Dec(item, "u_brgew"));
        var unit = Dec(item, "bwght1unit");
        // An item with its own weight unit takes that unit's display name and mg factor from the
        // OWGT join; a null or -1 unit takes the company default read in CreateAsync.
        if ((unit ?? -1m) != -1m)
        {
            r.Set("st_gewicht_me", Text(item, "unitdisply"));
            r.Set("st_gewicht_umr", Dec(item, "wightinmg"));
        }
        else
        {
            r.Set("st_gewicht_me", weightUnit);
            r.Set("st_gewicht_umr", weightFactor);
        }
        r.Set("farbe", 0m);
        r.Set("aenderung", "N");
        r.Set("bez", Text(item, "itemname"));
        r.Set("st_znr", Text(item, "u_znr"));
        r.Set("st_din", Text(item, "u_din"));
        r.Set("st_firmcode", Dec(item, "firmcode"));
        r.Set("st_sww", Text(item, "sww"));
        r.Set("st_text_d", Text(item, "u_text_d"));
        r.Set("st_text_eng", Text(item, "u_text_eng"));
        r.Set("st_sa", Text(item, "u_sa"));
        r.Set("info", Text(item, "usertext")?.Replace("\r", "\r\n"));
        r.Set("st_verfahrensbeschreibung", Text(item, "u_verfb"));
        r.Set("uland", Text(item, "u_uland"));
        // The EU flag is looked up in OCRY only when a country is set; otherwise iseu stays unset.
        if ((Text(item, "u_uland") ?? "") != "")
        {
            r.Set("iseu", PkSql.Str((await sql.FirstAsync("SELECT \"IsEC\" FROM \"OCRY\" WHERE \"Code\" = {0}", ct, Text(item, "u_uland")))?[0]));
        }
        r.Set("ordrmulti", Dec(item, "ordrmulti"));
        r.Set("cardcode", Text(item, "cardcode"));
        r.Set("st_itemcode", as_itemcode);
        r.Set("st_matchcode", Text(item, "u_match"));
        // Phantom items are marked "S", and the rest take U_dispo; InsertItemAsync relies on "S"
        // to expand phantoms when OneLevel is set.
        r.Set("st_dispo", Text(item, "phantom") == "Y" ? "S" : Text(item, "u_dispo"));
        r.Set("st_gruppe", Text(item, "u_gruppe")?.Trim());
        r.Set("st_me_verbrauch", Text(item, "u_me_verbr"));
        r.Set("st_me_lager", Text(item, "invntryuom"));
        r.Set("ugpentry", Dec(item, "ugpentry"));
        // input_unit keeps at most 5 characters of the consumption unit, so "PIECES" becomes
        // "PIECE".
        r.Set("input_unit", Left(Text(item, "u_me_verbr"), 5));
        r.Set("input_factor", tl);
        // The same quantity starts as the input, consumption, stock and both total quantities;
        // InsertItemAsync later overwrites several of them from the BOM row.
        r.Set("input_qty", ac_menge);
        r.Set("st_menge_verbrauch", ac_menge);
        r.Set("st_menge_lager", ac_menge);
        r.Set("st_ges_menge_verbrauch", ac_menge);
        r.Set("st_ges_menge_lager", ac_menge);
        r.Set("whscode", Text(item, "dfltwh"));
        r.Set("st_menge_je", stlQuantityPer);
        r.Set("st_abm1", Dec(item, "blength1"));
        r.Set("st_abm2", Dec(item, "bwidth1"));
        r.Set("st_abm3", Dec(item, "bheight1"));
        r.Set("st_ausschproz", Dec(item, "u_aussch"));
        r.Set("st_gesekpreis", 0m);
        // Procurement method "M" gives "E"; every other value gives "K".
        r.Set("st_ke", Text(item, "prcrmntmtd") == "M" ? "E" : "K");
        r.Set("st_wkz_id", Text(item, "u_wst_id"));
        r.Set("st_form", "Q");
        // Density comes from the material's BEAS_WST entry unless artikel_spezgew is on, in which
        // case it comes from U_spezgew; a null density becomes 1.
        r.Set("st_dichte", !specificGravity ? Dec(item, "dichte") ?? 1m : Dec(item, "u_spezgew") ?? 1m);
        r.Set("ges_grenzkosten_pz", Dec(item, "gekozuschlaggk") ?? 0m);
        r.Set("ges_vollkosten_pz", Dec(item, "gekozuschlagvk") ?? 0m);
        r.Set("losgr", Dec(item, "u_losgr"));
        // When no lot-size unit is set (null or 0), the lot size is converted from the inventory
        // unit to the consumption unit. The conversion uses the dimensions and density written
        // just above, and an item without a unit group passes -1.
        if ((Dec(item, "u_beas_prlotsizeu") ?? 0m) == 0m && Dec(item, "u_losgr") is { } lotSize)
        {
            var converted = await unitsOfMeasure.QtyConversionAsync(new QtyConversionRequest
            {
                FromUom = Text(item, "invntryuom") ?? "",
                ToUom = Text(item, "u_me_verbr") ?? "",
                Length = r.Dec("st_abm1") ?? 0m,
                Width = r.Dec("st_abm2") ?? 0m,
                Height = r.Dec("st_abm3") ?? 0m,
                Density = r.Dec("st_dichte") ?? 0m,
                UgpEntry = r.Dec("ugpentry") is { } ugp ? (int)ugp : -1,
                Quantity = lotSize
            });
            r.Set("losgr", converted.Quantity);
        }
        // Replaces the aktiv of 1 set above with the result of the item's validity and freeze
        // check.
        r.Set("aktiv", Active(item) ? 1m : 0m);
        // Valuation is skipped for row 1 and for price code -5.
        if (ll_row > 1 && ac_preis != -5m)
        {
            await ValuateAsync(as_itemcode, ll_row, ct);
        }
    }

    public async Task ValuateAsync(string? itemCode, long row, CancellationToken ct)
    {
        // The eight quantity and price pairs are cleared first, so a row that is skipped below
        // keeps no earlier prices.
        const int operation = 52;
        var r = adw[row];
        for (var i = 1; i <= 8; i++)
        {
            r.Set($"menge{i}", 0m);
            r.Set($"preis{i}", 0m);
        }
        // Rows whose art matches 52 are not priced here. They pass when fag_priceje is null or
        // non-negative and stop the explosion when it is negative.
        if (Pb.Eq(r.Dec("art"), operation))
        {
            if ((r.Dec("fag_priceje") ?? 0m) >= 0m)
            {
                return;
            }
            throw new PkUnsupportedException("an external operation is priced by quantity steps");
        }
        // A blank item code leaves the row with the zeros just written.
        if (string.IsNullOrWhiteSpace(itemCode))
        {
            return;
        }
        // Only these fields reach the valuation, and all of them are read from the row, so callers
        // must set quantity, warehouse and units first.
        var line = new PrecalculationStructureDB
        {
            PrecalculationId = header.Id,
            BuchnrId = 0,
            LineType = (short?)r.Dec("art"),
            ItemCode = itemCode.Trim(),
            CardCode = r.Str("cardcode"),
            QuantityInventory = r.Dec("st_menge_lager"),
            InputUnit = r.Str("input_unit"),
            InventoryUnit = r.Str("st_me_lager"),
            UnitGroup = r.Dec("ugpentry") is { } unitGroup ? (int)unitGroup : null,
            WhsCode = r.Str("whscode"),
            PurchasePrice = r.Dec("st_ekpreis"),
            BlanketAgreement = r.Dec("agrno") is { } agreement ? (int)agreement : null
        };
        await valuation.ValuateAsync(header, line, ct, true);
        var quantities = new decimal?[] { line.ScaleQuantity1, line.ScaleQuantity2, line.ScaleQuantity3, line.ScaleQuantity4, line.ScaleQuantity5, line.ScaleQuantity6, line.ScaleQuantity7, line.ScaleQuantity8 };
        // Positions 3 and 4 take the schema value and its marginal variant instead of scale
        // prices, so preis3 receives SchemaValue and preis4 SchemaValueMarginal.
        var prices = new decimal?[] { line.ScalePrice1, line.ScalePrice2, line.SchemaValue, line.SchemaValueMarginal, line.ScalePrice5, line.ScalePrice6, line.ScalePrice7, line.ScalePrice8 };
        for (var i = 1; i <= 8; i++)
        {
            r.Set($"menge{i}", quantities[i - 1]);
            r.Set($"preis{i}", prices[i - 1]);
        }
        // The purchase price and blanket agreement are read back from the line after the valuation
        // and written to the row.
        r.Set("st_ekpreis", line.PurchasePrice);
        r.Set("agrno", line.BlanketAgreement);
    }

    // ------------------------------------------------------------------
    // f_calc_insert_resource
    // ------------------------------------------------------------------

    private const int RootLine = 100;

    private async Task ResourceAsync(string? aplatzId, PkRow r, CancellationToken ct)
    {
        // A blank resource id leaves every resource field on the row untouched.
        if (string.IsNullOrWhiteSpace(aplatzId))
        {
            return;
        }
        // A resource id without a BEAS_APLATZ row yields an empty dictionary, so the fields below
        // become null, costextented becomes 0 and zeitgrad 100.
        var res = (await sql.RowsAsync(
            "SELECT \"VOLLKSTBED\", \"GKBED\", \"TRGK\", \"TRVK\", \"TNGK\", \"TNVK\", \"THGK\", \"THVK\", \"COSTEXTENTED\", \"AUSWAERTSBEARBEITUNG\", \"TRTIMETYPE_ID\", \"TETIMETYPE_ID\", \"TNTIMETYPE_ID\", \"THTIMETYPE_ID\", \"PTIMETYPE_ID\", \"PCOSTGK\", \"PCOSTVK\", \"PCOSTAKTIV\", \"PROZVERTZEIT\", \"PROZERHZEIT\", \"ZEITGRAD\" FROM \"BEAS_APLATZ\" WHERE \"APLATZ_ID\" = {0}",
            ct, aplatzId)).FirstOrDefault() ?? new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);
        r.Set("ag_auswertsbearbeitung", Text(res, "auswaertsbearbeitung"));
        r.Set("costextented", Dec(res, "costextented") ?? 0m);
        r.Set("ag_grenzkosten", Dec(res, "gkbed"));
        r.Set("ag_vollkosten", Dec(res, "vollkstbed"));
        r.Set("trgk", Dec(res, "trgk"));
        r.Set("trvk", Dec(res, "trvk"));
        r.Set("tngk", Dec(res, "tngk"));
        r.Set("tnvk", Dec(res, "tnvk"));
        r.Set("thgk", Dec(res, "thgk"));
        r.Set("thvk", Dec(res, "thvk"));
        r.Set("pgk", Dec(res, "pcostgk"));
        r.Set("pvk", Dec(res, "pcostvk"));
        r.Set("pcostaktiv", Dec(res, "pcostaktiv"));
        r.Set("input_qty", Dec(res, "prozvertzeit"));
        r.Set("input_factor", Dec(res, "prozerhzeit"));
        // A missing, zero or negative time grade falls back to RootLine, 100.
        r.Set("zeitgrad", Dec(res, "zeitgrad") is { } grade && grade > 0m ? Dec(res, "zeitgrad") : RootLine);
        // Resource time types fill only those of the row's five time-type ids that are still
        // empty.
        if ((r.Str("timetype_id") ?? "") == "")
        {
            r.Set("timetype_id", Text(res, "tetimetype_id"));
        }
        if ((r.Str("thtimetype_id") ?? "") == "")
        {
            r.Set("thtimetype_id", Text(res, "thtimetype_id"));
        }
        if ((r.Str("trtimetype_id") ?? "") == "")
        {
            r.Set("trtimetype_id", Text(res, "trtimetype_id"));
        }
        if ((r.Str("tntimetype_id") ?? "") == "")
        {
            r.Set("tntimetype_id", Text(res, "tntimetype_id"));
        }
        if ((r.Str("ptimetype_id") ?? "") == "")
        {
            r.Set("ptimetype_id", Text(res, "ptimetype_id"));
        }
        decimal? gk = null;
        decimal? vk = null;
        // Each non-blank time-type id on the row writes surcharge percentages under its prefix, so
        // trtimetype_id writes trtimetype_gk_pz and trtimetype_vk_pz; a blank id writes 0 for
        // both.
        foreach (var (field, prefix) in new[] { ("timetype_id", "timetype"), ("trtimetype_id", "trtimetype"), ("thtimetype_id", "thtimetype"), ("tntimetype_id", "tntimetype"), ("ptimetype_id", "ptimetype") })
        {
            var id = (r.Str(field) ?? "").Trim();
            if (id != "")
            {
                if (await TimeTypeAsync(id, ct) is { } surcharge)
                {
                    gk = surcharge.PerUnitAtCost;
                    vk = surcharge.PerUnitAtSelling;
                }
                r.Set(prefix + "_gk_pz", gk);
                r.Set(prefix + "_vk_pz", vk);
            }
            else
            {
                r.Set(prefix + "_gk_pz", 0m);
                r.Set(prefix + "_vk_pz", 0m);
            }
        }
    }

    // ------------------------------------------------------------------
    // f_calc_insert_bom_tool
    // ------------------------------------------------------------------

    private async Task<long> ToolsAsync(string? itemCode, long posId, long ll_row, long ai_stufe, CancellationToken ct)
    {
        // Reads the tool rows of one routing position in WKZPOS_ID order and inserts each after
        // the previous one, two levels below the item; the last row used is returned.
        const int working = 1;
        const int operation = 58;
        const long green = Green;
        const int parallelKind = 55;
        const int alternativeKind = 56;
        const int resourceKind = 54;
        foreach (var item in await sql.RowsAsync("SELECT * FROM \"BEAS_APL_WKZ\" WHERE \"ItemCode\" = {0} AND \"POS_ID\" = {1} ORDER BY \"WKZPOS_ID\"", ct, itemCode, posId))
        {
            ll_row++;
            // A row past the end maps to 0, as in the routing loop.
            if (ll_row > adw.RowCount)
            {
                ll_row = 0;
            }
            ll_row = adw.InsertRow(ll_row);
            var r = adw[ll_row];
            r.Set("s_level", ai_stufe + 2);
            r.Set("wik", 0m);
            r.Set("aktiv", working);
            r.Set("child", 0m);
            r.Set("ag_aplatz_id", Text(item, "wkz_id"));
            r.Set("ag_anzahl", Dec(item, "anzahl"));
            r.Set("ag_nutzen", Dec(item, "nutzen"));
            r.SetValue("allow_manual_change", item.GetValueOrDefault("allow_manual_change"));
            r.SetValue("optimized_id", item.GetValueOrDefault("optimized_id"));
            // resourcentyp picks the row kind. Blank or "W" is a work center filled from BEAS_WKZ
            // with kind 58, "A" is kind 55 with a share defaulting to 100, and "R" is kind 56; any
            // other type leaves art unset.
            switch (Text(item, "resourcentyp") ?? "")
            {
                case "":
                case "W":
                    r.Set("art", operation);
                    r.Set("farbe", green);
                    await ToolAsync(r, ct); // f_calc_insert_bom_tool: the work center
                    r.Set("aktiv", Dec(item, "aktiv") ?? 1m);
                    break;
                case "A":
                    r.Set("art", parallelKind);
                    r.Set("bmpname", "bmp\\operation_parallel.png");
                    r.Set("farbe", green);
                    r.Set("ag_aplatz_id", Text(item, "wkz_id"));
                    // The alternative number is stored as a whole-number string, "0" when null.
                    r.Set("st_sa", Pb.ToLong(Dec(item, "alternativ")).GetValueOrDefault().ToString(CultureInfo.InvariantCulture));
                    r.Set("st_abm1", Dec(item, "anteil") ?? RootLine);
                    r.Set("aktiv", Dec(item, "aktiv") ?? 1m);
                    break;
                case "R":
                    r.Set("art", alternativeKind);
                    r.Set("bmpname", "bmp\\operation_alternativ.png");
                    r.Set("farbe", green);
                    r.Set("mengenausschuss", Dec(item, "mengenausschuss"));
                    break;
            }
            // The main time type always comes from the tool row; its surcharge is written only
            // when BEAS_TIMETYPE has a row for it.
            r.Set("timetype_id", Text(item, "timetype_id"));
            {
                var commonTimeType = Text(item, "timetype_id");
                if (!string.IsNullOrEmpty(commonTimeType) && await TimeTypeAsync(commonTimeType, ct) is { } commonSurcharge)
                {
                    r.Set("timetype_gk_pz", commonSurcharge.PerUnitAtCost);
                    r.Set("timetype_vk_pz", commonSurcharge.PerUnitAtSelling);
                }
            }
            r.Set("info", Text(item, "zusatzinfo"));
            for (var i = 1; i <= 4; i++)
            {
                r.SetValue($"udf_{i}", item.GetValueOrDefault($"udf{i}"));
            }
            // Null times count as 0 and null per-quantities as 1; tr fills both ag_tr2 and
            // ag_tr_ges.
            r.Set("ag_tr2", Dec(item, "tr") ?? 0m);
            r.Set("ag_tr_ges", Dec(item, "tr") ?? 0m);
            r.Set("ag_te", Dec(item, "te") ?? 0m);
            r.Set("ag_menge_je", Dec(item, "menge_je") ?? 1m);
            r.Set("ag_menge_zeitje", Dec(item, "menge_zeitje") ?? 1m);
            // Resource prices are read for every kind except 58 and 54, so work centers keep the
            // costs that ToolAsync copied from BEAS_WKZ.
            if (Pb.Ne(r.Dec("art"), operation) && Pb.Ne(r.Dec("art"), resourceKind))
            {
                await ResourceAsync(Text(item, "wkz_id"), r, ct); // f_calc_insert_bom_tool: the resource price
            }
            // Written after ResourceAsync, so the tool row's flag, 0 when null, replaces the
            // resource's pcostaktiv.
            r.Set("pcostaktiv", Dec(item, "ignoreownresourceprice") ?? 0m);
        }
        return ll_row;
    }

    /// <summary>
    /// f_calc_insert_bom_tool_popup: a work center, a serial operation (alternative) or a
    /// service.
    /// </summary>
    private async Task ToolAsync(PkRow r, CancellationToken ct)
    {
        // Copies the BEAS_WKZ tool named in ag_aplatz_id onto the row; an unknown tool leaves the
        // row as it was.
        const int setupObligatory = 1;
        var tools = await sql.RowsAsync("SELECT * FROM \"BEAS_WKZ\" WHERE \"WKZ_ID\" = {0}", ct, r.Str("ag_aplatz_id") ?? "");
        if (tools.FirstOrDefault() is not { } item)
        {
            return;
        }
        r.Set("st_znr", Text(item, "znr"));
        r.Set("bez", Text(item, "bez"));
        r.Set("st_sww", Text(item, "wkztyp_id"));
        r.Set("cardcode", Text(item, "cardcode"));
        r.Set("st_menge_je", Dec(item, "nutzen"));
        // Numeric flags are stored as text through PbString, so 1.0 becomes "1".
        r.Set("st_sa", PbString(Dec(item, "bestimmt_zeit")));
        r.Set("typuser1", PbString(Dec(item, "kapaplanung")));
        for (var i = 1; i <= 4; i++)
        {
            r.SetValue($"udf_{i}", item.GetValueOrDefault($"udf{i}"));
        }
        r.Set("st_firmcode", Dec(item, "zeitkstzeitje"));
        r.Set("fag_transportprice", Dec(item, "kst"));
        r.Set("fag_transportpricea", Dec(item, "betriebsdauer"));
        r.Set("fag_minprice", Dec(item, "betriebszeit"));
        r.Set("trtimetype_id", Text(item, "ktimetype_id"));
        r.Set("typuser2", PbString(Dec(item, "kostenje")));
        // Surcharges of the K time type go to the trtimetype fields, and those of the W time type
        // go to the thtimetype fields.
        decimal? gk = null, vk = null;
        if (await TimeTypeAsync(Text(item, "ktimetype_id"), ct) is { } kSurcharge)
        {
            gk = kSurcharge.PerUnitAtCost; vk = kSurcharge.PerUnitAtSelling;
        }
        r.Set("trtimetype_gk_pz", gk);
        r.Set("trtimetype_vk_pz", vk);
        r.Set("fag_price", Dec(item, "instkst"));
        r.Set("fag_priceje", Dec(item, "instkstje"));
        r.Set("ag_grenzkosten", Dec(item, "zeitkstgk"));
        r.Set("ag_vollkosten", Dec(item, "zeitkstvk"));
        r.Set("thtimetype_id", Text(item, "wtimetype_id"));
        if (await TimeTypeAsync(Text(item, "wtimetype_id"), ct) is { } wSurcharge)
        {
            gk = wSurcharge.PerUnitAtCost; vk = wSurcharge.PerUnitAtSelling;
        }
        r.Set("thtimetype_gk_pz", gk);
        r.Set("thtimetype_vk_pz", vk);
        r.Set("ag_ueblgrz", Dec(item, "liegezeit_typ"));
        r.Set("ag_tl", Dec(item, "liegezeit"));
        // Tool type "H" gets tool5, a bestimmt_zeit matching 1 gets tool7, and anything else gets
        // the service image.
        r.Set("bmpname", Text(item, "wkztyp_id") == "H"
            ? "bmp\\tool5.png"
            : Pb.Eq(Dec(item, "bestimmt_zeit"), setupObligatory) ? "bmp\\tool7.png" : "bmp\\mservice.png");
    }

    /// <summary>The additional cost percentages of a time type for cost and selling price.</summary>
    private async Task<(decimal? PerUnitAtCost, decimal? PerUnitAtSelling)?> TimeTypeAsync(string? timeTypeId, CancellationToken ct)
    {
        // A null id and an id without a BEAS_TIMETYPE row both give null; a row with null
        // percentages gives a pair of nulls.
        if (timeTypeId is null)
        {
            return null;
        }
        var row = await sql.FirstAsync("SELECT \"ADDITIONAL_COST_GK_PERCENT\", \"ADDITIONAL_COST_VK_PERCENT\" FROM \"BEAS_TIMETYPE\" WHERE \"TIMETYPE_ID\" = {0}", ct, timeTypeId);
        return row == null ? null : (PkSql.Dec(row[0]), PkSql.Dec(row[1]));
    }

    // ------------------------------------------------------------------
    // The statements of the explosion
    // ------------------------------------------------------------------

    /// <summary>A bill-of-materials row of the item master, with its valuation settings.</summary>
    private Task<List<Dictionary<string, object?>>> BomAsync(string stlItemCode, CancellationToken ct)
    {
        // Builds the column list "BEAS_STL"."UDF1" to "UDF15", which the BOM loop later reads as
        // udf1 to udf15.
        var udf = string.Join(", ", Enumerable.Range(1, 15).Select(u => $"\"BEAS_STL\".\"UDF{u}\""));
        // Child codes follow item version control: with U_beas_VerControl 2, STLITEMCODE and
        // ROUTINGID come from the child's version record and ROUTINGID2 from its BOM header, and
        // otherwise all three are ART1_ID. BOMITEMS counts the child's own BOM rows, and rows come
        // in SortId, then POS_ID order.
        return sql.RowsAsync(
            "SELECT \"BEAS_STL\".\"ItemCode\" AS \"ITEMCODE\", \"BEAS_STL\".\"POS_ID\", COALESCE(\"BEAS_STL\".\"POS_TEXT\", CAST(\"BEAS_STL\".\"POS_ID\" AS VARCHAR(20))) AS \"POS_TEXT\", \"BEAS_STL\".\"AKTIV\", \"BEAS_STL\".\"ART1_ID\", \"BEAS_STL\".\"MENGE_LAGER\", \"BEAS_STL\".\"MENGE_VERBRAUCH\", \"BEAS_STL\".\"MENGE_JE\", \"BEAS_STL\".\"APLANPOS_ID\", \"BEAS_STL\".\"ABM1\", \"BEAS_STL\".\"ABM2\", \"BEAS_STL\".\"ABM3\", \"BEAS_STL\".\"UserText\" AS \"USERTEXT\", \"BEAS_STL\".\"WhsCode\" AS \"WHSCODE\", COALESCE(\"BEAS_STL\".\"BINCODE\", '') AS \"BINCODE\", \"BEAS_STL\".\"INFO\", " + udf + ", \"BEAS_STL\".\"CAFTINFO\", \"BEAS_STL\".\"ROUND_TYPE\", \"BEAS_STL\".\"ROUND_DEC\", \"BEAS_STL\".\"GUELTIG_VON\", \"BEAS_STL\".\"GUELTIG_BIS\", \"BEAS_STL\".\"SHORTVARIANTDEF\", \"BEAS_STL\".\"SHORTVARIANT\", \"BEAS_STL\".\"SCRIPTS\", \"BEAS_STL\".\"AUSSCHUSS\", \"BEAS_STL\".\"INPUT_QTY\", \"BEAS_STL\".\"INPUT_UNIT\", \"BEAS_STL\".\"INPUT_FACTOR\", \"BEAS_STL\".\"Version\" AS \"VERSION\", CASE WHEN COALESCE(\"OITM\".\"U_beas_VerControl\", 0) = 2 THEN COALESCE(\"BEAS_ITEM_VERSION\".\"StlItemCode\", \"BEAS_STL\".\"ART1_ID\") ELSE \"BEAS_STL\".\"ART1_ID\" END AS \"STLITEMCODE\", CASE WHEN COALESCE(\"OITM\".\"U_beas_VerControl\", 0) = 2 THEN COALESCE(\"BEAS_ITEM_VERSION\".\"RoutingId\", \"BEAS_STL\".\"ART1_ID\") ELSE \"BEAS_STL\".\"ART1_ID\" END AS \"ROUTINGID\", CASE WHEN COALESCE(\"OITM\".\"U_beas_VerControl\", 0) = 2 THEN COALESCE(\"BEAS_STL_HEADER\".\"RoutingId\", \"BEAS_STL\".\"ART1_ID\") ELSE \"BEAS_STL\".\"ART1_ID\" END AS \"ROUTINGID2\", CASE WHEN COALESCE(\"BEAS_STL\".\"UseOwnDescription\", 0) = 1 THEN \"BEAS_STL\".\"DESCRIPTION\" ELSE COALESCE(\"BEAS_ITEM_VERSION\".\"DESCRIPTION\", \"OITM\".\"ItemName\") END AS \"ITEMNAME\", CASE WHEN COALESCE(\"BEAS_STL\".\"UseOwnDescription\", 0) = 1 THEN \"BEAS_STL\".\"ZNR\" ELSE COALESCE(\"BEAS_ITEM_VERSION\".\"ZNR\", \"OITM\".\"U_znr\") END AS \"ZNR\", COALESCE((SELECT COUNT(*) FROM \"BEAS_STL\" s WHERE s.\"ItemCode\" = CASE WHEN COALESCE(\"OITM\".\"U_beas_VerControl\", 0) = 2 THEN COALESCE(\"BEAS_ITEM_VERSION\".\"StlItemCode\", \"BEAS_STL\".\"ART1_ID\") ELSE \"BEAS_STL\".\"ART1_ID\" END), 0) AS \"BOMITEMS\", \"OITM\".\"DfltWH\" AS \"OITM_DFLTWH\", \"BEAS_STL\".\"ScrapPercent\" AS \"SCRAPPERCENT\", \"BEAS_STL\".\"DontBookScrap\" AS \"DONTBOOKSCRAP\", \"BEAS_STL\".\"VersionFrom\" AS \"VERSIONFROM\", \"BEAS_STL\".\"VersionTo\" AS \"VERSIONTO\", \"BEAS_STL\".\"VersionArea\" AS \"VERSIONAREA\", \"BEAS_STL\".\"BITMAPNAME\", \"BEAS_STL\".\"COLORID\", COALESCE(\"BEAS_APL\".\"POS_TEXT\", '') AS \"APL_POS_TEXT\" FROM \"BEAS_STL\" LEFT OUTER JOIN \"OITM\" ON \"BEAS_STL\".\"ART1_ID\" = \"OITM\".\"ItemCode\" LEFT OUTER JOIN \"BEAS_ITEM_VERSION\" ON \"BEAS_ITEM_VERSION\".\"ItemCode\" = \"BEAS_STL\".\"ART1_ID\" AND \"BEAS_ITEM_VERSION\".\"Version\" = \"BEAS_STL\".\"Version\" LEFT OUTER JOIN \"BEAS_STL_HEADER\" ON \"BEAS_STL_HEADER\".\"ItemCode\" = \"BEAS_ITEM_VERSION\".\"StlItemCode\" LEFT OUTER JOIN \"BEAS_APL\" ON \"BEAS_APL\".\"ItemCode\" = \"BEAS_STL\".\"ItemCode\" AND \"BEAS_APL\".\"POS_ID\" = \"BEAS_STL\".\"APLANPOS_ID\" WHERE \"BEAS_STL\".\"ItemCode\" = {0} ORDER BY \"BEAS_STL\".\"SortId\", \"BEAS_STL\".\"POS_ID\"",
            ct, stlItemCode);
    }

    /// <summary>A routing row, with its costing labour units.</summary>
    private Task<List<Dictionary<string, object?>>> RoutingAsync(string routingId, CancellationToken ct)
    {
        // Columns copied unchanged from BEAS_APL; their names become the result keys, which the
        // routing loop reads in lower case.
        var columns = new[] { "AG_ID", "KSTST_ID", "APLATZ_ID", "BEZ", "TRAPLATZ", "TR2APLATZ", "THAPLATZ", "TNAPLATZ", "TEAPLATZ", "NUTZEN", "ANZAHL", "UEBLGRZ", "ANZLS", "TL", "MEHRMASCH_BED", "ZTART", "MENGE_JE", "MENGE_ZEITJE", "BDE", "AKTIVFORMEL", "CardCode", "RM_FAKTOR", "RM_ME_ID", "AUSSCHUSSFAKTOR", "MILESTONE", "TRTIMETYPE_ID", "THTIMETYPE_ID", "TNTIMETYPE_ID", "TIMETYPE_ID", "PTIMETYPE_ID", "MEHRMASCHINENBELEGUNG_ANZ", "GUELTIG_VON", "GUELTIG_BIS", "SHORTVARIANTDEF", "Flags", "FAG", "FAG_ITEMCODE", "FAG_PRICE", "FAG_PRICEJE", "FAG_CURRENCY", "FAG_MINPRICE", "FAG_TRANSPORTPRICE", "FAG_TRANSPORTPRICEA", "AGTYP", "SCRIPTS", "ANWEISUNGEN", "VersionFrom", "VersionTo", "VersionArea", "POS_ID", "CAFTINFO", "BEARBEITUNGS_ART", "MENGENAUSSCHUSS", "MEHRMASCHINENBELEGUNG", "QS_ID", "UDF1", "UDF2", "UDF3", "UDF4", "UDF5", "UDF6", "UDF7", "UDF8", "UDF9", "UDF10", "UDF11", "UDF12", "UDF13", "UDF14", "UDF15", "PO_WHS" };
        // Bitmap and colour fall back from the routing row to its operation type, then to
        // 'bmp\operation.png' and 0. SUBITEMS counts all tool rows of the routing item.
        return sql.RowsAsync(
            "SELECT COALESCE(\"BEAS_APL\".\"POS_TEXT\", CAST(\"BEAS_APL\".\"POS_ID\" AS VARCHAR(20))) AS \"POS_TEXT\", " +
            string.Join(", ", columns.Select(c => $"\"BEAS_APL\".\"{c}\"")) +
            ", COALESCE(\"BEAS_APL\".\"MASTER_POS_ID\", 0) AS \"MASTER_POS_ID\", COALESCE(\"BEAS_APL\".\"BITMAPNAME\", \"BEAS_AGTYP\".\"BITMAP_ID\", 'bmp\\operation.png') AS \"BITMAP\", COALESCE(\"BEAS_APL\".\"COLORID\", \"BEAS_AGTYP\".\"COLOR_ID\", 0) AS \"COLORID\", COALESCE((SELECT COUNT(*) FROM \"BEAS_APL_WKZ\" WHERE \"BEAS_APL_WKZ\".\"ItemCode\" = \"BEAS_APL\".\"ItemCode\"), 0) AS \"SUBITEMS\" FROM \"BEAS_APL\" LEFT OUTER JOIN \"BEAS_AGTYP\" ON \"BEAS_AGTYP\".\"AGTYP\" = \"BEAS_APL\".\"AGTYP\" WHERE \"BEAS_APL\".\"ItemCode\" = {0} ORDER BY \"BEAS_APL\".\"SortId\", \"BEAS_APL\".\"POS_ID\"", ct, routingId);
    }

    /// <summary>
    /// The item is valid and not in a freeze period today (f_scale_check_item_valid and
    /// f_scale_check_item_freeze).
    /// </summary>
    private static bool Active(Dictionary<string, object?> item)
    {
        // Dates missing on the item count as today, so a validity period without a start date
        // still includes today.
        var today = DateTime.Today;
        DateTime Day(string column) => (item.GetValueOrDefault(column) as DateTime?)?.Date ?? today;
        var validFor = Text(item, "validfor") ?? "";
        var frozenFor = Text(item, "frozenfor") ?? "";
        // validFor "N" means always valid, while "Y" requires today to lie between validfrom and
        // validto; any other value, including a missing column, makes the item inactive. frozenFor
        // works the same way, except that "Y" requires today outside the frozen period, so an item
        // frozen from the 10th to the 20th is inactive on the 15th.
        var validInPeriod = validFor == "N" || (validFor == "Y" && Day("validfrom") <= today && Day("validto") >= today);
        var frozenOutside = frozenFor == "N" || (frozenFor == "Y" && (Day("frozenfrom") > today || Day("frozento") < today));
        return validInPeriod && frozenOutside;
    }

    /// <summary>
    /// A key missing from the setup map, or stored as null, returns the fallback.
    /// </summary>
    private string Mget(string name, string fallback)
    {
        return setup.TryGetValue(name, out var value) && value != null ? value : fallback;
    }

    /// <summary>
    /// Null and DBNull read as null. Strings come back unchanged, and other values go through
    /// invariant conversion, so 12.5m becomes "12.5".
    /// </summary>
    private static string? Text(Dictionary<string, object?> row, string column) =>
        row.GetValueOrDefault(column) is null or DBNull
            ? null
            : row.GetValueOrDefault(column) as string ?? Convert.ToString(row[column], CultureInfo.InvariantCulture);

    private static decimal? Dec(Dictionary<string, object?> row, string column) => PkSql.Dec(row.GetValueOrDefault(column));

    /// <summary>The first <paramref name="length"/> characters of the text.</summary>
    private static string? Left(string? value, int length) => value == null || value.Length <= length ? value : value[..length];

    /// <summary>
    /// Tries a whole number first, then a decimal truncated toward zero, so "7" gives 7, "2.9"
    /// gives 2, and text or a blank gives 0.
    /// </summary>
    private static long Long(string? value) => long.TryParse((value ?? "").Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var number)
        ? number
        : decimal.TryParse((value ?? "").Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) ? (long)amount : 0L;

    /// <summary>
    /// "0.############" renders a whole number without a decimal point.
    /// </summary>
    private static string? PbString(decimal? value) =>
        value == null ? null : value.Value.ToString("0.############", CultureInfo.InvariantCulture);

    /// <summary>The left token of a formula, removed from the text.</summary>
    private static string Token(ref string text)
    {
        // Splits at the first '=': "G=5=10" returns "G" and leaves "5=10". Without an '=' the
        // whole text is returned and emptied, so a further call returns "".
        var cut = text.IndexOf('=');
        if (cut < 0)
        {
            var whole = text;
            text = "";
            return whole;
        }
        var first = text[..cut];
        text = text[(cut + 1)..];
        return first;
    }

    /// <summary>
    /// Only DateTime values strictly after 1 January 2000 count; that date itself, null and other
    /// types return false.
    /// </summary>
    private static bool After2000(object? value) => value is DateTime time && time.Date > new DateTime(2000, 1, 1);
}
