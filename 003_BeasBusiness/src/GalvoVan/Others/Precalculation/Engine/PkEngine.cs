/*
 * Runs a multi-level precalculation over a row buffer for up to four quantity scales. The
 * constructor copies settings, weights, scale quantities and rounded sales prices from the
 * environment into fields, which the calculation methods then read and update. Calculate turns on
 * the automatic flag and runs of_calc_alle_staffel. That method sets losgroesse and cstaffel for
 * each non-empty scale, calls of_calc_total, and afterwards restores the original lot size.
 * Per-level result rows in irech are created on demand by Rech and zeroed by of_calc_rinit, and
 * of_calc_staffelpreis picks a tiered purchase price for each buffer row.
 */
using System.Globalization;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkEngine
{
    private readonly PkBuffer dw;
    private readonly PkEnvironment env;
    private readonly List<PkLevel> irech = new();
    private readonly decimal?[] cmenge;
    private readonly decimal?[] cpreis;
    private readonly string cgewicht_manuell;
    private readonly decimal cgewicht_netto;
    private readonly decimal cgewicht_brutto;
    private readonly decimal cgewicht_umr;
    private decimal? losgroesse;
    private List<PkSurcharge> istr_zuschlag = new();
    private List<PkTimeType> istr_timetype = new();
    private string cstaffel = "1";
    private string cstaffel_push = "";
    private readonly bool is_nobestoffers;
    private readonly bool ib_ausschuss = true;
    private decimal ic_MainLot = 1;
    private decimal ic_staffelmenge = 0;
    private long ii_staffel = 0;
    private readonly bool ib_onelevel;
    private readonly bool ib_kalk_negqty;
    private readonly bool ib_batchkalk;
    private bool ib_calculateautomatic;
    private readonly bool ib_zuschlag_auf_jede_pos;
    private readonly bool ib_zuschlag_posschema;
    private readonly bool ib_considerSubLotSize;
    private readonly bool ib_checkLotSizeFirstLevel = true;
    private readonly long il_actualprice;
    private readonly long il_lotSizeCalculationType = 1;
    private string is_schemadetail;
    private string is_timetyp_sp = string.Empty;
    private string is_shortvariant = "A";
    private readonly string is_gewicht_me;
    private readonly decimal ic_gewicht_umr;
    private readonly DateTime idt_lfgdat;
    private readonly long ii_stlschritt;
    private readonly long ii_aplschritt;
    private readonly long ii_arbplatz_kstje;
    private readonly long il_stl_menge_je;
    private long il_apl_je;
    private long il_apl_zeitje;
    private readonly decimal ic_fag_gk;
    private readonly decimal ic_fag_vk;
    private readonly string is_spezgew;
    private string is_displayunit;
    internal IReadOnlyList<PkTimeType> TimeTypes => istr_timetype;

    public PkEngine(PkBuffer buffer, PkEnvironment environment)
    {
        dw = buffer;
        env = environment;
        // Step falls back to 10 and PerUnit to 1 when the setting is missing, unparseable or zero,
        // so "abc" or "0" gives a step of 10.
        ii_stlschritt = Step("st_stl_schritt");
        ii_aplschritt = Step("st_apl_schritt");
        ii_arbplatz_kstje = PerUnit("arbplatz_kstje");
        il_stl_menge_je = PerUnit("st_stl_je");
        ib_kalk_negqty = Pb.String2Boolean(env.Mget("kalk_negqty", "j"));
        // Number parses with invariant culture, so "1.5" works and "1,5" does not; unparseable
        // text gives 0.
        ic_fag_gk = Number(env.Mget("kalk_fag_gk", "0"));
        ic_fag_vk = Number(env.Mget("kalk_fag_vk", "0"));
        ib_considerSubLotSize = Pb.String2Boolean(env.Mget("auftr_lotsize", "N"));
        var spezgew = env.Mget("artikel_spezgew", "N").ToUpperInvariant();
        // Only the first character of the upper-cased setting is kept, so "nein" becomes "N"; an
        // empty setting stays empty.
        is_spezgew = spezgew.Length == 0 ? string.Empty : spezgew[..1];
        is_gewicht_me = env.DefaultWeightUnit ?? string.Empty;
        // A zero default weight factor is replaced by 1, so the conversion factor is never 0.
        ic_gewicht_umr = env.DefaultWeightInMg == 0 ? 1 : env.DefaultWeightInMg;
        idt_lfgdat = env.DeliveryDate;
        cgewicht_manuell = env.WeightManual ?? "N";
        cgewicht_netto = Math.Round(env.WeightNet ?? 0, 6, MidpointRounding.AwayFromZero);
        cgewicht_brutto = Math.Round(env.WeightGross ?? 0, 6, MidpointRounding.AwayFromZero);
        // When the environment has no conversion, the default weight factor is used. Conversions
        // are rounded to 5 places, while weights are rounded to 6.
        cgewicht_umr = Math.Round(env.WeightConversion ?? ic_gewicht_umr, 5, MidpointRounding.AwayFromZero);
        ib_onelevel = env.OneLevel;
        il_actualprice = env.ActualPrice;
        is_displayunit = env.DisplayUnit;
        // The per-position schema flag can only be set when CALCSUBASSEMBLY is 1; otherwise both
        // flags stay false.
        if (Pb.Nz(env.SchemaNumber("CALCSUBASSEMBLY"), 0) == 1)
        {
            ib_zuschlag_auf_jede_pos = true;
            ib_zuschlag_posschema = Pb.Nz(env.SchemaNumber("SCHEMA_BY_SUBASSEMBLY"), 0) == 1;
        }
        is_nobestoffers = Pb.Nz(env.SchemaNumber("NOBESTOFFERS"), 0) == 1;
        cmenge = env.ScaleQuantities.ToArray();
        // Null prices stay null, and the others are rounded away from zero to 6 places, e.g.
        // 1.2345675 becomes 1.234568.
        cpreis = env.SalesPrices.Select(p => p is null ? null : (decimal?)Math.Round(p.Value, 6, MidpointRounding.AwayFromZero)).ToArray();
        long Step(string name) => long.TryParse(env.Mget(name, ""), out var value) && value != 0 ? value : 10;
        long PerUnit(string name) => long.TryParse(env.Mget(name, ""), out var value) && value != 0 ? value : 1;
        decimal Number(string text) => decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : 0;
        // With no scale quantities the lot size starts as null.
        losgroesse = cmenge.Length > 0 ? cmenge[0] : null;
        cstaffel = "1";
        is_shortvariant = env.ShortVariant ?? string.Empty;
        is_schemadetail = env.SchemaDetail ?? string.Empty;
    }

    public void Calculate()
    {
        // of_calc_alle_staffel returns at once unless this flag is true, so it is forced on and
        // the previous value is restored afterwards.
        var previous = ib_calculateautomatic;
        ib_calculateautomatic = true;
        of_calc_alle_staffel();
        ib_calculateautomatic = previous;
    }

    public void SetScale(int step)
    {
        // Only steps 1 to 4 that exist in cmenge and have a non-null, non-zero quantity change the
        // scale; any other request is silently ignored.
        if (step is 1 or 2 or 3 or 4 && step <= cmenge.Length && cmenge[step - 1] is not null and not 0)
        {
            cstaffel = step.ToString();
            losgroesse = cmenge[step - 1];
        }
    }

    private void of_calc_alle_staffel()
    {
        const int al_level = 1;
        if (!ib_calculateautomatic)
            return;

        var ld_losgroesse_orig = losgroesse;
        // An unparseable cstaffel leaves ll_staffel at 0.
        long.TryParse(cstaffel, out var ll_staffel);
        cstaffel_push = ll_staffel.ToString();
        long ll_aktstaffel = 0;
        is_shortvariant = string.IsNullOrEmpty(is_shortvariant) ? "A" : is_shortvariant;
        // Values ordinally before "A" or after "Z" reset to "A", so lowercase "b" becomes "A".
        if (string.CompareOrdinal(is_shortvariant, "A") < 0 || string.CompareOrdinal(is_shortvariant, "Z") > 0)
            is_shortvariant = "A";
        // A temporary calculation runs once with the current lot size and scale and skips the
        // scale loop.
        if (env.Temporary)
        {
            of_calc_total(al_level, 1, true, al_level, dw[1].Str("st_itemcode"), is_shortvariant);
            cstaffel_push = string.Empty;
            losgroesse = ld_losgroesse_orig;
            return;
        }

        // The selected scale is computed last. With ll_staffel 2 the order is 1, 3, 4, 2; with 1
        // it is 2, 3, 4, 1; with 0, scale 4 maps to index 0 and is skipped.
        for (long ll_stufe = 1; ll_stufe <= 4; ++ll_stufe)
        {
            ++ll_aktstaffel;
            if (ll_stufe == 4)
                ll_aktstaffel = ll_staffel;
            else if (ll_aktstaffel == ll_staffel)
            {
                ++ll_aktstaffel;
                if (ll_aktstaffel == 5) ll_aktstaffel = 1;
            }
            // Indexes outside 1 to 4 give null, and null or zero quantities are skipped without
            // calculation.
            var ldc_menge = ll_aktstaffel is < 1 or > 4 ? null : cmenge[ll_aktstaffel - 1];
            if (ldc_menge is not null and not 0)
            {
                losgroesse = ldc_menge;
                cstaffel = ll_aktstaffel.ToString();
                ii_staffel = ll_aktstaffel;
                of_calc_total(al_level, 1, true, al_level, dw[1].Str("st_itemcode"), is_shortvariant);
            }
        }
        // The original lot size is restored, but cstaffel keeps the last scale computed.
        cstaffel_push = string.Empty;
        losgroesse = ld_losgroesse_orig;
    }

    private void of_calc_rinit(long al_level)
    {
        // Level 0 has no result row and is ignored.
        if (al_level == 0)
            return;
        var row = Rech(al_level);
        row.Te = 0; row.Grenzkosten = 0; row.Vollkosten = 0; row.Ekpreis = 0; row.EkpreisEu = 0; row.EkpreisVollkosten = 0; row.EkpreisGrenzkosten = 0; row.FagKosten = 0; row.Vkpreis = 0; row.Gewicht = 0; row.FertkstVk = 0; row.FertkstGk = 0; row.Matkst = 0; row.AgPos = 0; row.StlPos = 0; row.Wik = 0; row.WikGk = 0; row.WikVk = 0; row.Option = "N"; row.GewichtBrutto = 0; row.Vkvk = 0;
        // Resetting level 1 starts a new top-level run, so collected time types and the main lot
        // factor are cleared too.
        if (al_level == 1)
        {
            istr_timetype = new();
            ic_MainLot = 1;
        }
    }

    private PkLevel Rech(long level)
    {
        // Levels are 1-based and missing rows are appended blank, so Rech(3) on an empty list adds
        // three rows.
        while (irech.Count < level)
            irech.Add(new PkLevel { Option = string.Empty, Dispo = string.Empty });
        return irech[(int)level - 1];
    }

    private void of_isnullcol(long row, string column, decimal fallback)
    {
        // Only null cells are filled; an existing value, zero included, is kept.
        if (dw[row].Dec(column) is null)
            dw[row].Set(column, fallback);
    }

    private void of_itemchanged_me(long ll_row)
    {
        const int ld_umr = 1;
        if (ll_row < 1)
            return;
        var row = dw[ll_row];
        var lager = row.Str("st_me_lager")?.Trim().ToLowerInvariant();
        var verbrauch = row.Str("st_me_verbrauch")?.Trim().ToLowerInvariant();
        // Units are compared trimmed and lower-cased, so "KG " and "kg" match and give factor 1
        // with equal quantities.
        if (string.IsNullOrEmpty(lager) || string.IsNullOrEmpty(verbrauch) || verbrauch == lager)
        {
            row.Set("st_menge_lager", row.Dec("st_menge_verbrauch"));
            row.Set("st_umr", ld_umr);
            return;
        }
        // A density from the environment is used only when the row has none.
        if (row.Dec("st_dichte") is null && env.Densities.TryGetValue(ll_row, out var density))
            row.Set("st_dichte", density);
        var umr = env.UnitFactors.TryGetValue(ll_row, out var factor) ? factor : 1;
        row.Set("st_umr", umr);
        // The storage quantity is consumption divided by the factor, e.g. 500 / 1000 = 0.5; a null
        // consumption stays null.
        row.Set("st_menge_lager", row.Dec("st_menge_verbrauch") is { } quantity ? quantity / umr : null);
    }
    /// <summary>
    /// Header values are converted with invariant culture and trimmed; a missing or null entry
    /// gives an empty string.
    /// </summary>
    private string Text(string headerColumn) => env.Header.TryGetValue(headerColumn, out var value) && value is not null
        ? Convert.ToString(value, CultureInfo.InvariantCulture)?.Trim() ?? string.Empty
        : string.Empty;

    private decimal of_calc_staffelpreis(long al_row, decimal ac_menge)
    {
        var row = dw[al_row];
        // A tier applies when the quantity reaches a positive mengeN and preisN is set.
        bool Step(int n) => ac_menge >= (row.Dec("menge" + n) ?? 0) && row.Dec("preis" + n) is not null && Pb.Nz(row.Dec("menge" + n), 0) > 0;
        // The quantity is rounded up to the order multiple, e.g. 7 with multiple 5 becomes 10.
        if (Pb.Nz(row.Dec("ordrmulti"), 0) > 0 && ac_menge > 0 && ac_menge % row.Dec("ordrmulti")!.Value != 0)
            ac_menge += row.Dec("ordrmulti")!.Value - ac_menge % row.Dec("ordrmulti")!.Value;

        // Actual-price mode bypasses the tiers except in batch calculation. The second valuation
        // defaults to "N", and the card code is passed only when a special price is active.
        if (il_actualprice == 1 && !ib_batchkalk)
            return env.ActualPrices.Get(
                row.Str("st_itemcode")!,
                Text("KALK_BEWERTUNG"),
                Text("KALK_BEWERTUNG2") is { Length: > 0 } second ? second : "N",
                row.Str("whscode"),
                ac_menge,
                env.SpecialPrice > 0 ? row.Str("cardcode") : null,
                env.BlanketAgreementPrice == 1);

        decimal? price;
        // Tiers are tested from highest to lowest, so the highest reached tier wins: with menge2
        // 100, menge3 500 and quantity 300, preis2 is used.
        if (Step(8)) price = row.Dec("preis8");
        else if (Step(7)) price = row.Dec("preis7");
        else if (Step(6)) price = row.Dec("preis6");
        else if (Step(5)) price = row.Dec("preis5");
        else if (Step(4)) price = row.Dec("preis4");
        else if (Step(3)) price = row.Dec("preis3");
        else if (Step(2)) price = row.Dec("preis2");
        else if (ac_menge >= (row.Dec("menge1") ?? 0) && row.Dec("preis1") is not null && (Pb.Ne(row.Dec("preis1"), 0) || row.Dec("menge2") > 0) && row.Dec("preis1") is not null && row.Dec("menge1") is not null)
            price = row.Dec("preis1");
        else
            price = row.Dec("st_ekpreis");
        // A missing price yields 0.
        return price ?? 0;
    }

    private void of_nummerierung()
    {
        if (dw.RowCount == 0)
            return;
        // With no display unit set, the first row's consumption unit is used and then stored on
        // row 1.
        if (string.IsNullOrEmpty(is_displayunit))
            is_displayunit = dw[1].Str("st_me_verbrauch");
        dw[1].Set("ag_ag_id", is_displayunit);
    }
}
