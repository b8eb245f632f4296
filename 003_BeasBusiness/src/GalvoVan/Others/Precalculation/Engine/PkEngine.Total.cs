/*
 * Walks the rows of dw from a start row through every row on that row's level or deeper, and
 * writes the computed quantities, lot splits, material and production costs, weights and
 * surcharges back into the rows. Per-level records reached through Rech(level) carry the lot size,
 * split count and calculation quantity, and they collect the summed costs. of_calc_rinit clears a
 * level before it is filled, and after a recursive call returns, that level's sums are read back
 * from Rech(level + 1). Operation headers (art 100), components (art 50) and routing rows (art
 * 52/54, handed to of_calc_ag) each take their own branch. Assemblies recurse into of_calc_total
 * for their child rows. The outermost call (ab_first) prepares level 1 and the surcharges first,
 * and calls of_nummerierung at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeasBusiness.Others.Precalculation.Engine;

internal sealed partial class PkEngine
{
    /// <summary>of_calc_total, calculate structure total costs.</summary>
    private long of_calc_total(decimal? ac_anzahl, long al_pos, bool ab_first, decimal? ac_baugruppe_anzahl, string? as_itemcode, string as_variant)
    {
        // Returns the index of the first row it did not handle, so a recursive caller resumes its
        // own loop there. ac_anzahl is the quantity per unit of the parent, and as_variant decides
        // which variant-bound rows count. OneBase and HundredBase are the 1 and 100 of the factor
        // and percent formulas below: a scrap factor starts at 1, and a percentage is divided by
        // 100.
        const int OneBase = 1;
        const int HundredBase = 100;

        // Number of work-order lots. Only an operation header on level 1 computes it; for each
        // component it is read back from the level record.
        long ll_wo_splits = 0;
        // Work-order lot size. For a component it falls back to the incoming, non-zero quantity
        // when the level record holds 0, so the fixed-quantity formulas can divide by it.
        decimal? ld_lotsize_wo = 0, ld_losgr_kalk;
        decimal? ld_anz;
        // Rounded total quantity of the component most recently calculated. It becomes the
        // calculation quantity of an assembly's child level.
        decimal? ld_quantity = 0;
        decimal? ld_costs, ld_price, ld_wo_menge, ld_weight, ld_brweight;
        decimal? ld_ausschproz;
        // Becomes true once a row in this call has a positive Vkvk, either here or through the ref
        // argument of of_calc_zuschlag. If it stays false, the level's Vkvk is cleared at the end.
        bool lb_vkvk = false;
        // Variant handed to a component's children. It is reset to as_variant for each component
        // and replaced by the row's own shortvariant when one is set.
        string ls_variant = as_variant;
        decimal? ld_umr, ld_factor, ld_scrap_factor;
        decimal? ld_ges_menge_lager = 0;
        decimal? ld_divisor;

        // Without automatic or batch calculation, no row is touched and the caller continues at
        // the same row.
        if (!ib_calculateautomatic && !ib_batchkalk)
            return al_pos;

        // Routing Eintrag im BOM verschrotten welche Pos. beachten: 1 Nur Pos. in der AG gelöscht wird. 2 Alle Pos. ab AG bis Fertigprodukt
        long il_delete_routing_mat_scrap_behavior = long.TryParse(env.Mget("RoutingMatScrapBehavior", "1"), out long _tmp_del) ? _tmp_del : 0;
        // Schrottkalkulation: 1 Normal -> 1 * (1+(S/100)), 2 Erweiterte -> (1*(1+(S/100)))*(100/(100-S)), oder Schrottkosten Berechnung
        long il_matscrap_method = long.TryParse(env.Mget("MatScrapCalculation", "1"), out long _tmp_scrap) ? _tmp_scrap : 0;
        // Both settings above become 0 when they cannot be parsed. For the routing scrap setting,
        // 0 takes the branch for values other than 1 and 2; for the scrap method, it takes the
        // normal formula.
        long ll_first_pos = Lvl(al_pos);
        // ll_first_parent is the level whose record receives this block's summed costs.
        // ll_first_row starts equal to it and is set to the component's level for each component,
        // where it picks the record holding lot size, splits and Calcqty.
        long ll_first_parent = ll_first_pos;
        long ll_first_row = Lvl(al_pos);                 // aktuelle Pos Level
        // al_posfirst is the row results are written to: the start row for an operation header, or
        // the current component once one has been read.
        long al_posfirst = al_pos;

        // Only the outermost call resets level 1 and the surcharge state, so nested calls add into
        // records their caller prepared.
        if (ab_first)
        {
            // Schleifenbeginn, Variable initialisieren
            of_calc_rinit(1); // Recordset init.
            of_calc_zuschlag_init();
        }

        // A nested call starts with a cleared record for its own level. Level 1 is reset only in
        // the ab_first branch above.
        if (ll_first_parent != 1)
        {
            of_calc_rinit(ll_first_parent);  // Berechnung starten
        }

        // The incoming quantity is saved because the component branch sets ac_anzahl to 0 for
        // inactive rows, and each following row must start from the original value again.
        ld_anz = ac_anzahl;

        // The first row on a shallower level, or the end of the rows, ends this call; that row
        // index is what gets returned.
        while (al_pos <= dw.RowCount && Lvl(al_pos) >= ll_first_pos)
        {
            ac_anzahl = ld_anz;
            // Only rows exactly on this block's level are handled here; deeper rows go to
            // recursive calls or are stepped over.
            if (Lvl(al_pos) == ll_first_parent)// Komponente oder AG
            {
                // Art selects the branch, as the branch comments name them: 100 operation, 101 end
                // of structure, 50 component, 52 and 54 routing rows, and any other value a plain
                // row.
                long art_100 = Art(al_pos);
                if (art_100 == 100) // Arbeitsgang
                {
                    // The level below gets a fresh record before the header's children are
                    // calculated into it.
                    of_calc_rinit(ll_first_pos + 1);
                    // Staffelgröße wird Hauptlosgröße

                    ic_staffelmenge = losgroesse ?? 0;
                    // The scale quantity becomes the main lot; when losgroesse is null both are 0,
                    // and the component quantity further down then counts the scale quantity as 1.
                    ic_MainLot = ic_staffelmenge;
                    //
                    // Allgemein für alle Ag's  ----------

                    ii_staffel = long.TryParse(cstaffel, out long _tmp_st) ? _tmp_st : 0;

                    // Works on al_posfirst: the start row, or the last component read. That row,
                    // held in dw_1, is also where the header's results are written.
                    of_itemchanged_me(al_posfirst);

                    var dw_1 = dw[al_posfirst];

                    // Merke Menge 
                    dw_1.Set("st_ges_menge_lager", dw_1.Dec("st_menge_lager"));
                    // Stored and consumption quantities are taken over unchanged here; scaled
                    // totals are computed only in the component branch.
                    dw_1.Set("st_ges_menge_verbrauch", dw_1.Dec("st_menge_verbrauch"));

                    // Wird Losgröße schon in BOM berücksichtigt
                    if (ll_first_pos == OneBase)
                    {
                        // Lot data is computed only on level 1. On other levels the variables keep
                        // the values they already hold in this call.
                        ll_wo_splits = 1;
                        if (ib_checkLotSizeFirstLevel)
                        {
                            // Ug-spezifische Losgröße laden
                            ld_lotsize_wo = Pb.Nz(dw_1.Dec("losgr"), 0);
                            if (Pb.Ne(ld_lotsize_wo, 0))
                            {
                                // Example: scale quantity 250 with losgr 100 gives Ceiling(2.5) =
                                // 3 lots of 100. With losgr 0, the whole 250 is one lot.
                                ll_wo_splits = (long)Math.Ceiling(ic_staffelmenge / ld_lotsize_wo.Value);
                            }
                            else
                            {
                                // Without its own lot size, the scale quantity is a single lot.
                                ld_lotsize_wo = ic_staffelmenge;
                                ll_wo_splits = 1;
                            }
                        }
                        else
                        {
                            ld_lotsize_wo = ic_staffelmenge;
                            ll_wo_splits = 1;
                        }
                    }
                    //
                    // Zugehörigkeit der nachfolgenden AGs und der nachfolg. Komponenten speichern
                    //
                    Rech(ll_first_pos).LotsizeWo = ld_lotsize_wo ?? 0;
                    // The header's level and the level below share lot size, split count and
                    // calculation quantity, so components on either level read the same values.
                    Rech(ll_first_pos).WoSplits = ll_wo_splits;
                    Rech(ll_first_pos).Calcqty = ic_staffelmenge;

                    Rech(ll_first_pos + 1).LotsizeWo = ld_lotsize_wo ?? 0;
                    Rech(ll_first_pos + 1).WoSplits = ll_wo_splits;
                    Rech(ll_first_pos + 1).Calcqty = ic_staffelmenge;

                    //  Prozessqualitätskennzahl                   
                    if (Ke(al_posfirst) == "E" || Ke(al_posfirst) == "M")
                    {
                        if (ic_staffelmenge > 0)
                        {
                            // For assemblies (Ke E or M), the chosen scale column divided by the
                            // scale quantity is added to the quantity passed to the children.
                            // Example: column value 500 with scale 250 adds 2.
                            ld_divisor = Pb.Nz(dw_1.Dec("menge" + ii_staffel.ToString()), 0) / ic_staffelmenge;
                        }
                        else
                        {
                            // A scale quantity of 0 would divide by zero, so nothing is added.
                            ld_divisor = 0;
                        }
                    }
                    else
                    {
                        ld_divisor = 0;
                    }

                    // Calculates every row below the header into the next level's record, then
                    // resumes the loop at the row the call returns.
                    al_pos = of_calc_total(ac_anzahl + ld_divisor, al_pos + 1, false, ac_baugruppe_anzahl, dw_1.Str("st_itemcode"), as_variant);

                    // ll_first_row + 1 is the level the recursion filled. Its sums become the
                    // costs, weights and times of dw_1.
                    var rec = Rech(ll_first_row + 1);
                    dw_1.Set("st_ekpreis", rec.Ekpreis);
                    dw_1.Set("st_ekpreis_vk", rec.EkpreisVollkosten);
                    dw_1.Set("st_ekpreis_gk", rec.EkpreisGrenzkosten);
                    dw_1.Set("st_gewicht", rec.Gewicht);
                    dw_1.Set("st_gewichtbr", rec.GewichtBrutto);
                    dw_1.Set("st_gewicht_me", is_gewicht_me);
                    dw_1.Set("st_gewicht_umr", ic_gewicht_umr);
                    dw_1.Set("st_fag_kosten", rec.FagKosten);
                    dw_1.Set("ag_grenzkosten", rec.Grenzkosten);
                    dw_1.Set("ag_vollkosten", rec.Vollkosten);
                    dw_1.Set("ag_tgesamt", rec.Te);
                    dw_1.Set("wik", rec.Wik);

                    dw_1.Set("fertkst_vk", rec.FertkstVk);
                    dw_1.Set("fertkst_gk", rec.FertkstGk);
                    dw_1.Set("matkst", rec.Matkst);

                    // With a manual weight, the cgewicht values replace the calculated ones,
                    // rescaled from ic_gewicht_umr to the row's factor. Example: net 10 with
                    // ic_gewicht_umr 1000 and factor 1 gives 0.01. A factor of 0 falls back to
                    // ic_gewicht_umr, which leaves the values unchanged.
                    if (cgewicht_manuell == "J")
                    {
                        ld_factor = cgewicht_umr;
                        if (ld_factor == 0)
                        {
                            ld_factor = ic_gewicht_umr;
                        }

                        dw_1.Set("st_gewicht", cgewicht_netto / ic_gewicht_umr * ld_factor);
                        dw_1.Set("st_gewichtbr", cgewicht_brutto / ic_gewicht_umr * ld_factor);
                    }
                    // Per-scale columns carry the scale number as suffix, e.g. tges3 for scale 3.
                    // The hk columns add material cost to the marginal and full production costs.
                    dw_1.Set("tges" + ii_staffel.ToString(), rec.Te);
                    dw_1.Set("mk" + ii_staffel.ToString(), rec.Matkst);
                    dw_1.Set("fkgk" + ii_staffel.ToString(), rec.FertkstGk);
                    dw_1.Set("fkvk" + ii_staffel.ToString(), rec.FertkstVk);
                    dw_1.Set("hkgk" + ii_staffel.ToString(), rec.FertkstGk + rec.Matkst);
                    dw_1.Set("hkvk" + ii_staffel.ToString(), rec.FertkstVk + rec.Matkst);
                    dw_1.Set("vkvkm" + ii_staffel.ToString(), rec.Vkvk);


                    // A positive Vkvk from the header's children keeps this level's Vkvk from
                    // being cleared at the end of the call.
                    if (rec.Vkvk > 0)
                        lb_vkvk = true;



                    // Zuschlag addieren
                    of_calc_zuschlag(1, istr_zuschlag, ic_staffelmenge, ref lb_vkvk);
                    // Surcharges for the whole scale quantity are applied with row argument 1
                    // before the total surcharge is computed; of_calc_zuschlag can also set
                    // lb_vkvk through its ref argument.
                    of_calc_gesamt_zuschlag();
                }
                else if (art_100 == 101) // Stl-Ende
                {
                    // The end row is not consumed: al_pos stays on it and is returned to the
                    // caller.
                    break;
                }
                else if (art_100 == 50)//Komponente
                {
                    // Here ll_first_row equals this level. It picks the level record from which
                    // this component takes lot size, splits and Calcqty.
                    ll_first_row = Lvl(al_pos);
                    al_posfirst = al_pos;
                    // al_pos now points at the row after the component, which is where its
                    // children start if it has any.
                    al_pos++; // nächste Pos.

                    var rec = dw[al_posfirst];
                    // The row's scrap percentage counts only when ib_ausschuss is set; a null
                    // value counts as 0.
                    if (!ib_ausschuss)
                        ld_ausschproz = 0;
                    else
                    {
                        ld_ausschproz = rec.Dec("st_ausschproz");
                        if (ld_ausschproz == null)
                            ld_ausschproz = 0; // of_skip_null
                    }

                    // Menge per
                    if (Pb.Nz(rec.Dec("st_menge_je"), -1) < 0)
                    {
                        // A missing or negative quantity-per is replaced by the st_stl_je setting
                        // when that parses to a positive number, otherwise by 1. A quantity-per of
                        // 0 is kept, and it marks a fixed quantity below.
                        rec.Set("st_menge_je", long.TryParse(env.Mget("st_stl_je", "1"), out long _tmp_je) && _tmp_je > 0 ? _tmp_je : 1);
                    }
                    // Gültigkeit
                    if (rec.Dec("aktiv") == null)
                    {
                        // Rows without a validity flag count as active.
                        rec.Set("aktiv", OneBase);
                    }
                    //
                    ls_variant = as_variant;
                    // Outside its date or variant range, the component is calculated with quantity
                    // 0, so it adds no quantity or cost.
                    if (!DateActive(rec))
                    {
                        ac_anzahl = 0;
                    }
                    if (!VariantActive(rec, as_variant))
                    {
                        ac_anzahl = 0;
                    }
                    // A zero quantity or aktiv 0 both end with quantity 0 and an empty stored
                    // total, whatever the date and variant checks found.
                    if (Pb.Eq(ac_anzahl, 0) || Pb.Eq(rec.Dec("aktiv"), 0))
                    {
                        ac_anzahl = 0;
                        rec.Set("st_ges_menge_lager", 0); // wichtig, wenn nur eine AG, diese Kompo repetteur als leer zu kennzeichnen
                    }
                    //
                    Rech(ll_first_row).StlPos = Rech(ll_first_row).StlPos + ii_stlschritt;
                    // Positions are numbered per level: each component adds ii_stlschritt to its
                    // level's counter, so a step of 10 gives 10, 20, 30 in row order.
                    rec.Set("pos", Rech(ll_first_row).StlPos);

                    if (rec.Dec("st_umr") == null)
                    {
                        // Unit data is looked up through of_itemchanged_me only when the
                        // conversion factor is missing.
                        of_itemchanged_me(al_posfirst);
                    }

                    if (rec.Str("st_option") == null)
                    {
                        rec.Set("st_option", "N");
                    }

                    if (Rech(ll_first_row).Option == "J")  // Parent-Option
                    {
                        if (rec.Str("st_option") == "J")
                        {
                            rec.Set("st_option", "I");
                        }
                    }
                    else
                    {
                        if (rec.Str("st_option") == "I")
                        {
                            rec.Set("st_option", "J");
                        }
                    }
                    //
                    if (!ib_batchkalk) // kein Vorgang im Hintergrund
                    {
                        // Bitmapname inital 
                        if (Pb.Eq(rec.Dec("aktiv"), 0))
                        {
                            // Bitmaps are set only for interactive runs. An inactive row gets a
                            // fixed image. Otherwise the row's own bitmapname wins; failing that,
                            // Ke E or M rows get the order-related image for dispo A or the
                            // assembly image, and all other rows the BOM image.
                            rec.Set("bmpname", "bmp\\item_batchnumber.png");
                        }
                        else
                        {
                            if (Ke(al_posfirst) == "E" || Ke(al_posfirst) == "M")
                            {
                                if (Pb.Nz(rec.Str("bitmapname"), "") != "")
                                {
                                    rec.Set("bmpname", rec.Str("bitmapname"));
                                }
                                else
                                {
                                    if (rec.Str("st_dispo") == "A")
                                    {
                                        rec.Set("bmpname", "bmp\\item_orderrelated.png");
                                    }
                                    else
                                    {
                                        rec.Set("bmpname", "bmp\\item_assembly.png");
                                    }
                                }
                            }
                            else
                            {
                                if (Pb.Nz(rec.Str("bitmapname"), "") != "")
                                {
                                    rec.Set("bmpname", rec.Str("bitmapname"));
                                }
                                else
                                {
                                    rec.Set("bmpname", "bmp\\item_bom.png");
                                }
                            }
                        }
                    }
                    //                       
                    if (Pb.Nz(rec.Str("shortvariant"), "").Trim() != "")
                        ls_variant = rec.Str("shortvariant");

                    // Defaults for a component with quantity 0: no extra scrap, no fixed quantity
                    // and a total of 0, which is what gets stored when the block below is skipped.
                    ld_scrap_factor = OneBase;
                    ld_umr = 0;
                    ld_costs = 0;
                    ld_ges_menge_lager = 0;
                    if (Pb.Ne(ac_anzahl, 0))
                    {
                        // Lot data of the level the component sits on, as set by its header or
                        // parent assembly.
                        ll_wo_splits = Rech(ll_first_row).WoSplits;    // losteilung
                        ld_lotsize_wo = Rech(ll_first_row).LotsizeWo;
                        if (ld_lotsize_wo == 0)
                            ld_lotsize_wo = ac_anzahl;

                        // A conversion factor of 0 becomes 1, because the fixed-amount formula
                        // below divides by it.
                        if (Pb.Eq(rec.Dec("st_umr"), 0))
                            rec.Set("st_umr", OneBase);

                        // __________________________________________________
                        // kalkulierte Menge ermitteln                           
                        ld_ges_menge_lager = rec.Dec("st_menge_lager");
                        if (ld_ges_menge_lager == null)
                            ld_ges_menge_lager = 0;

                        // Quantity-per 0 means st_menge_lager is a fixed quantity for the order,
                        // not per unit. It goes entirely into ld_umr, and the per-unit quantity
                        // becomes 0.
                        if (Pb.Eq(rec.Dec("st_menge_je"), 0))  // keine Menge per = 0
                        {
                            ld_ausschproz = 0;
                            // Type 1 takes the fixed quantity once per lot: 5 with 3 lots gives
                            // 15. Otherwise it is spread by lot size: 5 / 100 * 1 * Calcqty 250 =
                            // 12.5.
                            if (il_lotSizeCalculationType == 1)  // Lieferung 1x, wenn Menge / EP > 0 => dann Anzahl = Qty
                            {
                                ld_umr = ld_ges_menge_lager * ll_wo_splits;
                            }
                            else
                            {
                                ld_umr = ld_ges_menge_lager / ld_lotsize_wo * ac_anzahl * Rech(ll_first_row).Calcqty;
                            }
                            ld_ges_menge_lager = 0;
                        }
                        else
                        {
                            // Menge in Lagerme des Item's
                            ld_ges_menge_lager = Pb.Nz(ac_anzahl * ld_ges_menge_lager / rec.Dec("st_menge_je"), 0);
                            // The per-unit quantity above converts quantity-per into the parent's
                            // units: 2 parent units * 3 per 1 = 6. For Ke E or M in a one-level
                            // calculation, the row's scrap percentage is then dropped.
                            if (Ke(al_posfirst) == "E" || Ke(al_posfirst) == "M")
                            {
                                if (ib_onelevel) // Bei manueller Prä-Kalkulation nicht überschreiben.....
                                {
                                    ld_ausschproz = 0;
                                }
                            }
                            // ld_costs holds an extra scrap quantity here, not money: 6 units at 5
                            // % add 0.3.
                            if (ld_ausschproz > 0)
                            {
                                ld_costs = ld_ges_menge_lager / HundredBase * ld_ausschproz;
                            }

                            // A positive st_scrappercent replaces that amount unless scrap booking
                            // is switched off for the row. Example for 6 units at 20 %: the normal
                            // method adds 6 / 100 * 20 = 1.2, while method 2 adds 6 * 20 / 80 =
                            // 1.5, so 20 % of the resulting 7.5 is scrap.
                            if (Pb.Nz(rec.Dec("st_scrappercent"), 0) > 0 && Pb.Nz(rec.Dec("st_dontbookscrap"), 0) != 1)
                            {
                                if (il_matscrap_method == 2) // Schrottkosten Berechnung
                                {
                                    ld_costs = ld_ges_menge_lager * rec.Dec("st_scrappercent") / (HundredBase - rec.Dec("st_scrappercent"));
                                }
                                else
                                {
                                    // Normale Schrottkalkulation (1*(1+(S/100))
                                    ld_costs = ld_ges_menge_lager / HundredBase * rec.Dec("st_scrappercent");
                                }
                            }

                            // Losgr umrechnen bestehende Menge
                            if (il_lotSizeCalculationType == 1)  // Lieferung 1x, wenn Menge / EP > 0 => dann Anzahl = Qty
                            {
                                // The row's ausschuss value, divided by st_umr, is the fixed
                                // amount in this branch. It uses the same once-per-lot or
                                // spread-by-lot-size choice as the fixed quantity above.
                                ld_umr = Pb.Nz(rec.Dec("ausschuss"), 0) / rec.Dec("st_umr") * ll_wo_splits;
                            }
                            else
                            {
                                ld_umr = Pb.Nz(rec.Dec("ausschuss"), 0) / rec.Dec("st_umr") / ld_lotsize_wo * ac_anzahl * Rech(ll_first_row).Calcqty;
                            }
                        }

                        // Wird Komponente als normales Material verschrottet, wenn ein Ag hierauf gebucht wird
                        long ll_row = al_posfirst;
                        // Goes back to the first row of the component's own assembly (the row
                        // after its parent), then scans that level for operations (art 52) with a
                        // scrap rate below 100 %.
                        for (; ll_row > 1; ll_row--)
                        {
                            if (Lvl(ll_row - 1) < Lvl(al_posfirst))
                                break;
                        }
                        // Deeper rows are scanned too, but only operations on the component's own
                        // level count; the scan ends at the first shallower row.
                        for (; ll_row <= dw.RowCount; ll_row++)
                        {
                            if (Lvl(ll_row) < Lvl(al_posfirst))
                                break;
                            var rec_del = dw[ll_row];
                            // Only scrap rates strictly between 0 and 100 qualify, which keeps the
                            // yield divisor below positive.
                            if (Art(ll_row) == 52 && Lvl(ll_row) == Lvl(al_posfirst) && Pb.Nz(rec_del.Dec("ausschuss"), 0) != 0 && rec_del.Dec("ausschuss") < HundredBase)
                            {
                                string? ls_variantdef = rec_del.Str("shortvariantdef");
                                // The operation applies to every variant unless its variant
                                // definition is a 26-character flag string that is not all N; in
                                // that case VariantFlag must return J for the current variant.
                                if (ls_variantdef == null || ls_variantdef.Trim().Length != 26 || ls_variantdef == "NNNNNNNNNNNNNNNNNNNNNNNNNN" || VariantFlag(ls_variantdef, as_variant) == "J")
                                {
                                    // The operation is identified by its pos, or by pos_o when pos
                                    // is empty. Components name their operation in ag_ag_id.
                                    long ll_posRow = Pb.ToLong(rec_del.Dec("pos")) ?? Pb.ToLong(rec_del.Dec("pos_o")) ?? 0;
                                    long ll_del_row = 0;
                                    // Setting 2 searches forward from this component through the
                                    // following component rows for one assigned to the operation.
                                    // A non-component row or running past the last row ends the
                                    // search with -1.
                                    if (il_delete_routing_mat_scrap_behavior == 2) // Bis ZU 
                                    {
                                        for (ll_del_row = al_posfirst; ll_del_row <= dw.RowCount; ll_del_row++)
                                        {
                                            if (Art(ll_del_row) != 50) // Keine Komponente 
                                            {
                                                ll_del_row = -1;
                                                break;
                                            }
                                            if (LongOf(dw[ll_del_row].Str("ag_ag_id")) == ll_posRow)
                                            {
                                                break;
                                            }
                                        }
                                        if (ll_del_row > dw.RowCount)
                                            ll_del_row = -1;
                                    }

                                    // Setting 1 counts an operation only for the component
                                    // assigned to it. Setting 2 counts it when the forward search
                                    // found a match, which always lies at or after this row. Any
                                    // other setting counts every qualifying operation.
                                    if ((il_delete_routing_mat_scrap_behavior == 1 && LongOf(rec.Str("ag_ag_id")) == ll_posRow)
                                        || (il_delete_routing_mat_scrap_behavior == 2 && al_posfirst <= ll_del_row)
                                        || (il_delete_routing_mat_scrap_behavior != 1 && il_delete_routing_mat_scrap_behavior != 2))
                                    {
                                        // Each counted operation divides the factor by its yield.
                                        // Example: 10 % and 20 % give 1 / 0.9 / 0.8 ≈ 1.389.
                                        ld_scrap_factor = ld_scrap_factor / (OneBase - rec_del.Dec("ausschuss") / HundredBase);
                                    }
                                }
                            }
                        }
                        //
                        // Mengenberechnung inkl. Schrott und AG-Ausschuss
                        ld_ges_menge_lager = ld_ges_menge_lager + ld_costs + (ld_ges_menge_lager + ld_costs) * (ld_scrap_factor - OneBase);
                        // Scaled to the scale quantity plus the fixed lot quantity; the order
                        // matters because ld_umr is already an absolute quantity. A scale quantity
                        // of 0 counts as 1, as in of_calc_ag.
                        if (ic_staffelmenge == 0)
                            ic_staffelmenge = 1;
                        // Example: 6 per unit plus 1.2 scrap is 7.2, and times factor 1.389 that
                        // gives 10. With scale 50 and ld_umr 5, this makes 505 before rounding.
                        // ic_staffelmenge is a field, so a 1 set here stays in effect for later
                        // rows.
                        ld_ges_menge_lager = ld_ges_menge_lager * ic_staffelmenge + ld_umr;
                        //                            
                        // Runden 
                        ld_ges_menge_lager = Pb.OfRound(rec.Dec("round_type"), rec.Dec("round_dec"), Pb.Nz(ld_ges_menge_lager, 0));
                        // ld_quantity keeps the rounded total for the whole scale (505 in the
                        // example), while the row stores 505 / 50 = 10.1 per unit.
                        ld_quantity = ld_ges_menge_lager;
                        // Stored per unit of the scale again.
                        ld_ges_menge_lager = ld_ges_menge_lager / ic_staffelmenge;
                    }
                    rec.Set("st_ges_menge_lager", ld_ges_menge_lager); //zur Weiterbearbeitung nach Kalkulation
                    // Consumption is the stored total converted by st_umr: 10.1 with factor 2
                    // gives 20.2.
                    rec.Set("st_ges_menge_verbrauch", rec.Dec("st_ges_menge_lager") * rec.Dec("st_umr")); // für die Labels, Preis ist auf 1 Grundeinheit

                    // Assemblies (Ke E or M) are costed from their children, except in a one-level
                    // calculation, where only dispo S keeps this path. Every other component is
                    // priced as material in the else branch.
                    if ((Ke(al_posfirst) == "E" || Ke(al_posfirst) == "M") && (!ib_onelevel || rec.Str("st_dispo") == "S"))
                    {
                        ld_lotsize_wo = Rech(ll_first_row).LotsizeWo;
                        ll_wo_splits = Rech(ll_first_row).WoSplits;

                        // Passenden Parent waehlen, wenn ein Child existiert 
                        long ll_next_level = al_posfirst + 1 <= dw.RowCount ? Lvl(al_posfirst + 1) : 0;
                        // A child exists only when the next row is deeper. ll_next_level is that
                        // child's level, and it gets a fresh record.
                        if (al_posfirst + 1 <= dw.RowCount && Lvl(al_posfirst + 1) > ll_first_row)
                        {
                            of_calc_rinit(ll_next_level);
                            rec.Set("child", OneBase);
                            // The child level is calculated for the component's rounded total, or
                            // for st_menge_lager itself when the quantity-per is not positive.
                            if (rec.Dec("st_menge_je") > 0)
                            {
                                Rech(ll_next_level).Calcqty = ld_quantity ?? 0;
                            }
                            else
                            {
                                Rech(ll_next_level).Calcqty = rec.Dec("st_menge_lager") ?? 0;
                            }
                            Rech(ll_next_level).Dispo = rec.Str("st_dispo");

                            if (Pb.Ne(rec.Str("st_dispo"), "A"))   // also nicht OrderRelated
                            {
                                ld_losgr_kalk = Pb.Nz(rec.Dec("losgr"), 0);
                                // Children that are not order-related use the sub-lot size only
                                // with ib_considerSubLotSize: Calcqty 505 with losgr 200 gives
                                // Ceiling(2.525) = 3 lots. Otherwise the whole quantity is one
                                // lot.
                                if (ib_considerSubLotSize && Pb.Ne(ld_losgr_kalk, 0))
                                {
                                    Rech(ll_next_level).LotsizeWo = ld_losgr_kalk.Value;
                                    Rech(ll_next_level).WoSplits = (long)Math.Ceiling(Rech(ll_next_level).Calcqty / ld_losgr_kalk.Value);
                                }
                                else
                                {
                                    Rech(ll_next_level).WoSplits = 1;
                                    Rech(ll_next_level).LotsizeWo = Rech(ll_next_level).Calcqty;
                                }
                            }
                            else
                            {
                                ld_losgr_kalk = Pb.Nz(rec.Dec("losgr"), 0);
                                // Order-related children: the lot size is capped at what one
                                // parent lot needs, which is the parent lot size times the
                                // per-unit quantity.
                                ld_wo_menge = ld_lotsize_wo * ld_ges_menge_lager;
                                ld_losgr_kalk = Pb.Min(ld_losgr_kalk, ld_wo_menge);
                                if (ib_considerSubLotSize && Pb.Ne(ld_losgr_kalk, 0))               // im Standard nicht., weil für den UG die Stücklistenauflegung gelten soll
                                {
                                    Rech(ll_next_level).LotsizeWo = ld_losgr_kalk ?? 0;
                                    ll_wo_splits = Rech(ll_first_row).WoSplits;  // Losanzahl übernehmen

                                    // Bereich von Losen
                                    if (Pb.Ne(ll_wo_splits * ld_wo_menge, ld_quantity) && ll_wo_splits > 1)
                                    {
                                        decimal? ld_resto = ld_quantity - (ll_wo_splits - 1) * ld_wo_menge; // Restmenge
                                        long ll_merken_losnr1 = (long)Math.Ceiling(ld_wo_menge.Value / ld_losgr_kalk.Value) * (ll_wo_splits - 1);
                                        long ll_merken_losnr2 = (long)Math.Ceiling(ld_resto.Value / ld_losgr_kalk.Value);
                                        Rech(ll_next_level).WoSplits = ll_merken_losnr1 + ll_merken_losnr2;
                                    }
                                    else
                                    {
                                        // With one parent lot or an even division, the total
                                        // quantity is divided directly by the lot size.
                                        Rech(ll_next_level).WoSplits = (long)Math.Ceiling(ld_quantity.Value / ld_losgr_kalk.Value);
                                    }
                                }
                                else
                                {
                                    // Without a sub-lot size, the child inherits this level's lot
                                    // size and split count.
                                    Rech(ll_next_level).LotsizeWo = ld_lotsize_wo ?? 0;
                                    Rech(ll_next_level).WoSplits = ll_wo_splits;
                                }
                            }
                            Rech(ll_next_level).LotsizeWo = Math.Abs(Rech(ll_next_level).LotsizeWo);
                            //
                            if (rec.Str("st_option") == "I" || rec.Str("st_option") == "J")
                            {
                                // An optional component makes its whole child level optional, so J
                                // rows below it become I.
                                Rech(ll_next_level).Option = "J";
                            }

                            // The children are calculated for the component's per-unit quantity
                            // converted by st_umr, with the component's incoming quantity passed
                            // as ac_baugruppe_anzahl; the loop resumes where they end.
                            al_pos = of_calc_total(ld_ges_menge_lager * rec.Dec("st_umr"), al_pos, false, ac_anzahl, rec.Str("st_itemcode"), ls_variant);
                            //
                            // Preise und Kalkulationsdaten übernehmen
                            //
                            if (rec.Str("st_option") != "I" && rec.Str("st_option") != "J")// Option
                            {
                                // Unless the row is optional, the next level's sums are added to
                                // this level's record. Costs roll up this way one level per
                                // return.
                                var recAg = Rech(ll_first_parent);
                                var recAgNext = Rech(ll_first_parent + 1); // nächste ebene
                                recAg.Ekpreis = recAg.Ekpreis + recAgNext.Ekpreis;
                                recAg.EkpreisVollkosten = recAg.EkpreisVollkosten + recAgNext.EkpreisVollkosten;
                                recAg.EkpreisGrenzkosten = recAg.EkpreisGrenzkosten + recAgNext.EkpreisGrenzkosten;
                                recAg.Gewicht = recAg.Gewicht + recAgNext.Gewicht;
                                recAg.GewichtBrutto = recAg.GewichtBrutto + recAgNext.GewichtBrutto;
                                recAg.Te = recAg.Te + recAgNext.Te;
                                recAg.Wik = recAg.Wik + recAgNext.Wik;
                                recAg.Grenzkosten = recAg.Grenzkosten + recAgNext.Grenzkosten;
                                recAg.Vollkosten = recAg.Vollkosten + recAgNext.Vollkosten;
                                recAg.FertkstVk = recAg.FertkstVk + recAgNext.FertkstVk;
                                recAg.FertkstGk = recAg.FertkstGk + recAgNext.FertkstGk;
                                recAg.Matkst = recAg.Matkst + recAgNext.Matkst;
                                recAg.FagKosten = recAg.FagKosten + recAgNext.FagKosten;
                            }
                            // recDeep is the record the children have just filled, and its sums
                            // are copied into the component row.
                            var recDeep = Rech(ll_first_row + 1);

                            // EP vom Lager?
                            if (rec.Dec("st_ges_menge_lager") > 0)
                                rec.Set("st_ekpreis", recDeep.Ekpreis / rec.Dec("st_ges_menge_lager"));
                            //
                            rec.Set("st_ekpreis", recDeep.Ekpreis);
                            rec.Set("st_gesekpreis", recDeep.Ekpreis);

                            rec.Set("st_ekpreis_vk", recDeep.EkpreisVollkosten);
                            rec.Set("st_ekpreis_gk", recDeep.EkpreisGrenzkosten);

                            rec.Set("st_gewicht", recDeep.Gewicht);
                            rec.Set("st_gewichtbr", recDeep.GewichtBrutto);
                            rec.Set("st_gewicht_me", is_gewicht_me);
                            rec.Set("st_gewicht_umr", ic_gewicht_umr);
                            //
                            rec.Set("st_fag_kosten", recDeep.FagKosten);
                            rec.Set("ag_tgesamt", recDeep.Te);
                            rec.Set("ag_grenzkosten", recDeep.Grenzkosten);
                            rec.Set("ag_vollkosten", recDeep.Vollkosten);
                            rec.Set("wik", recDeep.Wik);

                            rec.Set("fertkst_vk", recDeep.FertkstVk);
                            rec.Set("fertkst_gk", recDeep.FertkstGk);
                            rec.Set("matkst", recDeep.Matkst);

                            // The per-scale columns hold unit values: subtree totals divided by
                            // the per-unit quantity, e.g. Matkst 202 over 10.1 gives 20. With a
                            // quantity of 0, these columns are left as they were.
                            if (ld_ges_menge_lager > 0)
                            {
                                rec.Set("mk" + ii_staffel.ToString(), recDeep.Matkst / ld_ges_menge_lager);
                                rec.Set("fkgk" + ii_staffel.ToString(), recDeep.FertkstGk / ld_ges_menge_lager);
                                rec.Set("fkvk" + ii_staffel.ToString(), recDeep.FertkstVk / ld_ges_menge_lager);
                                rec.Set("hkgk" + ii_staffel.ToString(), (recDeep.FertkstGk + recDeep.Matkst) / ld_ges_menge_lager);
                                rec.Set("hkvk" + ii_staffel.ToString(), (recDeep.FertkstVk + recDeep.Matkst) / ld_ges_menge_lager);
                                rec.Set("tges" + ii_staffel.ToString(), recDeep.Te / ld_ges_menge_lager);
                                rec.Set("vkvkm" + ii_staffel.ToString(), Pb.Nz(recDeep.Vkvk / ld_ges_menge_lager, 0));
                                //
                                if (recDeep.Vkvk > 0)
                                    lb_vkvk = true;
                            }
                        }
                        else // kein Child dann 0
                        {
                            // EPs zurücksetzen
                            rec.Set("st_ekpreis", 0);
                            // Without child rows there is nothing to cost the assembly from, so
                            // its costs, times, weights and per-scale columns are cleared.
                            rec.Set("ag_grenzkosten", 0);
                            rec.Set("ag_vollkosten", 0);
                            rec.Set("ag_te", 0);
                            rec.Set("st_gesekpreis", 0);
                            rec.Set("matkst", 0);
                            rec.Set("fertkst_vk", 0);
                            rec.Set("fertkst_gk", 0);
                            rec.Set("child", 0); // wegen Prä-Kalkultion
                            rec.Set("st_gewicht", 0);
                            rec.Set("st_gewichtbr", 0);
                            rec.Set("ag_tgesamt", 0);
                            rec.Set("mk" + ii_staffel.ToString(), 0);
                            rec.Set("fkgk" + ii_staffel.ToString(), 0);
                            rec.Set("fkvk" + ii_staffel.ToString(), 0);
                            rec.Set("hkgk" + ii_staffel.ToString(), 0);
                            rec.Set("hkvk" + ii_staffel.ToString(), 0);
                            rec.Set("tges" + ii_staffel.ToString(), 0);
                            rec.Set("vkvkm" + ii_staffel.ToString(), 0);
                        }


                        //  
                        if (Pb.Eq(rec.Dec("aktiv"), OneBase))
                        {
                            // Surcharges per position apply only to active rows with a positive
                            // quantity, in interactive multi-level runs with
                            // ib_zuschlag_auf_jede_pos set.
                            if (rec.Dec("st_ges_menge_lager") > 0)
                            {
                                // Zuschlag addieren
                                if (!ib_batchkalk && !ib_onelevel && ib_zuschlag_auf_jede_pos)
                                {
                                    if (ib_zuschlag_posschema)
                                    {
                                        // The row's own surcharge schema is used, else the default
                                        // is_schemadetail; String2Array turns it into surcharge
                                        // items.
                                        string ls_schemadetail = Pb.Nz(rec.Str("schemadetail"), "");
                                        if (ls_schemadetail == "")
                                            ls_schemadetail = is_schemadetail;

                                        List<PkSurcharge> as_aschemaItems = String2Array(ls_schemadetail);
                                        of_calc_zuschlag(al_posfirst, as_aschemaItems, ld_ges_menge_lager, ref lb_vkvk);
                                    }
                                    else
                                        of_calc_zuschlag(al_posfirst, istr_zuschlag, ld_ges_menge_lager, ref lb_vkvk);

                                    if (rec.Str("st_option") != "I" && rec.Str("st_option") != "J")
                                    {
                                        // The row's per-unit vkvkm times its quantity is added to
                                        // this level's Vkvk, except for optional rows.
                                        Rech(ll_first_parent).Vkvk = Rech(ll_first_parent).Vkvk + Pb.Nz(rec.Dec("vkvkm" + ii_staffel.ToString()) * ld_ges_menge_lager, 0);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //
                        // Gewichtsdaten
                        if (rec.Dec("st_gewicht") == null)
                            rec.Set("st_gewicht", 0);
                        if (rec.Dec("st_gewichtbr") == null)
                            rec.Set("st_gewichtbr", 0);
                        if (rec.Str("st_gewicht_me") == null)
                            rec.Set("st_gewicht_me", is_gewicht_me);
                        if (rec.Dec("st_gewicht_umr") == null)
                            rec.Set("st_gewicht_umr", ic_gewicht_umr);

                        // Material is priced when its quantity is positive, or at any quantity
                        // when ib_kalk_negqty is set; otherwise price and costs are 0.
                        if (ib_kalk_negqty || ld_ges_menge_lager > 0) // Negative Menge per Schlüsselschalter
                        {
                            var oldLevel = Rech(ll_first_row); // original Kom-Daten....
                            // ld_divisor is the quantity used to find the price break. When the
                            // lot size differs from the calculation quantity, it is rounded up to
                            // whole lots: 2 * scale 50 = 100 over lot 40 gives Ceiling(2.5) * 40 =
                            // 120, times st_menge_lager / st_menge_je. Below one lot, the full lot
                            // is used.
                            if (oldLevel.LotsizeWo != oldLevel.Calcqty && rec.Dec("st_menge_je") > 0)
                            {
                                if (ac_anzahl * ic_staffelmenge > oldLevel.LotsizeWo)
                                {
                                    ld_divisor = Pb.Ceiling(ac_anzahl * ic_staffelmenge / oldLevel.LotsizeWo) * oldLevel.LotsizeWo * rec.Dec("st_menge_lager") / rec.Dec("st_menge_je");
                                }
                                else
                                {
                                    ld_divisor = oldLevel.LotsizeWo * rec.Dec("st_menge_lager") / rec.Dec("st_menge_je");
                                }
                            }
                            else
                            {
                                // Otherwise the price break is looked up for the per-unit quantity
                                // times the scale quantity.
                                ld_divisor = ld_ges_menge_lager * ic_staffelmenge;
                            }
                            ld_price = of_calc_staffelpreis(al_posfirst, ld_divisor ?? 0); // wegen Preisstaffel

                            // The row's costs are its per-unit quantity times the price found:
                            // 10.1 at 3 gives 30.3.
                            ld_costs = ld_ges_menge_lager * ld_price;
                        }
                        else
                        {
                            ld_costs = 0;
                            ld_price = 0;
                        }
                        // 
                        rec.Set("matkst", ld_costs);
                        rec.Set("st_gesekpreis", ld_costs);
                        rec.Set("st_ekpreis", ld_price);

                        // Null percentages are stored as 0, so the full-cost and marginal-cost
                        // prices below come out as 0. With 120 %, costs of 30.3 give 36.36.
                        if (rec.Dec("ges_grenzkosten_pz") == null)
                            rec.Set("ges_grenzkosten_pz", 0);

                        if (rec.Dec("ges_vollkosten_pz") == null)
                            rec.Set("ges_vollkosten_pz", 0);

                        // EPs       
                        rec.Set("st_ekpreis_vk", ld_costs / HundredBase * rec.Dec("ges_vollkosten_pz"));
                        rec.Set("st_ekpreis_gk", ld_costs / HundredBase * rec.Dec("ges_grenzkosten_pz"));

                        rec.Set("st_fag_kosten", 0);

                        if (rec.Str("st_option") != "I" && rec.Str("st_option") != "J")// Option
                        {
                            // eigene Kosten vor Zuschläge zu addieren....
                            var recAg = Rech(ll_first_parent);
                            // Costs are added before surcharges. EkpreisEu collects only rows
                            // flagged iseu Y.
                            recAg.Ekpreis = recAg.Ekpreis + Pb.Nz(ld_costs, 0);
                            if (rec.Str("iseu") == "Y") recAg.EkpreisEu = recAg.EkpreisEu + Pb.Nz(ld_costs, 0);
                            recAg.EkpreisVollkosten = recAg.EkpreisVollkosten + Pb.Nz(ld_costs / HundredBase * rec.Dec("ges_vollkosten_pz"), 0);
                            recAg.EkpreisGrenzkosten = recAg.EkpreisGrenzkosten + Pb.Nz(ld_costs / HundredBase * rec.Dec("ges_grenzkosten_pz"), 0);
                            recAg.Matkst = recAg.Matkst + Pb.Nz(ld_costs, 0);
                            // Weight is scaled by the lot size of the level above this block and
                            // converted from the row's weight factor to ic_gewicht_umr. Example:
                            // 10.1 * lot 1 * 0.5 * factor 1 / 1 = 5.05.
                            ld_divisor = Rech(ll_first_parent - 1).LotsizeWo;
                            // Alle Stufen mit den MengenDaten nach unten durchsummieren...
                            ld_weight = ld_ges_menge_lager * ld_divisor * rec.Dec("st_gewicht") * rec.Dec("st_gewicht_umr") / ic_gewicht_umr;
                            ld_brweight = ld_ges_menge_lager * ld_divisor * rec.Dec("st_gewichtbr") * rec.Dec("st_gewicht_umr") / ic_gewicht_umr;
                            recAg.Gewicht = recAg.Gewicht + Pb.Nz(ld_weight, 0);
                            recAg.GewichtBrutto = recAg.GewichtBrutto + Pb.Nz(ld_brweight, 0);
                        }

                        // Staffel von hier noch löschen.
                        rec.Set("tges" + ii_staffel.ToString(), 0);
                        // A material row has no production time or costs per scale; its mk column
                        // takes the unit price.
                        rec.Set("mk" + ii_staffel.ToString(), ld_price);
                        rec.Set("fkgk" + ii_staffel.ToString(), 0);
                        rec.Set("fkvk" + ii_staffel.ToString(), 0);

                        if (ld_ges_menge_lager > 0)
                        {
                            // The hk columns combine ld_costs with the per-unit full-cost or
                            // marginal-cost price. They are written only when the quantity is
                            // positive.
                            rec.Set("hkgk" + ii_staffel.ToString(), ld_costs + rec.Dec("st_ekpreis_gk") / ld_ges_menge_lager);
                            rec.Set("hkvk" + ii_staffel.ToString(), ld_costs + rec.Dec("st_ekpreis_vk") / ld_ges_menge_lager);
                        }
                        rec.Set("tges" + ii_staffel.ToString(), 0);
                        //
                        rec.Set("fertkst_vk", 0);
                        rec.Set("fertkst_gk", 0);
                        rec.Set("ag_te", 0);
                        rec.Set("ag_grenzkosten", 0);
                        rec.Set("ag_vollkosten", 0);
                        rec.Set("child", 0);
                        rec.Set("ag_tgesamt", 0);
                        rec.Set("wik", 0);

                        // Rows below a material component are still walked, with quantity 0 and
                        // into a reset record, so they get positions and flags; their sums are not
                        // taken over into this row.
                        if (Lvl(al_pos) > Lvl(al_posfirst))
                        {
                            of_calc_rinit(ll_first_parent + 1);
                            rec.Set("child", OneBase);
                            al_pos = of_calc_total(0, al_pos, false, 0, "", ls_variant);
                        }
                        else
                        {
                            rec.Set("child", 0);
                        }
                    }

                    // siblings is 1 when the row where the loop continues is on this component's
                    // level or deeper.
                    rec.Set("siblings", Lvl(al_pos) >= Lvl(al_posfirst) ? OneBase : 0);
                }
                else if (art_100 == 52 || art_100 == 54) // External Work & Repetiteur 
                {
                    // The loop continues one row after the index of_calc_ag returns, unlike the
                    // recursive calls, whose return value is already the next row.
                    al_pos = of_calc_ag(al_pos, ac_anzahl, ll_first_parent, ac_baugruppe_anzahl, as_itemcode, as_variant);
                    al_pos++;
                }
                else
                {
                    var rec = dw[al_pos];
                    if (rec.Dec("aktiv") == null)
                    {
                        rec.Set("aktiv", OneBase);
                    }

                    // Any other row takes the incoming quantity unchanged. Its flags come from the
                    // next row's level: the same level sets siblings only, a deeper level sets
                    // both, and a shallower level sets neither.
                    rec.Set("st_ges_menge_lager", ac_anzahl);

                    if (Lvl(al_pos + 1) == Lvl(al_pos))
                    {
                        rec.Set("siblings", OneBase);
                        rec.Set("child", 0);
                    }
                    else if (Lvl(al_pos + 1) > Lvl(al_pos))
                    {
                        rec.Set("siblings", OneBase);
                        rec.Set("child", OneBase);
                    }
                    else
                    {
                        rec.Set("siblings", 0);
                        rec.Set("child", 0);
                    }

                    al_pos++;
                }
            }
            else // Kind der Komponente
            {
                // Deeper rows that no branch above consumed are stepped over.
                al_pos++;
            }
        } // While loop   

        if (ab_first)
        {
            // of_nummerierung runs once, after the whole structure has been calculated.
            of_nummerierung();
        }
        else
        {
            if (!lb_vkvk)
            {
                // If no row in this call produced a positive Vkvk, the level's Vkvk is cleared, so
                // the level carries none up to its caller.
                Rech(ll_first_parent).Vkvk = 0; // Zuschläge
            }
        }
        // al_pos is the first row not handled here: past the last row, a row on a shallower level,
        // or the end-of-structure row.
        return al_pos;
    }
}
