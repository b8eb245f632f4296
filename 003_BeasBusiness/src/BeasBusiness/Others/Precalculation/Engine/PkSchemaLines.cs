/*
 * Builds, for a material group, the cost-type rows of a calculation schema and a matching
 * tab-separated text block. The schema is chosen first: the given id, else the `kalk_schema`
 * setting, else `Std`. A single query then reads the `BEAS_PK_TYPEN` rows of that schema, with the
 * group's `BEAS_MATGRP_ZUSCHLAG` values joined in. Each result row becomes one `PkRow` and one
 * chart line, built from the same values.
 */
using System.Globalization;
using System.Text;
using BeasBusiness.Data;
using BeasBusiness.Models.System.SystemSetting;
using BeasBusiness.Services.Repositories.System;

namespace BeasBusiness.Others.Precalculation.Engine;

internal static class PkSchemaLines
{
    /// <summary>
    /// Returns the schema id actually used, which may differ from `schemaId`, together with the
    /// rows and the chart text.
    /// </summary>
    public static async Task<(string Schema, List<PkRow> Rows, string Chart)> BuildAsync(
        BeasDbContext db,
        ISystemSettingsRepository settings,
        string group,
        string? schemaId,
        char separator,
        CancellationToken ct = default,
        Func<string, string>? translate = null)
    {
        // `summaryRange` only picks the `perc2` fallback; `siblings` and `level` are written
        // unchanged into every row.
        const decimal summaryRange = 6m;
        const decimal siblings = 1m;
        const decimal level = 2m;
        var sql = new PkSql(db);
        var rows = new List<PkRow>();
        // A whitespace-only id counts as empty, so the settings lookup runs.
        var schema = schemaId?.Trim() ?? "";
        if (schema == "")
            schema = (await settings.GetMapAsync(["kalk_schema"], null)).String("kalk_schema")?.Trim() ?? "";
        // Falls back to `Std` when no id is left or the COUNT of matching `BEAS_PK_SCHEMA` rows is
        // not positive; whether `Std` exists is not checked.
        if (schema == "" || Pb.Nz(PkSql.Dec((await sql.FirstAsync("SELECT COUNT(*) FROM \"BEAS_PK_SCHEMA\" WHERE \"SCHEMA_ID\" = {0}", ct, schema))?[0]), 0m) <= 0) schema = "Std";
        // The LEFT OUTER JOIN keeps type rows that have no group row. The `Z_` aliases keep the
        // joined columns apart from the type table's columns of the same name. `{1}` appears twice
        // and gets two parameters.
        var raw = await sql.RowsAsync("SELECT t.*, z.\"GRENZKOSTEN_PZ\" AS \"Z_GRENZKOSTEN_PZ\", z.\"VOLLKOSTEN_PZ\" AS \"Z_VOLLKOSTEN_PZ\", z.\"GRENZKOSTEN_WERT\" AS \"Z_GRENZKOSTEN_WERT\", z.\"VOLLKOSTEN_WERT\" AS \"Z_VOLLKOSTEN_WERT\" FROM \"BEAS_PK_TYPEN\" t LEFT OUTER JOIN \"BEAS_MATGRP_ZUSCHLAG\" z ON z.\"GRUPPE\" = {0} AND z.\"SCHEMA_ID\" = {1} AND z.\"BUCHNR_ID\" = t.\"BUCHNR_ID\" WHERE COALESCE(t.\"PKVORGABE\", 'N') = 'J' AND (t.\"ART\" = 2 OR (t.\"ART\" >= 200 AND t.\"ART\" <= 250)) AND t.\"SCHEMA_ID\" = {1} ORDER BY t.\"SORTIERUNG\"", ct, group, schema);
        var chart = new StringBuilder();

        // Fixed six decimals, then the point is swapped. For example, 1.5 with separator ',' gives
        // "1,500000".
        string P(decimal v) => v.ToString("0.000000", CultureInfo.InvariantCulture).Replace('.', separator);
        foreach (var row in raw)
        {
            // Keys absent from the row give null, as `RowsAsync` stores lowercased column names.
            decimal? N(string column) => PkSql.Dec(row.GetValueOrDefault(column));
            string? S(string column) => PkSql.Str(row.GetValueOrDefault(column));
            var range = N("summenbereich");
            // The group value wins over the type value, then 0. For example, a null
            // `z_grenzkosten_pz` with `grenzkosten_pz` 12.5 gives 12.5. The three lines below
            // follow the same pattern.
            var gkpz = N("z_grenzkosten_pz") ?? N("grenzkosten_pz") ?? 0m;
            var vkpz = N("z_vollkosten_pz") ?? N("vollkosten_pz") ?? 0m;
            var gkw = N("z_grenzkosten_wert") ?? N("grenzkosten_wert") ?? 0m;
            var vkw = N("z_vollkosten_wert") ?? N("vollkosten_wert") ?? 0m;
            var gks = N("grenzkosten_stueck") ?? 0m;
            var vks = N("vollkosten_stueck") ?? 0m;
            var perc = N("prozentbezugzufix") ?? 0m;
            // A null `prozentzuskonto` falls back to 1 or 0, decided by the `Pb.Eq` check of
            // `range` against `summaryRange` (6).
            var perc2 = N("prozentzuskonto") ?? (Pb.Eq(range, summaryRange) ? 1 : 0);
            var type = S("summenpreistyp") ?? "H";
            // The raw `bezeichnung` is still stored under "info", so the untranslated text is kept
            // beside the translated one.
            var text = translate is null ? S("bezeichnung") : translate(S("bezeichnung")!);
            var item = PkRow.New();
            item.Set("bez", text);
            item.Set("info", S("bezeichnung"));
            item.Set("bmpname", S("bitmap"));
            item.Set("farbe", N("farbe"));
            item.Set("s_open", 0m);
            item.Set("child", 0m);
            item.Set("siblings", siblings);
            item.Set("s_level", level);
            item.Set("aktiv_formel", S("visible_time"));
            // Missing `calc_precalc` or `calc_postcalc` values default to 1, not 0.
            item.Set("aktiv_wert1", N("calc_precalc") ?? 1m);
            item.Set("aktiv_wert2", N("calc_postcalc") ?? 1m);
            item.Set("pcostaktiv", N("buchnr_id"));
            item.Set("ges_grenzkosten_pz", gkpz);
            item.Set("ges_vollkosten_pz", vkpz);
            item.Set("ges_grenzkosten_wert", gkw);
            item.Set("ges_vollkosten_wert", vkw);
            item.Set("ges_grenzkosten_stueck", gks);
            item.Set("ges_vollkosten_stueck", vks);
            item.Set("ges_bereich", range);
            item.Set("ag_anzls", N("bezug"));
            item.Set("art", N("art"));
            item.Set("st_ekpreis_gk", N("preis1"));
            item.Set("st_ekpreis_vk", N("preis2"));
            item.Set("ag_grenzkosten", N("preis3"));
            item.Set("ag_vollkosten", N("preis4"));
            item.Set("ag_tl", N("prozentbezug"));
            item.Set("fag_priceje", perc);
            item.Set("fag_transportpricea", perc2);
            item.Set("st_ke", type);
            item.Set("timetype_id", S("timetype_id_or_group"));
            // The `udf1`–`udf4` values are passed as read, without conversion, under the keys
            // `udf_1`–`udf_4`.
            for (var i = 1; i <= 4; i++) item.SetValue($"udf_{i}", row.GetValueOrDefault($"udf{i}"));
            item.Set("typuser1", S("account_gk"));
            item.Set("typuser2", S("account_f"));
            item.Set("typuser3", S("account_vk"));
            item.Set("typuser4", S("account_wip"));
            // These two numbers are stored as text; null becomes "".
            item.Set("typuser5", PbNumber(N("account_soll")));
            item.Set("typuser6", PbNumber(N("saveas")));
            item.Set("ordrmulti", N("sortierung"));
            item.Set("costextented", N("scriptid") ?? 0m);
            rows.Add(item);
            // Each row adds key=value pairs, each followed by a tab, ending in CRLF. Counts and
            // ids use `PbNumber`; the cost and price fields use `P`, so only they carry
            // `separator`. A null `buchnr_id` or text appends nothing after its key.
            chart.Append("bez=").Append(text).Append('\t').Append("b=").Append(PbNumber(N("buchnr_id"))).Append('\t').Append("bmp=").Append(S("bitmap") ?? "").Append('\t').Append("f=")
                .Append(PbNumber(N("farbe") ?? 0m)).Append('\t').Append("art=").Append(PbNumber(N("art") ?? 0m)).Append('\t').Append("bz=").Append(PbNumber(N("bezug") ?? 0m)).Append('\t').Append("bw=").Append(PbNumber(N("calc_postcalc") ?? 1m)).Append('\t').Append("ss=").Append(PbNumber(N("saveas") ?? 0m)).Append('\t').Append("pb=").Append(PbNumber(N("prozentbezug") ?? 0m)).Append('\t').Append("pf=").Append(PbNumber(perc)).Append('\t').Append("ps=").Append(PbNumber(perc2)).Append('\t').Append("sb=").Append(PbNumber(range ?? 0m)).Append('\t').Append("st=").Append(type).Append('\t').Append("td=").Append(S("timetype_id_or_group") ?? "").Append('\t').Append("gpz=").Append(P(gkpz)).Append('\t').Append("vpz=").Append(P(vkpz)).Append('\t').Append("gw=").Append(P(gkw)).Append('\t').Append("vw=").Append(P(vkw)).Append('\t').Append("gs=").Append(P(gks)).Append('\t').Append("vs=").Append(P(vks)).Append('\t').Append("p1=").Append(P(N("preis1") ?? 0m)).Append('\t').Append("p2=").Append(P(N("preis2") ?? 0m)).Append('\t').Append("p3=").Append(P(N("preis3") ?? 0m)).Append('\t').Append("p4=").Append(P(N("preis4") ?? 0m)).Append('\t').Append("scriptid=").Append(PbNumber(N("scriptid") ?? 0m)).Append('\t').Append("\r\n");
        }
        return (schema, rows, chart.ToString());
    }
    /// <summary>
    /// Invariant culture, up to twelve decimals, trailing zeros dropped. For example, 2.50 gives
    /// "2.5" and 3.000 gives "3".
    /// </summary>
    static string PbNumber(decimal? value) => value?.ToString("0.############", CultureInfo.InvariantCulture) ?? "";
}
