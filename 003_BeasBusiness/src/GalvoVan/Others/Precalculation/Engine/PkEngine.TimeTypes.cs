/*
 * Fills per-unit default quantities, totals times and costs per time type, and sets up surcharge
 * steps for the engine's precalculation rows in dw. The per-unit defaults are read once from
 * environment settings and cached in il_apl_je and il_apl_zeitje. of_calc_addtimetype adds one
 * call's times and costs to a matching entry in istr_timetype, creating it on first use, so totals
 * build up across calls. of_calc_zuschlag_init first scans all rows to find where certain Art
 * values first appear. It then uses those positions to set each row's ges_bereich and rebuilds
 * istr_zuschlag from the rows it keeps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeasBusiness.Others.Precalculation.Engine
{
    /// <summary>
    /// Pricing engine of the precalculation: default quantities per unit,
    /// accumulation of time-type sums and initialisation of the surcharge steps.
    /// </summary>
    internal sealed partial class PkEngine
    {
        /// <summary>
        /// Fills the quantity per unit and the time quantity per unit of a row
        /// from the base configuration when they are not set (at least 1).
        /// </summary>
        private void DefaultQuantityPer(long row)
        {
            PkRow r = dw[row];
            if (!r.Dec("ag_menge_je").HasValue)
            {
                // A zero field means the setting has not been read yet. Max forces at least 1, so
                // an unparsable or non-positive "st_apl_je" gives 1 ("abc" or "0" gives 1, "10"
                // gives 10), and the setting is never read again.
                if (il_apl_je == 0L)
                {
                    long je;
                    il_apl_je = System.Math.Max(1L, long.TryParse(env.Mget("st_apl_je", ""), out je) ? je : 0L);
                }
                r.Set("ag_menge_je", il_apl_je);
            }
            if (!r.Dec("ag_menge_zeitje").HasValue)
            {
                if (il_apl_zeitje == 0L)
                {
                    long zeitje;
                    // Same caching for "st_apl_zeit": at least 1, and read only once.
                    il_apl_zeitje = System.Math.Max(1L, long.TryParse(env.Mget("st_apl_zeit", ""), out zeitje) ? zeitje : 0L);
                }
                r.Set("ag_menge_zeitje", il_apl_zeitje);
            }
        }

        /// <summary>
        /// Adds the times (setup, unit, idle, auxiliary) and their marginal and
        /// full costs to the accumulated sums of the given time type. A new
        /// time-type entry is created on first use.
        /// </summary>
        internal void of_calc_addtimetype(string as_timetype_id, decimal? ac_gk, decimal? ac_vk,
            decimal? ac_gkadditional, decimal? ac_vkadditional, decimal? ac_tr, decimal? ac_te,
            decimal? ac_tn, decimal? ac_th, decimal? ac_fag_gk, decimal? ac_fag_vk)
        {
            decimal gk = Pb.Nz(ac_gk, 0m);
            decimal vk = Pb.Nz(ac_vk, 0m);
            decimal gkadditional = Pb.Nz(ac_gkadditional, 0m);
            decimal vkadditional = Pb.Nz(ac_vkadditional, 0m);
            decimal tr = Pb.Nz(ac_tr, 0m);
            decimal th = Pb.Nz(ac_th, 0m);
            decimal tn = Pb.Nz(ac_tn, 0m);
            decimal te = Pb.Nz(ac_te, 0m);
            // Every cost below is a rate times total time plus a fixed amount (fag_gk or fag_vk);
            // null inputs count as 0.
            decimal zeit = tr + th + tn + te;
            decimal fag_gk = Pb.Nz(ac_fag_gk, 0m);
            decimal fag_vk = Pb.Nz(ac_fag_vk, 0m);

            // Ids are lowercased and trimmed, and null becomes empty, so "Drill " and "drill" add
            // into the same entry.
            string id = as_timetype_id?.ToLowerInvariant().Trim() ?? string.Empty;
            PkTimeType tt = istr_timetype.FirstOrDefault(x => x.TimetypeId == id);
            if (tt == null)
            {
                // A new entry is set with plain assignment rather than +=. Zeit starts at 0 so the
                // shared += below gives it this call's time. Example: zeit 2, gk 50, fag_gk 10,
                // gkadditional 5 gives Gksum 110 and Gkadditional 110 / 100 * 5 = 5.5.
                tt = new PkTimeType { TimetypeId = id ?? string.Empty };
                istr_timetype.Add(tt);
                tt.Gksum = zeit * gk + fag_gk;
                tt.Vksum = zeit * vk + fag_vk;
                tt.Gkadditional = (zeit * gk + fag_gk) / 100m * gkadditional;
                tt.Vkadditional = (zeit * vk + fag_vk) / 100m * vkadditional;
                tt.Zeit = 0m;
            }
            else
            {
                tt.Gksum += zeit * gk + fag_gk;
                tt.Vksum += zeit * vk + fag_vk;
                tt.Vkadditional += (zeit * vk + fag_vk) / 100m * vkadditional;
                tt.Gkadditional += (zeit * gk + fag_gk) / 100m * gkadditional;
            }
            tt.Zeit += zeit;
            tt.ZeitTr += tr;
            tt.ZeitTe += te;
            tt.ZeitTh += th;
            tt.ZeitTn += tn;

            // Per-component sums are updated only for components with positive time. Example: tr
            // 1, gk 50, fag_gk 10, gkadditional 5 adds 50 to Gksumtr and (50 + 10) / 100 * 5 = 3
            // to GkadditionalTr.
            if (tr > 0m)
            {
                tt.Gksumtr += tr * gk;
                tt.Vksumtr += tr * vk;
                tt.GkadditionalTr += (tr * gk + fag_gk) / 100m * gkadditional;
                tt.VkadditionalTr += (tr * vk + fag_vk) / 100m * vkadditional;
            }
            if (te > 0m)
            {
                tt.Gksumte += te * gk;
                tt.Vksumte += te * vk;
                tt.GkadditionalTe += (te * gk + fag_gk) / 100m * gkadditional;
                tt.VkadditionalTe += (te * vk + fag_vk) / 100m * vkadditional;
            }
            if (tn > 0m)
            {
                tt.Gksumtn += tn * gk;
                tt.Vksumtn += tn * vk;
                tt.GkadditionalTn += (tn * gk + fag_gk) / 100m * gkadditional;
                tt.VkadditionalTn += (tn * vk + fag_vk) / 100m * vkadditional;
            }
            if (th > 0m)
            {
                tt.Gksumth += th * gk;
                tt.Vksumth += th * vk;
                tt.GkadditionalTh += (th * gk + fag_gk) / 100m * gkadditional;
                tt.VkadditionalTh += (th * vk + fag_vk) / 100m * vkadditional;
            }
        }

        /// <summary>
        /// Assigns the surcharge area (ges_bereich) of every row and builds the
        /// list of surcharge steps from all rows that take part in it.
        /// </summary>
        private void of_calc_zuschlag_init()
        {
            // ges_bereich values used below: -1 drops a row, then areas 1, 2 and 5; 6 is an
            // ag_anzls value.
            const int li_anzls_sum = 6;
            const int li_bereich_two = 2;
            const int li_bereich_none = -1;
            const int li_bereich_one = 1;
            const int li_bereich_five = 5;

            long ll_bereich_ke = 0L;
            istr_zuschlag = new List<PkSurcharge>();
            // A value of 0 or 9999999 means no such row was found. Without an Art-200 row,
            // ll_first200 stays 0, so the first branch below never applies.
            long ll_first200 = 0L;
            long ll_firstbereich2 = 9999999L;
            long ll_first202 = 9999999L;

            for (long row = 1L; row <= dw.RowCount; row++)
            {
                PkRow r = dw[row];
                long art = Art(row);
                if (art == 200L && ll_first200 == 0L)
                {
                    ll_first200 = row;
                }
                // && binds tighter than ||, so a row matches if it is Art 2 with ag_anzls 6, or
                // Art 201, or Art 202, or Art 2 with ges_bereich 2.
                if (art == 2L && Pb.Eq(r.Dec("ag_anzls"), li_anzls_sum)
                    || (art == 201L || art == 202L || art == 2L && Pb.Eq(r.Dec("ges_bereich"), li_bereich_two)))
                {
                    // Only the first matching row is recorded.
                    if (ll_firstbereich2 == 9999999L)
                    {
                        ll_firstbereich2 = System.Math.Min(ll_firstbereich2, row);
                    }
                }
                if (art == 202L && ll_first202 == 9999999L)
                {
                    ll_first202 = System.Math.Min(ll_first202, row);
                }
            }

            for (long row = 1L; row <= dw.RowCount; row++)
            {
                PkRow r = dw[row];
                // Each Art-202 row sets ll_bereich_ke from st_ke. The value carries over to later
                // rows until the next Art-202 row, and an unlisted st_ke keeps the previous value.
                if (Art(row) == 202L)
                {
                    switch (r.Str("st_ke"))
                    {
                        case "H":
                            ll_bereich_ke = 3L;
                            break;
                        case "S":
                            ll_bereich_ke = 4L;
                            break;
                        case "N":
                            ll_bereich_ke = 5L;
                            break;
                        case "B":
                            ll_bereich_ke = 6L;
                            break;
                    }
                }

                // Rows with ges_bereich -1 keep that value and get no surcharge step.
                if (Pb.Ne(r.Dec("ges_bereich"), li_bereich_none))
                {
                    // Areas follow row position. Example: first Art 200 at row 3, first area-2
                    // match at row 7, first Art 202 at row 10. Rows 1–2 get 0, rows 3–6 get 1,
                    // rows 7–9 get 2, and rows from 10 on get the st_ke area or at least 3.
                    if (row < ll_first200)
                    {
                        r.Set("ges_bereich", 0m);
                    }
                    else if (row < ll_firstbereich2)
                    {
                        r.Set("ges_bereich", li_bereich_one);
                    }
                    else if (row < ll_first202)
                    {
                        r.Set("ges_bereich", li_bereich_two);
                    }
                    else if (ll_bereich_ke > 0L && Pb.Nz(r.Dec("ag_tl"), 0m) == 0m)
                    {
                        r.Set("ges_bereich", ll_bereich_ke);
                    }
                    else
                    {
                        // An existing area of 3 or more is kept; a smaller or null value becomes
                        // 3.
                        r.Set("ges_bereich", System.Math.Max(3m, Pb.Nz(r.Dec("ges_bereich"), 3m)));
                    }

                    // The step is built after ges_bereich is set, so Aufschlag holds the newly set
                    // area. Null fields get the defaults shown, with Summenpreisfeld "H" and
                    // Bewertung 1.
                    PkSurcharge zuschlag = new PkSurcharge
                    {
                        Row = row,
                        BuchnrId = Pb.ToLong(Pb.Nz(r.Dec("pcostaktiv"), 0m)),
                        Bez = r.Str("bez"),
                        Bmp = Pb.Nz(r.Str("bmpname"), ""),
                        Farbe = Pb.ToLong(r.Dec("farbe")),
                        VkWert = Pb.Nz(r.Dec("ges_vollkosten_wert"), 0m),
                        GkWert = Pb.Nz(r.Dec("ges_grenzkosten_wert"), 0m),
                        VkStueck = Pb.Nz(r.Dec("ges_vollkosten_stueck"), 0m),
                        GkStueck = Pb.Nz(r.Dec("ges_grenzkosten_stueck"), 0m),
                        VkProzent = Pb.Nz(r.Dec("ges_vollkosten_pz"), 0m),
                        GkProzent = Pb.Nz(r.Dec("ges_grenzkosten_pz"), 0m),
                        Aufschlag = Pb.ToLong(Pb.Nz(r.Dec("ges_bereich"), 0m)),
                        Saveas = LongOf(Pb.Nz(r.Str("typuser6"), "0")),
                        Bezug = Pb.ToLong(Pb.Nz(r.Dec("ag_anzls"), 0m)),
                        Preis1 = Pb.Nz(r.Dec("st_ekpreis_gk"), 0m),
                        Preis2 = Pb.Nz(r.Dec("st_ekpreis_vk"), 0m),
                        Preis3 = Pb.Nz(r.Dec("ag_grenzkosten"), 0m),
                        Preis4 = Pb.Nz(r.Dec("ag_vollkosten"), 0m),
                        Prozentbezug = Pb.ToLong(Pb.Nz(r.Dec("ag_tl"), 0m)),
                        Prozentbezugzufix = Pb.ToLong(Pb.Nz(r.Dec("fag_priceje"), 0m)),
                        Prozentzuskonto = Pb.ToLong(r.Dec("fag_transportpricea")),
                        Summenpreisfeld = Pb.Nz(r.Str("st_ke"), "H"),
                        Bewertung = Pb.ToLong(Pb.Nz(r.Dec("aktiv_wert1"), 1m)),
                        Art = Art(row),
                        TimetypeId = r.Str("timetype_id"),
                        Scriptid = Pb.ToLong(r.Dec("costextented"))
                    };
                    // If fag_transportpricea gave no value, Prozentzuskonto is 1 for area 5 and 0
                    // for any other area.
                    if (!zuschlag.Prozentzuskonto.HasValue)
                    {
                        zuschlag.Prozentzuskonto = Pb.Eq(r.Dec("ges_bereich"), li_bereich_five) ? 1L : 0L;
                    }
                    istr_zuschlag.Add(zuschlag);
                }
            }
        }
    }
}
