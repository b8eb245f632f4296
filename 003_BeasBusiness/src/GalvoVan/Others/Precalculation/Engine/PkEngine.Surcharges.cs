/*
 * Works out the surcharge scheme of one row of dw for the columns suffixed with ii_staffel. It
 * fills each copied surcharge entry's base amounts from the row's cost columns, weights, freight
 * tables or time types. It then walks the entries in scheme order, adding pending material,
 * manufacturing and overall surcharges into running totals whenever a subtotal line is reached.
 * Every amount is carried as a Vk and a Gk value, which go to ges_vollkosten_wert and
 * ges_grenzkosten_wert. Article-level entries then split a sale price into margins, the entries
 * are serialised into schemadetail and up to 25 user formulas are filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeasBusiness.Others.Precalculation;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkEngine
{
    /// <summary>
    /// al_row picks the row of dw and also switches behaviour. Row 1 uses ic_staffelmenge as its
    /// quantity and writes intermediate values to the surcharges' own rows. Other rows use
    /// ac_quantity and write totals to themselves. The method only ever sets ab_mansaleprice to
    /// true, when an Art 210 entry finds a non-zero preset price, so any false value comes from the
    /// caller. astr_zuschlag is read only through Copy.
    /// </summary>
    private void of_calc_zuschlag
(
        long           al_row,
        List<PkSurcharge> astr_zuschlag,
        decimal?       ac_quantity,
        ref bool       ab_mansaleprice
    )
    {
        // UNIT is both the default quantity and the per-piece multiplier. PERCENT turns percentage
        // fields into factors, e.g. 200 / PERCENT * 15 = 30.
        const int UNIT    = 1;
        const int PERCENT = 100;

        // ==========================================================
        // Lokale Summen
        // ==========================================================
        decimal? cgesvk       = 0m;
        // cges*, cmat* and cfert* are the running overall, material and manufacturing totals, each
        // as a Vk/Gk pair. They grow only when a subtotal line folds in the pending amounts
        // declared below.
        decimal? cgesgk       = 0m;
        decimal? chkvk        = 0m;
        decimal? chkgk        = 0m;
        // Snapshots of the overall totals taken at subtotal lines with Aufschlag 4, 5 and 6. An
        // Art 210 entry picks one of them as its reference cost by Bezug. cgk6/cvk6 are
        // overwritten with the final totals after the loop.
        decimal? cgk4         = 0m;
        decimal? cvk4         = 0m;
        decimal? cgk5         = 0m;
        decimal? cvk5         = 0m;
        decimal? cgk6         = 0m;
        decimal? cvk6         = 0m;
        decimal? cmatvk       = 0m;
        decimal? cmatgk       = 0m;
        // Pending surcharges: cmatzus*, cfertzus* and chk* collect material, manufacturing and
        // overall surcharges until the next subtotal line adds them to the running totals and
        // resets them to 0.
        decimal? cmatzusvk    = 0m;
        decimal? cmatzusgk    = 0m;
        // Reference cost pair chosen by the last Art 210 entry; Art 215, 220 and 225 subtract it
        // from the sale price.
        decimal? zuschlaggk   = 0m;
        decimal? zuschlagvk   = 0m;
        decimal? cfertvk      = 0m;
        decimal? cfertgk      = 0m;
        decimal? cfertzusvk   = 0m;
        decimal? cfertzusgk   = 0m;
        decimal? czusvk       = 0m;
        decimal? czusgk       = 0m;
        decimal? cvkgk        = 0m;
        decimal? cvkvk        = 0m;
        // fgkzusgesamt holds the sale price fixed by Art 210, and czussumme the Art 212 amounts
        // taken out of it since then; both carry over between entries of the article-level loop.
        decimal? fgkzusgesamt = 0m;
        decimal? czussumme    = 0m;

        // Slots addressed by Saveas: values 1 and 2 use slots 1 and 2, values 10 to 19 use slots 3
        // to 12.
        decimal?[] csaveasvk = new decimal?[13];
        decimal?[] csaveasgk = new decimal?[13];

        // Only slots 1 to 6 start at 0; the user formulas read slots 3 to 6, that is Saveas 10 to
        // 13.
        for (int i = 1; i <= 6; i++)
        {
            csaveasvk[i] = 0m;
            csaveasgk[i] = 0m;
        }

        // The loops below change fields of each entry, so they work on the objects returned by
        // Copy rather than on the entries of astr_zuschlag.
        var str_zuschlag = astr_zuschlag
            .Select(z => z.Copy())
            .ToList();

        var pos = dw[al_row];
        // A zero tier quantity is replaced by 1 in the field itself, so later calls see 1 as well.
        // The same guard on ac_quantity keeps the divisions by n_mge defined.
        if (ic_staffelmenge == 0m) ic_staffelmenge = 1m;
        if (Pb.Eq(ac_quantity, 0m)) ac_quantity = UNIT;

        // Fixed values (VkWert, GkWert) are spread over n_mge: row 1 divides by the tier quantity,
        // other rows by their own quantity. Example: VkWert 50 with ac_quantity 10 adds 5 per
        // unit.
        decimal? n_mge        = al_row == 1 ? ic_staffelmenge : ac_quantity;
        // Per-piece amounts (VkStueck, GkStueck) are multiplied by n_mgeout, which is 1, so they
        // enter unscaled.
        decimal? n_mgeout     = UNIT;
        var llarticlelevel    = Lvl(al_row);
        // Used only for Bezug 0, whose stored values are multiplied by it; 0 is turned into 1 so
        // those values are not wiped out.
        var lodivider         = Rech(llarticlelevel).WoSplits;
        if (lodivider == 0) lodivider = 1;

        // ==========================================================
        // Null-Defaults
        // ==========================================================
        of_isnullcol(al_row, "matkst", 0m);
        of_isnullcol(al_row, "st_ekpreis_vk", 0m);
        of_isnullcol(al_row, "st_ekpreis_gk", 0m);
        of_isnullcol(al_row, "fertkst_vk", 0m);
        of_isnullcol(al_row, "fertkst_gk", 0m);
        of_isnullcol(al_row, "wik", 0m);

        // First pass: by Bezug, each entry gets its base VkWert/GkWert. Where a case supplies a
        // value, Fixwert becomes 1 and the percentages 0, so the second pass uses the value as an
        // absolute amount instead of applying percentages.
        foreach (var zus in str_zuschlag)
        {
            // Fixwert is reset for every entry, and only the cases below that supply a value turn
            // it back to 1. An unmatched Bezug 50/51 or a Bezug 0 entry, for example, stays
            // percentage-based.
            zus.Fixwert = 0L;

            switch (zus.Bezug.GetValueOrDefault())
            {
                // Bezug 3 is matkst minus st_fag_kosten. Example: matkst 120 and st_fag_kosten 20
                // give 100 for both VkWert and GkWert. Bezug 1, 2, 4 and 6 below each copy a
                // single column in the same way.
                case 3:
                    zus.VkWert = Pb.Nz(
                        pos.Dec("matkst") - pos.Dec("st_fag_kosten"),
                        0m);
                    zus.GkWert = Pb.Nz(
                        pos.Dec("matkst") - pos.Dec("st_fag_kosten"),
                        0m);
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Fixwert = 1L;
                    break;

                case 6:
                    zus.VkWert = Pb.Nz(pos.Dec("fertkst_vk"), 0m);
                    zus.GkWert = Pb.Nz(pos.Dec("fertkst_gk"), 0m);
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Fixwert = 1L;
                    break;

                case 1:
                    zus.VkWert = Pb.Nz(pos.Dec("st_ekpreis_vk"), 0m);
                    zus.GkWert = Pb.Nz(pos.Dec("st_ekpreis_gk"), 0m);
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Fixwert = 1L;
                    break;

                case 2:
                    zus.VkWert = pos.Dec("wik");
                    zus.GkWert = pos.Dec("wik");
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Fixwert = 1L;
                    break;

                case 4:
                    zus.VkWert = pos.Dec("st_fag_kosten");
                    zus.GkWert = pos.Dec("st_fag_kosten");
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Fixwert = 1L;
                    break;

                // Bezug 10 and 11 charge by weight. The weight over st_gewicht_umr is rescaled
                // with ic_gewicht_umr and priced with Preis1 (Gk) or Preis2 (Vk), combined through
                // Pb.Max with Preis3 or Preis4, then spread over ic_staffelmenge. Example: weight
                // 50, st_gewicht_umr 1000, ic_gewicht_umr 1000 and Preis1 2 give 100 before
                // Pb.Max.
                case 10:
                case 11:
                {
                    zus.Fixwert = 1L;

                    if (zus.Bezug == 10)
                    {
                        // Bezug 10 uses net weight st_gewicht, and only when the conversion factor
                        // is positive; otherwise both values keep what the entry already held.
                        if (pos.Dec("st_gewicht_umr") is decimal v1 && v1 > 0m)
                        {
                            zus.GkWert = Pb.Max(
                                (pos.Dec("st_gewicht") / pos.Dec("st_gewicht_umr")) * ic_gewicht_umr * zus.Preis1,
                                zus.Preis3) / ic_staffelmenge;
                        }

                        if (pos.Dec("st_gewicht_umr") is decimal v2 && v2 > 0m)
                        {
                            zus.VkWert = Pb.Max(
                                (pos.Dec("st_gewicht") / pos.Dec("st_gewicht_umr")) * ic_gewicht_umr * zus.Preis2,
                                zus.Preis4) / ic_staffelmenge;
                        }
                    }
                    else
                    {
                        // Bezug 11 uses gross weight in the same way. A zero conversion factor
                        // leaves the values as they were.
                        if (pos.Dec("st_gewicht_umr") != 0m)
                        {
                            zus.GkWert = Pb.Max(
                                (pos.Dec("st_gewichtbr") / pos.Dec("st_gewicht_umr")) * ic_gewicht_umr * zus.Preis1,
                                zus.Preis3) / ic_staffelmenge;

                            zus.VkWert = Pb.Max(
                                (pos.Dec("st_gewichtbr") / pos.Dec("st_gewicht_umr")) * ic_gewicht_umr * zus.Preis2,
                                zus.Preis4) / ic_staffelmenge;
                        }
                    }

                    zus.GkProzent = 0;
                    zus.VkProzent = 0;

                    // On row 1 the position's weight columns are copied to the surcharge's own row
                    // of dw, indexed by zus.Row (0 when unset).
                    if (al_row == 1)
                    {
                        var p = dw[zus.Row.GetValueOrDefault()];
                        p.Set("st_gewicht", pos.Dec("st_gewicht"));
                        p.Set("st_gewichtbr", pos.Dec("st_gewichtbr"));
                        p.Set("st_gewicht_me", pos.Str("st_gewicht_me"));
                        p.Set("st_gewicht_umr", pos.Dec("st_gewicht_umr"));
                    }
                    break;
                }

                // Bezug 12 is freight and is computed only on row 1. On other rows GkWert keeps
                // the entry's stored value and VkWert is set equal to it.
                case 12:
                {
                    zus.Fixwert = 1L;

                    if (al_row == 1)
                    {
                        long rn = zus.Row.GetValueOrDefault();
                        var p = dw[rn];
                        p.Set("st_gewicht", Pb.Nz(pos.Dec("st_gewicht"), 0m));
                        p.Set("st_gewichtbr", Pb.Nz(pos.Dec("st_gewichtbr"), 0m));
                        p.Set("st_gewicht_me", Pb.Nz(pos.Str("st_gewicht_me"), is_gewicht_me));
                        p.Set("st_gewicht_umr", Pb.Nz(pos.Dec("st_gewicht_umr"), ic_gewicht_umr));

                        // The house key comes from st_znr and the distance from st_menge_lager of
                        // the surcharge's row. The weight adds that row's menge column for the
                        // current tier to the weight just copied onto it.
                        string house = p.Str("st_znr")?.Trim();
                        long distance = Pb.ToLong(p.Dec("st_menge_lager")).GetValueOrDefault();
                        decimal lcmenge = Pb.Nz(p.Dec($"menge{ii_staffel}"), 0m);

                        decimal? weight = lcmenge + p.Dec("st_gewicht");

                        // House rate: among rows for this house whose weight threshold (Item2) is
                        // at most the weight, the one with the highest threshold wins. Example:
                        // thresholds 0, 100 and 500 with weight 250 pick the 100 row. No match
                        // gives null.
                        var freight = env.FreightHouseRates
                            .Where(x => x.Item1 == house && x.Item2 <= weight)
                            .OrderByDescending(x => x.Item2)
                            .Select(x => (decimal?)x.Item3)
                            .FirstOrDefault();

                        // Distance rate: the row with the highest distance threshold not above the
                        // distance wins, and among those the highest weight threshold not above
                        // the weight; no match gives null.
                        var shipping = env.FreightDistances
                            .Where(x => x.Item1 <= distance && x.Item2 <= weight)
                            .OrderByDescending(x => x.Item1)
                            .ThenByDescending(x => x.Item2)
                            .Select(x => (decimal?)x.Item3)
                            .FirstOrDefault();

                        // Both rates plus the row's tier price preis{ii_staffel}, spread over
                        // ic_staffelmenge. Example: rates 40 and 25 plus a tier price of 35 over a
                        // tier quantity of 10 give 10.
                        zus.GkWert =
                            (Pb.Nz(freight, 0m)
                                + Pb.Nz(shipping, 0m)
                                + Pb.Nz(p.Dec($"preis{ii_staffel}"), 0m))
                             / ic_staffelmenge;
                    }

                    zus.VkWert = zus.GkWert;
                    break;
                }

                // Bezug 50/51 take the first time type whose TimetypeId equals the entry's
                // TimetypeId trimmed and lower-cased; the stored rtbl id is compared as is. Bezug
                // 50 uses the sums, 51 the additional amounts. With no match the entry keeps its
                // values and Fixwert 0.
                case 50:
                case 51:
                    foreach (var rtbl in istr_timetype)
                    {
                        if (rtbl.TimetypeId == (Pb.Nz(zus.TimetypeId, "").Trim().ToLowerInvariant()))
                        {
                            if (zus.Bezug == 50)
                            {
                                zus.VkWert = rtbl.Vksum;
                                zus.GkWert = rtbl.Gksum;
                            }
                            else
                            {
                                zus.VkWert = rtbl.Vkadditional;
                                zus.GkWert = rtbl.Gkadditional;
                            }

                            zus.GkProzent = 0;
                            zus.VkProzent = 0;
                            zus.Zeit = Pb.ToLong(rtbl.Zeit);
                            zus.Fixwert = 1L;
                            break;
                        }
                    }
                    break;

                // Bezug 60/61 start from 0 and add up every time type whose group, looked up in
                // env.TimeTypeGroups, matches the entry's TimetypeId after both are trimmed and
                // lower-cased. Their times are summed too. With no match the entry stays a fixed
                // 0.
                case 60:
                case 61:
                    zus.VkWert = 0;
                    zus.GkWert = 0;
                    zus.GkProzent = 0;
                    zus.VkProzent = 0;
                    zus.Zeit = 0;
                    zus.Fixwert = 1L;

                    foreach (var rtbl in istr_timetype)
                    {
                        env.TimeTypeGroups.TryGetValue(rtbl.TimetypeId, out var groupRaw);

                        if (Pb.Eq(groupRaw?.Trim().ToLowerInvariant(), zus.TimetypeId?.Trim().ToLowerInvariant()))
                        {
                            if (zus.Bezug == 60)
                            {
                                zus.VkWert = zus.VkWert + rtbl.Vksum;
                                zus.GkWert = zus.GkWert + rtbl.Gksum;
                            }
                            else
                            {
                                zus.VkWert = zus.VkWert + rtbl.Vkadditional;
                                zus.GkWert = zus.GkWert + rtbl.Gkadditional;
                            }

                            zus.Zeit = Pb.ToLong(zus.Zeit + rtbl.Zeit);
                        }
                    }
                    break;

                // Bezug 0 keeps its own stored values, scaled by lodivider. Example: VkWert 3 with
                // a divider of 4 becomes 12.
                case 0:
                    zus.VkWert = zus.VkWert * lodivider;
                    zus.GkWert = zus.GkWert * lodivider;
                    break;
            }

            // On row 1 every entry with Bezug 1 or higher writes its computed values, percentages
            // and time to its own row, plus the position's matkst and st_fag_kosten. A null Bezug
            // fails this test.
            if (zus.Bezug >= 1L && al_row == 1)
            {
                var p = dw[zus.Row.GetValueOrDefault()];
                p.Set("ges_grenzkosten_wert", zus.GkWert);
                p.Set("ges_vollkosten_wert", zus.VkWert);
                p.Set("ges_grenzkosten_pz", zus.GkProzent);
                p.Set("ges_vollkosten_pz", zus.VkProzent);
                p.Set("matkst", pos.Dec("matkst"));
                p.Set("st_fag_kosten", pos.Dec("st_fag_kosten"));
                p.Set("ag_te", zus.Zeit);
            }
        }

        // Die eigentliche Summenschleife
        for (int h = 0; h < str_zuschlag.Count; h++)
        {
            // Second pass, in scheme order. Order matters, because each percentage uses the totals
            // reached so far. Example: an Art 2 Bezug 3 line of 100 (Aufschlag 1), then subtotal
            // Art 200 (Aufschlag 1), then a 10 % material line with Bewertung 1. This gives cmatvk
            // 100 and a surcharge of 10, and the next subtotal lifts cmatvk to 110.
            var str_actzus = str_zuschlag[h];
            long aufschlag = str_actzus.Aufschlag.GetValueOrDefault();

            // Subtotal lines. Aufschlag 0/1 folds the pending material amounts into both the
            // material and overall totals, and 2 folds manufacturing the same way. Any other value
            // folds all three pending pairs into the overall totals only.
            if (str_actzus.Art is >= 200L and <= 204L or 210L or 215L or 220L or 225L)
            {
                if (aufschlag is 0L or 1L)
                {
                    cgesvk += cmatzusvk;
                    cgesgk += cmatzusgk;
                    cmatvk += cmatzusvk;
                    cmatgk += cmatzusgk;
                    cmatzusvk = 0m;
                    cmatzusgk = 0m;
                }
                else if (aufschlag == 2L)
                {
                    cgesvk += cfertzusvk;
                    cgesgk += cfertzusgk;
                    cfertvk += cfertzusvk;
                    cfertgk += cfertzusgk;
                    cfertzusvk = 0m;
                    cfertzusgk = 0m;
                }
                else
                {
                    cgesvk += Pb.Nz(chkvk + cfertzusvk + cmatzusvk, 0m);
                    cgesgk += Pb.Nz(chkgk + cfertzusgk + cmatzusgk, 0m);

                    chkvk = 0m;
                    chkgk = 0m;
                    cfertzusvk = 0m;
                    cfertzusgk = 0m;
                    cmatzusvk = 0m;
                    cmatzusgk = 0m;

                    // Aufschlag 4, 5 or 6 also snapshots the overall totals for the reference
                    // choice of Art 210 entries.
                    switch (str_actzus.Aufschlag)
                    {
                        case 4L:
                            cgk4 = Pb.Nz(cgesgk, 0m);
                            cvk4 = Pb.Nz(cgesvk, 0m);
                            break;

                        case 5L:
                            cgk5 = Pb.Nz(cgesgk, 0m);
                            cvk5 = Pb.Nz(cgesvk, 0m);
                            break;

                        case 6L:
                            cgk6 = Pb.Nz(cgesgk, 0m);
                            cvk6 = Pb.Nz(cgesvk, 0m);
                            break;
                    }
                }

                // These fields are overwritten at the end of the iteration with the totals plus
                // whatever is still pending.
                str_actzus.Mgk = cmatgk;
                str_actzus.Mvk = cmatvk;
                str_actzus.Fgk = cfertgk;
                str_actzus.Fvk = cfertvk;
                str_actzus.Hgk = cgesgk;
                str_actzus.Hvk = cgesvk;
            }

            // An Art 2 manufacturing line met before any manufacturing total exists first folds
            // the pending manufacturing amount (e.g. from a Bezug 6 line), so its percentage has a
            // base. The Gk and Vk sides are checked separately.
            if (str_actzus.Art == 2L && Pb.Eq(cfertgk, 0m))
            {
                if (cfertzusgk > 0m && str_actzus.Aufschlag == 2L)
                {
                    cgesgk += cfertzusgk;
                    cfertgk += cfertzusgk;
                    cfertzusgk = 0m;
                }
            }

            if (str_actzus.Art == 2L && Pb.Eq(cfertvk, 0m))
            {
                if (cfertzusvk > 0m && str_actzus.Aufschlag == 2L)
                {
                    cgesvk += cfertzusvk;
                    cfertvk += cfertzusvk;
                    cfertzusvk = 0m;
                }
            }

            // Only Art 2 lines compute a surcharge. Every other line, including subtotal lines,
            // skips the rest of the iteration, so it also skips the total and Saveas updates
            // below.
            if (str_actzus.Art != 2L)
            {
                continue;
            }

            long rowIndex = str_actzus.Row.GetValueOrDefault();
            // Values for row 1 go to the entry's own row; a Row outside 1..RowCount gets a
            // PkRow.New() object instead of a row of dw.
            var ro = rowIndex >= 1 && rowIndex <= dw.RowCount ? dw[rowIndex] : PkRow.New();

            // An entry with a Bezug uses its prepared values, so a position-based percentage is
            // switched off for it.
            if (str_actzus.Bezug.GetValueOrDefault() > 0L) str_actzus.Prozentbezug = 0L;

            // Prozentbezug 1, 3 and 4 take the percentage of position columns instead of running
            // totals: matkst minus st_fag_kosten, st_fag_kosten, or matkst. Prozentbezug 2 uses
            // fertkst_vk/fertkst_gk. Any other value falls to the running-total logic.
            switch (str_actzus.Prozentbezug)
            {
                case 1L:
                case 3L:
                case 4L:
                {
                    decimal? rval = str_actzus.Prozentbezug switch
                    {
                        1L => pos.Dec("matkst") - pos.Dec("st_fag_kosten"),
                        3L => pos.Dec("st_fag_kosten"),
                        _ => pos.Dec("matkst"),
                    };

                    // Percentage of the base, plus the fixed value spread over n_mge, plus the
                    // per-piece value. Example: base 200, VkProzent 5, VkWert 30, n_mge 10 and
                    // VkStueck 1 give 10 + 3 + 1 = 14.
                    czusvk = rval / PERCENT * Pb.Nz(str_actzus.VkProzent, 0m)
                        + Pb.Nz(str_actzus.VkWert, 0m) / n_mge
                        + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;

                    czusgk = rval / PERCENT * Pb.Nz(str_actzus.GkProzent, 0m)
                        + Pb.Nz(str_actzus.GkWert, 0m) / n_mge
                        + Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout;

                    // Prozentbezugzufix turns the pair into a difference: Gk becomes Vk minus Gk
                    // and Vk becomes 0. Example: Vk 14 and Gk 9 become Gk 5 and Vk 0. The same
                    // rule recurs in every branch below.
                    if (str_actzus.Prozentbezugzufix == 1L)
                    {
                        czusgk = czusvk - czusgk;
                        czusvk = 0m;
                    }

                    str_actzus.ZuschlagGk = Pb.Nz(czusgk, 0m);
                    str_actzus.ZuschlagVk = Pb.Nz(czusvk, 0m);
                    break;
                }

                case 2L:
                {
                    czusvk = pos.Dec("fertkst_vk") / PERCENT * str_actzus.VkProzent
                        + str_actzus.VkWert / n_mge
                        + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;

                    czusgk = pos.Dec("fertkst_gk") / PERCENT * str_actzus.GkProzent
                        + str_actzus.GkWert / n_mge
                        + Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout;

                    if (str_actzus.Prozentbezugzufix == 1L)
                    {
                        czusgk = czusvk - czusgk;
                        czusvk = 0m;
                    }

                    str_actzus.ZuschlagGk = Pb.Nz(czusgk, 0m);
                    str_actzus.ZuschlagVk = Pb.Nz(czusvk, 0m);
                    break;
                }

                default:
                {
                    // Prozentbezug 0: the base is the running total of the group chosen by
                    // Aufschlag (0/1 material, 2 manufacturing, else overall).
                    if (aufschlag is 0L or 1L)
                    {
                        // Materialzuschlag
                        if (str_actzus.Bezug.GetValueOrDefault() == 3L)
                        {
                            // A Bezug 3 line sets the pending material amount outright rather than
                            // adding to it, so it acts as the material base that the next subtotal
                            // folds in. With Bewertung 1 it is also reported as this line's
                            // surcharge.
                            cmatzusvk = str_actzus.VkWert;
                            cmatzusgk = str_actzus.GkWert;

                            if (str_actzus.Bewertung == 1L)
                            {
                                czusvk = str_actzus.VkWert;
                                czusgk = str_actzus.GkWert;
                            }
                        }
                        else
                        {
                            // Fixwert 1 means the first pass produced an absolute amount, which is
                            // used as is. Otherwise the percentage of the material total plus the
                            // fixed and per-piece parts is applied.
                            if (str_actzus.Fixwert == 1L)
                            {
                                czusgk = Pb.Nz(str_actzus.GkWert, 0m);
                                czusvk = Pb.Nz(str_actzus.VkWert, 0m);
                            }
                            else
                            {
                                czusvk = cmatvk / PERCENT * Pb.Nz(str_actzus.VkProzent, 0m)
                                    + Pb.Nz(str_actzus.VkWert, 0m) / n_mge
                                    + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;

                                czusgk = cmatgk / PERCENT * Pb.Nz(str_actzus.GkProzent, 0m)
                                    + Pb.Nz(str_actzus.GkWert, 0m) / n_mge
                                    + Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout;
                            }

                            if (str_actzus.Prozentbezugzufix == 1L)
                            {
                                czusgk = czusvk - czusgk;
                                czusvk = 0m;
                            }

                            if (str_actzus.Bewertung == 1L)
                            {
                                cmatzusvk += czusvk;
                                cmatzusgk += czusgk;
                            }

                            // On row 1 the surcharge is also stored as a percentage of the
                            // material total, guarded against a zero total. Example: 10 on a
                            // material total of 200 stores 5.
                            if (al_row == 1)
                            {
                                if (cmatvk > 0m)
                                {
                                    ro.Set($"hkvk{ii_staffel}", czusvk / cmatvk * PERCENT);
                                }

                                if (cmatgk > 0m)
                                {
                                    ro.Set($"hkgk{ii_staffel}", czusgk / cmatgk * PERCENT);
                                }
                            }
                        }

                        str_actzus.ZuschlagGk = czusgk;
                        str_actzus.ZuschlagVk = czusvk;

                        // On row 1 the entry's row shows the material total before (preis1/preis2)
                        // and including (vkpreis1/vkpreis2) the pending material surcharges.
                        if (al_row == 1)
                        {
                            ro.Set("preis1", Pb.Round(cmatvk, 6));
                            ro.Set("preis2", Pb.Round(cmatgk, 6));
                            ro.Set("vkpreis1", Pb.Round(cmatvk + cmatzusvk, 6));
                            ro.Set("vkpreis2", Pb.Round(cmatgk + cmatzusgk, 6));
                        }
                    }
                    else if (aufschlag == 2L)
                    {
                        // Fertigungszuschlag
                        if (str_actzus.Bezug.GetValueOrDefault() == 6L)
                        {
                            // A Bezug 6 line reports the position's fertkst columns and adds them
                            // to the pending manufacturing amount whatever Bewertung says.
                            czusvk = pos.Dec("fertkst_vk");
                            czusgk = pos.Dec("fertkst_gk");
                            cfertzusvk += pos.Dec("fertkst_vk");
                            cfertzusgk += pos.Dec("fertkst_gk");
                        }
                        else
                        {
                            if (str_actzus.Fixwert == 1L)
                            {
                                czusgk = Pb.Nz(str_actzus.GkWert, 0m);
                                czusvk = Pb.Nz(str_actzus.VkWert, 0m);
                            }
                            else
                            {
                                // Percentage of the manufacturing total, plus the fixed value per
                                // n_mge and the per-piece value.
                                czusvk = cfertvk / PERCENT * str_actzus.VkProzent
                                    + str_actzus.VkWert / n_mge
                                    + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;

                                czusgk = cfertgk / PERCENT * str_actzus.GkProzent
                                    + str_actzus.GkWert / n_mge
                                    + Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout;
                            }

                            if (str_actzus.Prozentbezugzufix == 1L)
                            {
                                czusgk = czusvk - czusgk;
                                czusvk = 0m;
                            }

                            if (str_actzus.Bewertung == 1L)
                            {
                                cfertzusvk += czusvk;
                                cfertzusgk += czusgk;
                            }
                        }

                        str_actzus.ZuschlagGk = czusgk;
                        str_actzus.ZuschlagVk = czusvk;

                        if (al_row == 1)
                        {
                            ro.Set("preis1", Pb.Round(cfertvk, 6));
                            ro.Set("preis2", Pb.Round(cfertgk, 6));
                            ro.Set("vkpreis1", Pb.Round(cfertvk + cfertzusvk, 6));
                            ro.Set("vkpreis2", Pb.Round(cfertgk + cfertzusgk, 6));
                        }
                    }
                    else
                    {
                        // Zuschlag auf die Gesamtkosten
                        if (str_actzus.Prozentzuskonto == 1L)
                        {
                            // Prozentzuskonto grosses the overall total up, so the surcharge is
                            // that share of the result rather than of the base. Example: overall
                            // 100 and VkProzent 20 give 100 / 0.8 - 100 = 25, less the fixed and
                            // per-piece parts.
                            try
                            {
                                if (str_actzus.Fixwert == 1L)
                                {
                                    // With Fixwert 1 the stored value is itself the fraction:
                                    // GkWert 0.2 on 100 gives 25.
                                    czusgk = cgesgk / (1m - Pb.Nz(str_actzus.GkWert, 0m)) - cgesgk;
                                    czusvk = cgesvk / (1m - Pb.Nz(str_actzus.VkWert, 0m)) - cgesvk;
                                }
                                else
                                {
                                    czusvk = cgesvk / (UNIT - str_actzus.VkProzent / PERCENT)
                                        - str_actzus.VkWert / n_mge
                                        - Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout
                                        - cgesvk;

                                    czusgk = cgesgk / (UNIT - str_actzus.GkProzent / PERCENT)
                                        - str_actzus.GkWert / n_mge
                                        - Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout
                                        - cgesgk;
                                }
                            }
                            catch (DivideByZeroException)
                            {
                                // A divisor of exactly zero (100 %, or a fraction of 1) makes the
                                // decimal division throw, and the surcharge is then 0 on both
                                // sides.
                                czusgk = 0m;
                                czusvk = 0m;
                            }
                        }
                        else
                        {
                            // Plain overall surcharge: the absolute amount when Fixwert is 1, else
                            // the percentage of the overall total plus the fixed and per-piece
                            // parts.
                            if (str_actzus.Fixwert == 1L)
                            {
                                czusgk = Pb.Nz(str_actzus.GkWert, 0m);
                                czusvk = Pb.Nz(str_actzus.VkWert, 0m);
                            }
                            else
                            {
                                czusvk = cgesvk / PERCENT * str_actzus.VkProzent
                                    + str_actzus.VkWert / n_mge
                                    + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;

                                czusgk = cgesgk / PERCENT * str_actzus.GkProzent
                                    + str_actzus.GkWert / n_mge
                                    + Pb.Nz(str_actzus.GkStueck, 0m) * n_mgeout;
                            }
                        }

                        if (str_actzus.Prozentbezugzufix == 1L)
                        {
                            czusgk = czusvk - czusgk;
                            czusvk = 0m;
                        }

                        // With Bewertung 1 the surcharge becomes pending at overall level, and the
                        // next subtotal line whose Aufschlag is not 0, 1 or 2 folds it in. Without
                        // Bewertung 1 the amount is reported but added to no total.
                        if (str_actzus.Bewertung == 1L)
                        {
                            chkvk += czusvk;
                            chkgk += czusgk;
                        }

                        str_actzus.ZuschlagGk = czusgk;
                        str_actzus.ZuschlagVk = czusvk;

                        // The preis3/preis4 set here are replaced at the end of the iteration on
                        // row 1, where preis3 takes the Vk and preis4 the Gk surcharge.
                        if (al_row == 1)
                        {
                            ro.Set("preis1", Pb.Round(cgesvk, 6));
                            ro.Set("preis2", Pb.Round(cgesgk, 6));
                            ro.Set("preis3", Pb.Round(czusgk, 6));
                            ro.Set("preis4", Pb.Round(czusvk, 6));
                            ro.Set("vkpreis1", Pb.Round(cgesvk + chkvk, 6));
                            ro.Set("vkpreis2", Pb.Round(cgesgk + chkgk, 6));
                        }
                    }
                    break;
                }
            }

            // A position-based surcharge (Prozentbezug 1 to 4) becomes pending in the material
            // group for Aufschlag up to 1, and in the manufacturing group otherwise, again only
            // with Bewertung 1.
            if (str_actzus.Prozentbezug > 0L)
            {
                if (aufschlag <= 1L)
                {
                    if (str_actzus.Bewertung == 1L)
                    {
                        cmatzusvk += czusvk;
                        cmatzusgk += czusgk;
                    }
                }
                else
                {
                    if (str_actzus.Bewertung == 1L)
                    {
                        cfertzusvk += czusvk;
                        cfertzusgk += czusgk;
                    }

                    str_actzus.Fgk = cfertgk + cfertzusgk;
                    str_actzus.Fvk = cfertvk + cfertzusvk;

                    if (al_row == 1)
                    {
                        ro.Set("preis1", Pb.Round(cfertvk, 6));
                        ro.Set("preis2", Pb.Round(cfertgk, 6));
                        ro.Set("vkpreis1", Pb.Round(cfertvk + cfertzusvk, 6));
                        ro.Set("vkpreis2", Pb.Round(cfertgk + cfertzusgk, 6));
                    }
                }
            }

            // On row 1 the entry's row gets this line's surcharge in the tier columns vkgk/vkvk.
            if (al_row == 1)
            {
                ro.Set($"vkgk{ii_staffel}", Pb.Round(czusgk, 6));
                ro.Set($"vkvk{ii_staffel}", Pb.Round(czusvk, 6));
                ro.Set("preis3", Pb.Round(czusvk, 6));
                ro.Set("preis4", Pb.Round(czusgk, 6));
            }

            // Every Art 2 line records the totals as they stand, including amounts still pending;
            // user formula values 13 to 21 read these fields.
            str_actzus.Mgk = Pb.Nz(cmatgk + cmatzusgk, 0m);
            str_actzus.Mvk = Pb.Nz(cmatvk + cmatzusvk, 0m);
            str_actzus.Fgk = Pb.Nz(cfertgk + cfertzusgk, 0m);
            str_actzus.Fvk = Pb.Nz(cfertvk + cfertzusvk, 0m);
            str_actzus.Hgk = Pb.Nz(cgesgk + chkgk + cfertzusgk + cmatzusgk, 0m);
            str_actzus.Hvk = Pb.Nz(cgesvk + chkvk + cfertzusvk + cmatzusvk, 0m);

            // saveas -> Formelsummen
            if (str_actzus.Saveas is long saveas)
            {
                // Saveas collects surcharges into formula slots. Example: Saveas 10 adds to slot 3
                // and Saveas 13 to slot 6. Other values are ignored.
                if (saveas >= 1L && saveas <= 2L)
                {
                    csaveasgk[saveas] += czusgk;
                    csaveasvk[saveas] += czusvk;
                }
                else if (saveas >= 10L && saveas <= 19L)
                {
                    csaveasgk[saveas - 7L] += czusgk;
                    csaveasvk[saveas - 7L] += czusvk;
                }
            }
        }

        // After the loop the level-6 snapshot becomes the final overall totals. Art 210 uses them
        // as its reference for Bezug 0 to 2 and as the fallback price.
        cgk6 = Pb.Nz(cgesgk, 0m);
        cvk6 = Pb.Nz(cgesvk, 0m);

        // Rows other than 1 get their overall totals. The vkgk/vkvk written here are written again
        // by the final statements of the method.
        if (al_row > 1)
        {
            pos.Set("preis3", cvk6);
            pos.Set("preis4", cgk6);
            pos.Set($"vkgk{ii_staffel}", Pb.Round(cgk6, 6));
            pos.Set($"vkvk{ii_staffel}", Pb.Round(cvk6, 6));
        }

        // Preismenge (Lagermenge / Menge je)
        if (pos.Str("st_ke") == "E"
            || pos.Str("st_ke") == "M"
            || Art(al_row) == 100L)
        {
            // With a stock quantity of 0 the unit prices stay at 0.
            if (pos.Dec("st_ges_menge_lager") != 0m)
            {
                // For st_ke E or M, or Art 100, the unit price is the overall total plus pending
                // overall surcharges, divided by the stock quantity.
                cvkgk = (cgesgk + chkgk) / pos.Dec("st_ges_menge_lager");
                cvkvk = (cgesvk + chkvk) / pos.Dec("st_ges_menge_lager");
            }
        }
        else
        {
            // Otherwise the price quantity is the stock quantity per st_menge_je, and a missing or
            // -1 value first takes il_stl_menge_je. Example: stock 500 with menge_je 100 gives 5,
            // so a total of 250 costs 50 per price unit. A menge_je of 0 uses the stock quantity
            // itself.
            if (Pb.Nz(pos.Dec("st_menge_je"), -1m) == -1m)
            {
                pos.Set("st_menge_je", il_stl_menge_je);
            }

            decimal? cpreismenge;
            if (Pb.Eq(pos.Dec("st_menge_je"), 0m))
            {
                cpreismenge = Pb.Nz(pos.Dec("st_ges_menge_lager"), 0m);
            }
            else
            {
                cpreismenge = Pb.Nz(pos.Dec("st_ges_menge_lager") / pos.Dec("st_menge_je"), 0m);
            }

            // A price quantity of 0 leaves the unit prices at 0.
            if (cpreismenge != 0m)
            {
                cvkgk = (cgesgk + chkgk) / cpreismenge;
                cvkvk = (cgesvk + chkvk) / cpreismenge;
            }
        }

        // ==========================================================
        // Zuschläge die auf der Artikelebene haengen
        // ==========================================================
        if (ib_zuschlag_auf_jede_pos || al_row == 1)
        {
            // Article-level entries run on row 1, or on every row when ib_zuschlag_auf_jede_pos is
            // set. They run only when cstaffel equals cstaffel_push or that field is empty.
            if (cstaffel == cstaffel_push || cstaffel_push == "")
            {
                for (int i = 0; i < str_zuschlag.Count; i++)
                {
                    var str_actzus = str_zuschlag[i];
                    long ll_row = str_actzus.Row.GetValueOrDefault();

                    // The target row is clamped to 1..RowCount, and an unset Row uses row 1.
                    if (ll_row == 0) ll_row = 1;
                    else if (ll_row > dw.RowCount) ll_row = dw.RowCount;

                    // Bezug 99 entries go to of_calc_script before the Art switch, with both the
                    // calculated row and the clamped target row.
                    if (Pb.Nz(str_actzus.Bezug, 0m) == 99m)
                    {
                        of_calc_script(str_actzus, al_row, ll_row);
                    }

                    switch (str_actzus.Art)
                    {
                        case 210L:
                        {
                            // Art 210 starts a sale-price block: it resets czussumme and fixes
                            // fgkzusgesamt, which the following 211 to 225 entries split up.
                            czussumme = 0m;

                            if (al_row == 1)
                            {
                                // Row 1 takes the price from cpreis: slot 0 when is_nobestoffers
                                // is set, else the slot for ii_staffel clamped to 1..4, so tier 3
                                // uses cpreis[2]. Other rows take their own vkpreis column times
                                // the quantity.
                                fgkzusgesamt = is_nobestoffers
                                    ? cpreis[0]
                                    : cpreis[Math.Clamp(ii_staffel, 1L, 4L) - 1L];
                            }
                            else
                            {
                                if (!is_nobestoffers)
                                {
                                    fgkzusgesamt = Pb.Nz(
                                        pos.Dec($"vkpreis{ii_staffel}"), 0m) * ac_quantity;
                                }
                                else
                                {
                                    fgkzusgesamt = Pb.Nz(
                                        pos.Dec("vkpreis1"), 0m) * ac_quantity;
                                }
                            }

                            if (fgkzusgesamt is null) fgkzusgesamt = 0m;

                            // A non-zero preset price marks the sale price as manual for the
                            // caller.
                            if (fgkzusgesamt != 0m)
                            {
                                ab_mansaleprice = true;
                            }

                            // Without a preset price the stored vkvkm column is used; row 1
                            // divides the quantity back out, so the value stays per unit.
                            if (fgkzusgesamt == 0m)
                            {
                                fgkzusgesamt = Pb.Nz(
                                    pos.Dec($"vkvkm{ii_staffel}"), 0m) * ac_quantity;

                                if (al_row == 1)
                                    fgkzusgesamt = fgkzusgesamt / ac_quantity;
                            }

                            // If the price is still zero, the computed cost is used: the Gk total
                            // when TimetypeId is exactly "bgk", else the Vk total.
                            if (Pb.Eq(fgkzusgesamt, 0m))
                            {
                                fgkzusgesamt =
                                    str_actzus.TimetypeId == "bgk" ? cgk6 : cvk6;
                            }

                            // The price per unit is stored in the tier's vkvkm column, and also in
                            // vkvkm1 with is_nobestoffers. Bezug then picks the reference pair: 0
                            // to 2 use the final totals, 3 to 5 the level-5 snapshot, 6 to 8 the
                            // level-4 one, as Gk/Vk, Gk/Gk or Vk/Vk. Other values keep the
                            // previous pair.
                            pos.Set(
                                $"vkvkm{ii_staffel}",
                                fgkzusgesamt / ac_quantity);

                            if (is_nobestoffers)
                            {
                                pos.Set(
                                    "vkvkm1", fgkzusgesamt / ac_quantity);
                            }

                            (zuschlaggk, zuschlagvk) = str_actzus.Bezug switch
                            {
                                0L => (cgk6, cvk6),
                                1L => (cgk6, cgk6),
                                2L => (cvk6, cvk6),
                                3L => (cgk5, cvk5),
                                4L => (cgk5, cgk5),
                                5L => (cvk5, cvk5),
                                6L => (cgk4, cvk4),
                                7L => (cgk4, cgk4),
                                8L => (cvk4, cvk4),
                                _ => (zuschlaggk, zuschlagvk),
                            };

                            // The Art 210 entry reports the sale price itself on both sides.
                            str_actzus.Hgk = fgkzusgesamt;
                            str_actzus.Hvk = fgkzusgesamt;
                            break;
                        }

                        case 211L:
                            // Art 211 takes the Art 212 amounts collected so far off the sale
                            // price and restarts the collection.
                            fgkzusgesamt = fgkzusgesamt - czussumme;
                            czussumme = 0m;
                            str_actzus.Hgk = fgkzusgesamt;
                            str_actzus.Hvk = fgkzusgesamt;
                            break;

                        case 212L:
                            // Art 212 with Prozentzuskonto adds a percentage of the sale price
                            // plus the fixed and per-piece parts. Without it, it extracts the
                            // share already contained in the price. Example: 119 at 19 % gives 119
                            // - 100 = 19. The amount is added to czussumme.
                            if (str_actzus.Prozentzuskonto == 1L)
                            {
                                str_actzus.Hgk = fgkzusgesamt / PERCENT * str_actzus.VkProzent
                                    + str_actzus.VkWert / n_mge
                                    + Pb.Nz(str_actzus.VkStueck, 0m) * n_mgeout;
                            }
                            else
                            {
                                str_actzus.Hgk = fgkzusgesamt
                                    - fgkzusgesamt / (UNIT + str_actzus.VkProzent / PERCENT);
                            }

                            str_actzus.Hvk = str_actzus.Hgk;
                            czussumme = czussumme + str_actzus.Hgk;
                            break;

                        case 215L:
                            // Art 215 is what remains of the sale price after the collected
                            // amounts and the reference cost, per side.
                            str_actzus.Hgk = fgkzusgesamt - czussumme - zuschlaggk;
                            str_actzus.Hvk = fgkzusgesamt - czussumme - zuschlagvk;
                            break;

                        case 220L:
                            // Art 220 expresses that remainder in percent: of the sale price with
                            // Prozentzuskonto, otherwise of the reference cost. Zero divisors
                            // leave 0. Example: price 120, nothing collected and reference 100
                            // give 16.67 or 20.
                            str_actzus.Hgk = 0m;
                            str_actzus.Hvk = 0m;

                            if (str_actzus.Prozentzuskonto == 1L)
                            {
                                if (Pb.Ne(fgkzusgesamt, 0m))
                                {
                                    str_actzus.Hgk =
                                        (fgkzusgesamt - czussumme - zuschlaggk) / fgkzusgesamt * PERCENT;
                                }

                                if (Pb.Ne(fgkzusgesamt, 0m))
                                {
                                    str_actzus.Hvk =
                                        (fgkzusgesamt - czussumme - zuschlagvk) / fgkzusgesamt * PERCENT;
                                }
                            }
                            else
                            {
                                if (Pb.Ne(zuschlaggk, 0m))
                                {
                                    str_actzus.Hgk =
                                        (fgkzusgesamt - czussumme - zuschlaggk) / zuschlaggk * PERCENT;
                                }

                                if (Pb.Ne(zuschlagvk, 0m))
                                {
                                    str_actzus.Hvk =
                                        (fgkzusgesamt - czussumme - zuschlagvk) / zuschlagvk * PERCENT;
                                }
                            }
                            break;

                        case 225L:
                        {
                            // Art 225 spreads the remainder over the position's ag_tgesamt; with
                            // no positive time it is 0.
                            if (pos.Dec("ag_tgesamt") > 0m)
                            {
                                str_actzus.Hvk =
                                    (fgkzusgesamt - czussumme - zuschlagvk) / pos.Dec("ag_tgesamt");
                                str_actzus.Hgk =
                                    (fgkzusgesamt - czussumme - zuschlaggk) / pos.Dec("ag_tgesamt");
                            }
                            else
                            {
                                str_actzus.Hvk = 0m;
                                str_actzus.Hgk = 0m;
                            }
                            break;
                        }
                    }

                    if (al_row == 1)
                    {
                        var p = dw[ll_row];

                        // On row 1 the target row shows the material totals for Art 200 and the
                        // manufacturing totals for Art 201. For Art 202 to 225 it shows the
                        // Hvk/Hgk results, including the margins above.
                        if (str_actzus.Art == 200L)
                        {
                            p.Set("preis3", str_actzus.Mvk);
                            p.Set("preis4", str_actzus.Mgk);
                            p.Set($"hkvk{ii_staffel}", str_actzus.Hvk);
                            p.Set($"hkgk{ii_staffel}", str_actzus.Hgk);
                        }
                        else if (str_actzus.Art == 201L)
                        {
                            p.Set("preis3", str_actzus.Fvk);
                            p.Set("preis4", str_actzus.Fgk);
                            p.Set($"hkvk{ii_staffel}", str_actzus.Hvk);
                            p.Set($"hkgk{ii_staffel}", str_actzus.Hgk);
                        }
                        else if (str_actzus.Art >= 202L && str_actzus.Art <= 225L)
                        {
                            p.Set("preis3", str_actzus.Hvk);
                            p.Set("preis4", str_actzus.Hgk);
                            p.Set($"vkvk{ii_staffel}", str_actzus.Hvk);
                            p.Set($"vkgk{ii_staffel}", str_actzus.Hgk);
                        }
                    }

                    // Every article-level entry takes the position's total time.
                    str_actzus.Zeit = Pb.ToLong(pos.Dec("ag_tgesamt"));
                }

                // ----------------------------------------------------------
                // Zusammengefasste Formeln USERFORMEL1..25
                // ----------------------------------------------------------
                var str_detail = Array2String(str_zuschlag, pos.Str("schemadetail"));
                // The entries are serialised into schemadetail together with its previous content,
                // and the result is cut to its first 61000 characters.
                pos.Set("schemadetail",
                    str_detail.Length > 61000
                        ? str_detail[..61000]
                        : str_detail);

                decimal? lcbuchungwertsumme = 0m;
                decimal? lcbuchungwertdiff  = 0m;

                for (int i = 1; i <= 25; i++)
                {
                    // Each of the 25 user formulas is configured by schema numbers. A negative
                    // USERFORMEL{i}BUCHNR_ID picks a built-in total, and a positive one picks the
                    // first entry with that BuchnrId plus a field chosen by USERFORMEL{i}VALUE. A
                    // value of 0 leaves the formula unset.
                    long llbuchnrid = Pb.ToLong(
                        Pb.Nz(env.SchemaNumber($"USERFORMEL{i}BUCHNR_ID"), 0m)).GetValueOrDefault();

                    decimal? lcvalue = null;

                    if (llbuchnrid < 0L)
                    {
                        // Negative ids -1 to -6 are material and manufacturing totals as Gk, Vk
                        // minus Gk and Vk. Ids -10 to -42 read Saveas slots 3 to 6 in the same
                        // pattern. -1000 and -1001 are the running difference and sum of earlier
                        // formulas.
                        lcvalue = llbuchnrid switch
                        {
                            -1001L => lcbuchungwertsumme,
                            -1000L => lcbuchungwertdiff,
                            -42L => csaveasvk[6],
                            -41L => csaveasvk[6] - csaveasgk[6],
                            -40L => csaveasgk[6],
                            -32L => csaveasvk[5],
                            -31L => csaveasvk[5] - csaveasgk[5],
                            -30L => csaveasgk[5],
                            -22L => csaveasvk[4],
                            -21L => csaveasvk[4] - csaveasgk[4],
                            -20L => csaveasgk[4],
                            -12L => csaveasvk[3],
                            -11L => csaveasvk[3] - csaveasgk[3],
                            -10L => csaveasgk[3],
                            -6L => cfertvk,
                            -5L => cfertvk - cfertgk,
                            -4L => cfertgk,
                            -3L => cmatvk,
                            -2L => cmatvk - cmatgk,
                            -1L => cmatgk,
                            _ => null,
                        };
                    }
                    else if (llbuchnrid > 0L)
                    {
                        long llvalue = Pb.ToLong(
                            Pb.Nz(env.SchemaNumber($"USERFORMEL{i}VALUE"), 0m)).GetValueOrDefault();

                        var hdr = str_zuschlag.FirstOrDefault(x => x.BuchnrId == llbuchnrid);

                        if (hdr != null)
                        {
                            // Values 1 to 21 read the entry in triples of Gk, Vk minus Gk and Vk:
                            // percentages, fixed values, per-piece values, surcharges, then
                            // material, manufacturing and overall totals. A null result leaves the
                            // formula unset.
                            lcvalue = llvalue switch
                            {
                                1L => hdr.GkProzent,
                                2L => hdr.VkProzent - hdr.GkProzent,
                                3L => hdr.VkProzent,
                                4L => Pb.Nz(hdr.GkWert, 0m),
                                5L => Pb.Nz(hdr.VkWert - hdr.GkWert, 0m),
                                6L => Pb.Nz(hdr.VkWert, 0m),
                                7L => hdr.GkStueck,
                                8L => hdr.VkStueck - hdr.GkStueck,
                                9L => hdr.VkStueck,
                                10L => Pb.Nz(hdr.ZuschlagGk, 0m),
                                11L => Pb.Nz(hdr.ZuschlagVk - hdr.ZuschlagGk, 0m),
                                12L => Pb.Nz(hdr.ZuschlagVk, 0m),
                                13L => hdr.Mgk,
                                14L => hdr.Mvk - hdr.Mgk,
                                15L => hdr.Mvk,
                                16L => hdr.Fgk,
                                17L => hdr.Fvk - hdr.Fgk,
                                18L => hdr.Fvk,
                                19L => Pb.Nz(hdr.Hgk, 0m),
                                20L => Pb.Nz(hdr.Hvk - hdr.Hgk, 0m),
                                21L => Pb.Nz(hdr.Hvk, 0m),
                                _ => null,
                            };
                        }
                    }

                    if (lcvalue.HasValue)
                    {
                        pos.Set($"userformel{i}", lcvalue);

                        // Each formula with a value, other than -1000/-1001, feeds the running
                        // figures: formula 1 starts the difference, later ones are subtracted, and
                        // all are summed. Example: 100 and 30 give a difference of 70 and a sum of
                        // 130 for a later -1000 or -1001 formula. If formula 1 has no value, the
                        // difference starts from 0.
                        if (llbuchnrid != -1000L && llbuchnrid != -1001L)
                        {
                            if (i == 1)
                            {
                                lcbuchungwertdiff = lcvalue;
                            }
                            else
                            {
                                lcbuchungwertdiff = lcbuchungwertdiff - lcvalue;
                            }

                            lcbuchungwertsumme = lcbuchungwertsumme + lcvalue;
                        }
                    }
                }
            }
        }

        // For every row, the tier columns vkgk/vkvk end with the unit prices from the
        // price-quantity step, replacing what was written earlier.
        pos.Set($"vkgk{ii_staffel}", Pb.Round(cvkgk, 6));
        pos.Set($"vkvk{ii_staffel}", Pb.Round(cvkvk, 6));
    }
}
