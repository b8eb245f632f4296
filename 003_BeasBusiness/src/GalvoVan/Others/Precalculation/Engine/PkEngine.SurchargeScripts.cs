/*
 * Parses surcharge schema text into PkSurcharge lists, writes them back, totals surcharge rows
 * into sum rows and runs surcharge scripts against the costing rows in dw. String2Array splits
 * CRLF lines of TAB-separated attributes into surcharges and then assigns each one a summing range
 * from its position relative to the first Art 200 line, the first manufacturing-range line and the
 * first Art 202 line. Array2String writes the list back in the same key format, taking its decimal
 * separator from an existing list. of_calc_script runs a script whose variable lookups go through
 * of_convert and DataWindowValue for one calculated row, and stores the results in the surcharge
 * and, optionally, in a dw row.
 */
using BeasBusiness.Others.Scripting;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkEngine
{
    /// <summary>Bearbeitungsschritt: Factory of_calc_gesamt_zuschlag (dw_costing).</summary>
    private void of_calc_gesamt_zuschlag()
    {
        (decimal? gk, decimal? vk) sumAll = (0m, 0m);  // Bereich > 1 oder ohne Bereich
        (decimal? gk, decimal? vk) sumX = (0m, 0m);    // Bereich 0 und 1

        // Rows are 1-based, as dw[row] and dw.RowCount use them. The totals only grow in row order
        // and are never reset, so each Art 202 row receives everything from active Art 2 rows
        // above it, including rows already counted by an earlier 202 row.
        for (long row = 1; row <= dw.RowCount; row++)
        {
            PkRow r = dw[row];
            long art = Art(row);

            // A row only adds to the totals when Pb.Nz with fallback 1 yields 1 for aktiv_wert1.
            if (art == 2 && Pb.Nz(r.Dec("aktiv_wert1"), 1) == 1)
            {
                // Ranges 0 and 1 go to sumX and all other values go to sumAll; an Art 202 row is
                // always given sumAll plus sumX, so the written totals are the same either way.
                if (Pb.ToLong(r.Dec("ges_bereich")) is >= 0 and <= 1)
                {
                    // These are lifted decimal? additions: once a price is null, that total stays
                    // null for every later 202 row.
                    sumX.gk += r.Dec("preis4");
                    sumX.vk += r.Dec("preis3");
                }
                else
                {
                    sumAll.gk += r.Dec("preis4");
                    sumAll.vk += r.Dec("preis3");
                }

                continue;
            }

            if (art == 202)
            {
                // preis3 receives the full-cost (vk) total and preis4 the marginal-cost (gk)
                // total, matching of_calc_script; with ii_staffel 2 the staffel copies go to hkvk2
                // and hkgk2.
                r.Set("preis3", sumAll.vk + sumX.vk);
                r.Set("preis4", sumAll.gk + sumX.gk);
                r.Set("hkvk" + ii_staffel, sumAll.vk + sumX.vk);
                r.Set("hkgk" + ii_staffel, sumAll.gk + sumX.gk);
            }
        }
    }

    /// <summary>Bearbeitungsschritt: Factory of_string2array (dw_costing).</summary>
    internal static List<PkSurcharge> String2Array(string ls_schemadetail)
    {
        // Zeilen "<attr>=<value>[<TAB><attr>=<value>]*", getrennt durch CRLF;
        // unbekannte Attribute werden ignoriert.
        const int li_undefined = -1;

        var lstr_zuschlag = new List<PkSurcharge>();
        // Each non-empty line becomes one surcharge with Row 0, so "art=2\tbez=X\r\nart=202\r\n"
        // yields two entries.
        foreach (string ls_zsl in ls_schemadetail.Split("\r\n"))
        {
            if (ls_zsl == "") { continue; }
            var z = new PkSurcharge { Row = 0 };
            lstr_zuschlag.Add(z);
            foreach (string attr in ls_zsl.Split('\t'))
            {
                // An attribute without '=' becomes a key with empty text. TrimEnd removes the '\r'
                // that Array2String writes before ps= and sb=, so "pf=3\r" still reads as 3.
                int i = attr.IndexOf('=');
                string key = i < 0 ? attr : attr[..i];
                string text = i < 0 ? string.Empty : attr[(i + 1)..].TrimEnd('\r');

                // Unknown keys are ignored, and a repeated key overwrites the earlier value. Both
                // the long and short name map to the same property; sb and summenbereich fill
                // Aufschlag.
                switch (key)
                {
                    case "art": z.Art = ParseLong(text); break;
                    case "bez": z.Bez = text; break;
                    case "buchnr_id" or "b": z.BuchnrId = ParseLong(text); break;
                    case "saveas" or "ss": z.Saveas = ParseLong(text); break;
                    case "bmp": z.Bmp = text; break;
                    case "farbe" or "f": z.Farbe = ParseLong(text); break;
                    case "bewertung" or "bw": z.Bewertung = ParseLong(text); break;
                    case "zeit": z.Zeit = ParseLong(text); break;
                    case "gpz" or "grenzkosten_pz": z.GkProzent = ParseDec(text); break;
                    case "vpz" or "vollkosten_pz": z.VkProzent = ParseDec(text); break;
                    case "gw" or "grenzkosten_wert": z.GkWert = ParseDec(text); break;
                    case "vw" or "vollkosten_wert": z.VkWert = ParseDec(text); break;
                    case "gs" or "grenzkosten_stueck": z.GkStueck = ParseDec(text); break;
                    case "vs" or "vollkosten_stueck": z.VkStueck = ParseDec(text); break;
                    case "bz" or "bezug": z.Bezug = ParseLong(text); break;
                    case "pb" or "prozentbezug": z.Prozentbezug = ParseLong(text); break;
                    case "pf" or "prozentbezugzufix": z.Prozentbezugzufix = ParseLong(text); break;
                    case "ps" or "prozentzuskonto": z.Prozentzuskonto = ParseLong(text); break;
                    case "sb" or "summenbereich": z.Aufschlag = ParseLong(text); break;
                    case "st" or "summenpreistyp": z.Summenpreisfeld = text; break;
                    case "td" or "timetype_id": z.TimetypeId = text; break;
                    case "preis1" or "p1": z.Preis1 = ParseDec(text); break;
                    case "preis2" or "p2": z.Preis2 = ParseDec(text); break;
                    case "preis3" or "p3": z.Preis3 = ParseDec(text); break;
                    case "preis4" or "p4": z.Preis4 = ParseDec(text); break;
                    case "scriptid": z.Scriptid = ParseLong(text); break;
                }
            }
        }

        // Erste Position einer Zeile mit Art 200 (b), des Fertigungsbereichs (c)
        // und der ersten Summenzeile mit Art 202 (d).
        int b = 0, c = 9999, d = 9999;
        // Positions are 1-based. b stays 0 without an Art 200 line, so p < b never holds. c and d
        // stay at 9999 when no matching line exists. c counts Art 2 lines with Bezug 6 or with a
        // parsed Aufschlag of 2, as well as any 201 or 202 line.
        for (int i = 0; i < lstr_zuschlag.Count; i++)
        {
            PkSurcharge s = lstr_zuschlag[i];
            int p = i + 1;
            if (s.Art == 200 && b == 0) { b = p; }
            if ((s.Art == 2 && s.Bezug == 6) || s.Art == 201 || s.Art == 202
                || (s.Art == 2 && s.Aufschlag == 2)) { c = Math.Min(c, p); }
            if (s.Art == 202 && d == 9999) { d = Math.Min(d, p); }
        }

        // Summenpreistyp der zuletzt gelesenen Summenzeile (Art 202).
        long ll_allsbezug = 0;
        // ll_allsbezug is updated on each 202 line and applies to that line and every later line
        // until the next 202 line. An unknown Summenpreisfeld keeps the previous code.
        for (int i = 0; i < lstr_zuschlag.Count; i++)
        {
            PkSurcharge z = lstr_zuschlag[i];
            int p = i + 1;
            if (z.Art == 202)
            {
                ll_allsbezug = z.Summenpreisfeld switch
                {
                    "H" => 3,
                    "S" => 4,
                    "N" => 5,
                    "B" => 6,
                    _ => ll_allsbezug,
                };
            }

            // Lines for which Pb.Ne does not report a difference from li_undefined keep their
            // parsed range. For b=3, c=5, d=7, positions 1–2 get 0, positions 3–4 get 1, positions
            // 5–6 get 2, and position 7 onward get the sum code or at least 3.
            if (Pb.Ne(z.Aufschlag, li_undefined))
            {
                if (p < b)
                {
                    z.Aufschlag = 0;
                }
                else if (p < c)
                {
                    z.Aufschlag = 1;
                }
                else if (p < d)
                {
                    z.Aufschlag = 2;
                }
                else if (ll_allsbezug > 0 && z.Prozentbezug == 0)
                {
                    // A line with pb=0 after a 202 line with st=S gets range 4, and this includes
                    // that 202 line itself.
                    z.Aufschlag = ll_allsbezug;
                }
                else
                {
                    // A parsed range below 3, or null, becomes 3; a parsed 5 stays 5.
                    z.Aufschlag = Math.Max(3, z.Aufschlag ?? 3);
                }
            }
        }

        return lstr_zuschlag;
    }

    /// <summary>Bearbeitungsschritt: Factory of_array2string (dw_costing).</summary>
    internal static string Array2String(List<PkSurcharge> lstr_zuschlag, string existing)
    {
        // L uses invariant formatting; a null value becomes an empty string.
        static string L(long? value) => Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        // Ausgabe mit sechs Dezimalstellen; Dezimaltrenner folgt der bestehenden Zuschlagsliste
        string sep = DecimalSeparator(existing);
        // N rounds half away from zero to six places, so 1.2345675 becomes "1.234568", and then
        // swaps the dot for the chosen separator. Null gives an empty field; most callers pass ??
        // 0, so those fields print 0.000000 instead.
        string N(decimal? value) => value == null
            ? string.Empty
            : Math.Round(value.Value, 6, MidpointRounding.AwayFromZero).ToString("0.000000", CultureInfo.InvariantCulture).Replace(".", sep);

        var sb = new System.Text.StringBuilder();
        foreach (PkSurcharge z in lstr_zuschlag)
        {
            // The short keys match the cases String2Array reads. zgk through hvk are written, but
            // String2Array has no cases for them. The "\r\t" before ps= and sb= attaches a '\r' to
            // the preceding value, which String2Array trims off. The final tab produces an empty
            // attribute that the parser ignores.
            sb.Append("bez=").Append(z.Bez)
              .Append("\tbmp=").Append(z.Bmp ?? "")
              .Append("\tf=").Append(L(z.Farbe ?? 0))
              .Append("\tart=").Append(L(z.Art))
              .Append("\tb=").Append(L(z.BuchnrId))
              .Append("\tbz=").Append(L(z.Bezug ?? 0))
              .Append("\tbw=").Append(z.Bewertung == null ? "" : L(z.Bewertung))
              .Append("\tzeit=").Append(L(z.Zeit ?? 0))
              .Append("\tss=").Append(L(z.Saveas ?? 0))
              .Append("\tpb=").Append(L(z.Prozentbezug))
              .Append("\tpf=").Append(L(z.Prozentbezugzufix))
              .Append("\r\t").Append("ps=").Append(L(z.Prozentzuskonto))
              .Append("\r\t").Append("sb=").Append(L(z.Aufschlag ?? 0))
              .Append("\tst=").Append(z.Summenpreisfeld ?? "")
              .Append("\ttd=").Append(z.TimetypeId ?? "")
              .Append("\tp1=").Append(N(z.Preis1 ?? 0))
              .Append("\tp2=").Append(N(z.Preis2 ?? 0))
              .Append("\tp3=").Append(N(z.Preis3 ?? 0))
              .Append("\tp4=").Append(N(z.Preis4 ?? 0))
              .Append("\tzgk=").Append(N(z.ZuschlagGk ?? 0))
              .Append("\tzvk=").Append(N(z.ZuschlagVk ?? 0))
              .Append("\tmgk=").Append(N(z.Mgk ?? 0))
              .Append("\tmvk=").Append(N(z.Mvk ?? 0))
              .Append("\tfgk=").Append(N(z.Fgk ?? 0))
              .Append("\tfvk=").Append(N(z.Fvk ?? 0))
              .Append("\thgk=").Append(N(z.Hgk ?? 0))
              .Append("\thvk=").Append(N(z.Hvk ?? 0))
              .Append("\tgpz=").Append(N(z.GkProzent))
              .Append("\tvpz=").Append(N(z.VkProzent))
              .Append("\tgw=").Append(N(z.GkWert))
              .Append("\tvw=").Append(N(z.VkWert))
              .Append("\tgs=").Append(N(z.GkStueck))
              .Append("\tvs=").Append(N(z.VkStueck))
              .Append("\tscriptid=").Append(L(z.Scriptid))
              .Append("\t").Append("\r\n");
        }
        return sb.ToString();
    }

    /// <summary>Dezimaltrenner aus einer bestehenden Zuschlagsliste (<c>.</c> oder <c>,</c>), Default <c>,</c>.</summary>
    internal static string DecimalSeparator(string existing)
    {
        // Only the first p1= value is inspected. "p1=1.500000\t" yields ".", while "p1=1,5" yields
        // ",". A null list, a list without p1=, or a value with no dot before the next tab or
        // comma all yield ",".
        if (existing != null)
        {
            int i = existing.IndexOf("p1=", StringComparison.Ordinal);
            if (i >= 0)
            {
                string rest = existing[(i + 3)..];
                int comma = rest.IndexOf(',');
                int dot = rest.IndexOf('.');
                int tab = rest.IndexOf('\t');
                if (dot >= 0 && (tab < 0 || dot < tab) && (comma < 0 || dot < comma))
                {
                    return ".";
                }
            }
        }
        return ",";
    }

    /// <summary>
    /// Empty or unparseable text yields 0, never null.
    /// </summary>
    private static long? ParseLong(string text)
        => long.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long v) ? v : 0;
    /// <summary>
    /// A comma is read as a decimal point, so "1,5" and "1.5" both give 1.5. "1,234.5" becomes
    /// "1.234.5", which fails to parse and gives 0.
    /// </summary>
    private static decimal? ParseDec(string text)
        => decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal v) ? v : 0;

    /// <summary>
    /// True when any dw row has art 2 and ag_anzls 99.
    /// </summary>
    public bool HasScripts
        => dw.Rows.Any(r => Pb.Eq(r.Dec("art"), 2) && Pb.Eq(r.Dec("ag_anzls"), 99));

    /// <summary>Ermittelt die Feldwerte eines Scriptzuschlags (Umsetzung von of_calc_script).</summary>
    private void of_calc_script(PkSurcharge z, long al_row, long ll_row)
    {
        // A missing Scriptid, or an id absent from env.Scripts, throws instead of leaving the
        // surcharge's values untouched.
        if (z.Scriptid is not { } scriptId || !env.Scripts.TryGetValue(scriptId, out string scriptText))
        {
            throw BeasScriptErrors.NotFound(z.Scriptid, z.Bez);
        }

        // Resolve captures al_row, so every variable the script reads is resolved against that
        // calculated row.
        var context = new BeasScriptContext((int)scriptId)
        {
            Resolve = name => of_convert(name, al_row, (int)scriptId),
            Sql = env.ScriptSql,
            Setup = SetupValue,
            User = env.ScriptHost.User,
            Language = env.ScriptHost.Language,
            Logger = env.ScriptHost.Logger,
        };
        // These names are defined before the run even if the script never assigns them; e_Row
        // passes the row number as invariant text.
        context.Set("fccost", "0");
        context.Set("mccost", "0");
        context.Set("description", "");
        context.Set("e_Row", al_row.ToString(CultureInfo.InvariantCulture));

        BeasScriptInterpreter.Run(scriptText, context);

        // fccost becomes the full-cost value and mccost the marginal-cost value; Fixwert is set to
        // 1 after every completed run.
        z.VkWert = context.Number("fccost");
        z.GkWert = context.Number("mccost");
        z.Fixwert = 1;

        // The description is copied only when evaluating row 1, and only onto the dw row named by
        // z.Row inside 1..RowCount; a Row of 0, as String2Array sets, skips it.
        if (al_row == 1)
        {
            string description = context.Get("description");
            if (description != "" && z.Row is { } row && row >= 1 && row <= dw.RowCount)
            {
                dw[row].Set("bez", description);
            }
        }

        // With ll_row ≤ 0 only the surcharge object is updated.
        if (ll_row > 0)
        {
            PkRow r = dw[ll_row];
            r.Set("ges_grenzkosten_wert", z.GkWert);
            r.Set("ges_vollkosten_wert", z.VkWert);
            r.Set("preis3", z.VkWert);   // Vollkosten_enr
            r.Set("preis4", z.GkWert);   // Grenzkosten_enr
        }
    }

    private string SetupValue(string name)
    {
        // ScriptSetup is searched before Setup, so its entry wins. Keys are trimmed and compared
        // case-insensitively; name itself is not trimmed. Null is returned when neither table has
        // the key.
        foreach (IReadOnlyDictionary<string, string> table in new IReadOnlyDictionary<string, string>[] { env.ScriptSetup, env.Setup })
        {
            foreach (KeyValuePair<string, string> entry in table)
            {
                if (string.Equals(entry.Key.Trim(), name, StringComparison.OrdinalIgnoreCase))
                {
                    return entry.Value;
                }
            }
        }

        return null;
    }

    /// <summary>of_convert: Auflösung der eingebetteten Kalkulationsvariablen.</summary>
    internal string of_convert(string name, long il_srow, int scriptId)
    {
        // Unlike Array2String's N, null counts as 0 here and the separator is always a dot.
        static string N(decimal? value) => Math.Round(value ?? 0, 6, MidpointRounding.AwayFromZero).ToString("0.000000", CultureInfo.InvariantCulture);

        // A missing or null header value gives "".
        string H(string column) => env.Header.TryGetValue(column, out object v) && v != null
            ? Convert.ToString(v, CultureInfo.InvariantCulture)?.Trim() ?? ""
            : "";

        PkRow r = dw[il_srow];
        // Lowercasing also affects embedded ids, so "TimeType.FC.AB" searches for TimetypeId "ab".
        string key = name.Trim().ToLowerInvariant();

        if (key.StartsWith("sum.", StringComparison.Ordinal))
        {
            // "sum.tool" selects "tool". If either operand of material is null, the lifted
            // subtraction is null and N prints 0.000000. Unknown names return null.
            return key[4..] switch
            {
                "material" => N(r.Dec("matkst") - r.Dec("st_fag_kosten")),
                "manufatcuring" => N(r.Dec("st_fag_kosten")),
                "materialoverheads" => N(r.Dec("st_ekpreis_vk")),
                "tool" => N(r.Dec("wik")),
                "mc.labor" => N(r.Dec("fertkst_gk")),
                "fc.labor" => N(r.Dec("fertkst_vk")),
                "mc.production" => N((r.Dec("fertkst_gk") ?? 0) + (r.Dec("matkst") ?? 0)),
                "fc.production" => N((r.Dec("fertkst_vk") ?? 0) + (r.Dec("matkst") ?? 0)),
                _ => null,
            };
        }

        if (key.StartsWith("timetype.", StringComparison.Ordinal))
        {
            // "timetype.fc.ab" splits into prop "fc" and id "ab". Without a second dot the id is
            // "", so only a time type with an empty id matches.
            string rest = key[9..];
            int dot = rest.IndexOf('.');
            string prop = dot < 0 ? rest : rest[..dot];
            string id = dot < 0 ? "" : rest[(dot + 1)..].Trim();

            PkTimeType ty = istr_timetype.FirstOrDefault(t => t.TimetypeId == id);
            if (ty == null)
            {
                return null;
            }

            decimal? value = prop switch
            {
                "fc" => ty.Vksum,
                "mc" => ty.Gksum,
                "fx" or "fix" => ty.Vksum - ty.Gksum,
                "trtime" or "timetr" => ty.ZeitTr,
                "timete" or "tetime" => ty.ZeitTe,
                "timetn" or "tntime" => ty.ZeitTn,
                "timeth" or "thtime" => ty.ZeitTh,
                "time" => ty.Zeit,
                "mctr" => ty.Gksumtr,
                "fctr" => ty.Vksumtr,
                "mcte" => ty.Gksumte,
                "fcte" => ty.Vksumte,
                "mctn" => ty.Gksumtn,
                "fctn" => ty.Vksumtn,
                "mcth" => ty.Gksumth,
                "fcth" => ty.Vksumth,
                "mcsurcharge" => ty.Gkadditional,
                "fcsurcharge" => ty.Vkadditional,
                "mcsurchargetr" => ty.GkadditionalTr,
                "fcsurchargetr" => ty.VkadditionalTr,
                "mcsurchargete" => ty.GkadditionalTe,
                "fcsurchargete" => ty.VkadditionalTe,
                "mcsurchargetn" => ty.GkadditionalTn,
                "fcsurchargetn" => ty.VkadditionalTn,
                "mcsurchargeth" => ty.GkadditionalTh,
                "fcsurchargeth" => ty.VkadditionalTh,
                "mcexternal" => ty.Gkfag,
                "fcexternal" => ty.Vkfag,
                _ => null,
            };
            // The result is null when the time type, the property or its value is missing.
            return value is { } v ? N(v) : null;
        }

        if (key.StartsWith("dw_1.", StringComparison.Ordinal))
        {
            // "dw_1.item.preis3.value" is passed on as "item.preis3.value".
            return DataWindowValue(key[5..], il_srow, scriptId);
        }

        // calc.itemcode always reads row 1 rather than il_srow; unknown names return null.
        return key switch
        {
            "calc.lotsize" => losgroesse is { } l ? BeasScriptValues.Text(l) : "",
            "calc.displayunit" => is_displayunit ?? "",
            "calc.line" => il_srow.ToString(CultureInfo.InvariantCulture),
            "calc.shortvariant" => env.ShortVariant ?? "",
            "calc.docentry" => H("BELNR_ID"),
            "calc.vri" => H("VRI"),
            "calc.version" => H("VERSIONS_NR"),
            "calc.stlitemcode" => H("StlItemCode"),
            "calc.routingid" => H("RoutingId"),
            "calc.precalcnr" => H("PRECALCNR"),
            "calc.cardcode" => H("KND_ID"),
            "calc.itemcode" => dw[1].Str("st_itemcode") ?? "",
            "calc.valuation" => H("KALK_BEWERTUNG"),
            "calc.valuation2" => H("KALK_BEWERTUNG2"),
            "calc.actualprice" => il_actualprice.ToString(CultureInfo.InvariantCulture),
            "calc.schema_id" => H("SCHEMA_ID"),
            "calc.specialprice" => H("SPECIALPRICE"),
            "calc.blanketagreementprice" => H("BLANKETAGREEMENTPRICE"),
            _ => null,
        };
    }

    private string DataWindowValue(string property, long calculatedRow, int scriptId)
    {
        if (property == "rowcount")
        {
            return dw.RowCount.ToString(CultureInfo.InvariantCulture);
        }
        if (property == "getrow")
        {
            return calculatedRow.ToString(CultureInfo.InvariantCulture);
        }
        if (!property.StartsWith("item.", StringComparison.Ordinal) || !property.EndsWith(".value", StringComparison.Ordinal))
        {
            return null;
        }

        // [5..^6] strips "item." and ".value", so "item.preis3:2.value" gives "preis3:2", which
        // reads column preis3 from row 2 instead of the calculated row.
        string column = property[5..^6];
        long row = calculatedRow;
        int colon = column.IndexOf(':');
        if (colon >= 0)
        {
            // A non-numeric row or one outside 1..RowCount throws rather than returning null.
            if (!long.TryParse(column[(colon + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out row)
                || row < 1 || row > dw.RowCount)
            {
                throw BeasScriptErrors.Failed(scriptId, $"the structure has no row {column[(colon + 1)..]} (dw_1 has {dw.RowCount} rows)");
            }

            column = column[..colon];
        }

        // An unknown column throws. A known decimal column that the row lacks yields "".
        if (!IsStructureColumn(column))
        {
            throw BeasScriptErrors.Failed(scriptId, $"the structure (dw_1) has no column '{column}'");
        }

        // The column was lowercased by of_convert, so matching against row keys ignores case.
        object value = dw[row].Values.FirstOrDefault(v => string.Equals(v.Key, column, StringComparison.OrdinalIgnoreCase)).Value;
        // Decimals and dates use the script value formatters, other formattable values use the
        // invariant culture, and null becomes "".
        return value switch
        {
            null => "",
            decimal number => BeasScriptValues.Text(number),
            DateTime datetime => BeasScriptDates.DateTimeText(datetime),
            IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString(),
        };
    }

    /// <summary>Spalte der Struktur (PkBuffer dw1): immer als Dezimal lesbar oder als Zeichenkette vorhanden.</summary>
    private bool IsStructureColumn(string column)
        => PkColumnTypes.Decimals.ContainsKey(column)
           || dw.Rows.Any(r => r.Values.Any(v => string.Equals(v.Key, column, StringComparison.OrdinalIgnoreCase)));
}
