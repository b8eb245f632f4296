/*
 * Prices one operation row and the rows nested under it for a given quantity. It returns the index
 * of the last nested row, so the caller can carry on after the subtree. The steps run in a fixed
 * order. First it fills column defaults, derives the lot size and decides whether the operation is
 * active. A first pass over the nested rows numbers them and picks the rows to use, which can
 * overwrite the operation's own time columns. Times and costs are then computed, a second pass
 * prices the Art 55 and Art 58 children, and the results are added to the per-level objects
 * returned by Rech, which the rest of the class shares.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BeasBusiness.Others.Precalculation.Engine
{
	internal sealed partial class PkEngine
	{
		/// <summary>
		/// al_pos is the operation's row index, ac_anzahl the quantity to price, and ll_olevel the
		/// level whose AgPos counter numbers this operation. The return value is the index of the
		/// last nested row, or al_pos itself when nothing is nested.
		/// </summary>
		private long of_calc_ag(long al_pos, decimal? ac_anzahl, long ll_olevel, decimal? ac_baugruppe_anzahl, string as_itemcode, string as_shortvariant)
		{
			const int ge1 = 1;
			const int ge100 = 100;
			const int ge2 = 2;
			const int ge3 = 3;
			long ll_losgr_wo = 0;
			decimal? ld_wik = 0m, ld_fkgk = 0m, ld_fkvk = 0m, ld_tges = 0m, ld_pkgk = 0m, ld_pkvk = 0m;
			decimal? ld_child_gk = 0m, ld_child_vk = 0m, ld_child_zeit = 0m, ld_sum_vk = 0m, ld_sum_gk = 0m;
			decimal? ld_te = 0m, ld_tezeit = 0m, ld_thzeit = 0m, ld_tnzeit = 0m, ld_trzeit = 0m;
			decimal? ld_matkst = 0m;
			decimal? ld_fag_gk, ld_fag_vk;
			long ll_op_pos = 10, ll_ppos = 10, ll_text_pos = 10;
			long ll_lvl;
			long ll_at;
			decimal? ld_dec = 0m;
			decimal? ld_menge;
			bool lb_vorhanden = false;
			bool lb_paral = false;
			PkRow al_dw;
			// ll_at keeps the operation's own index, because al_pos is moved forward by both child
			// loops and reset between them.
			ll_lvl = Lvl(al_pos);
			ll_at = al_pos;
			al_dw = dw[ll_at];
			// wo_splits comes from the level one above this row's level, clamped so that a
			// top-level row reads level 1.
			al_dw.Set("wo_splits", Rech(Math.Max(1, ll_lvl - 1)).WoSplits);
			// Every column the arithmetic below reads gets an of_isnullcol call with its default
			// (1 for aktiv, ag_nutzen and ag_anzahl, 0 for times and rates), so later formulas
			// work from set values.
			of_isnullcol(al_pos, "aktiv", 1);
			of_isnullcol(al_pos, "ag_tr_ges", 0);
			of_isnullcol(al_pos, "ag_tr_je_stck", 0);
			of_isnullcol(al_pos, "ag_te", 0);
			of_isnullcol(al_pos, "ag_th", 0);
			of_isnullcol(al_pos, "ag_tn", 0);
			of_isnullcol(al_pos, "ag_nutzen", 1);
			of_isnullcol(al_pos, "ag_anzahl", 1);
			of_isnullcol(al_pos, "ag_vollkosten", 0);
			of_isnullcol(al_pos, "ag_grenzkosten", 0);
			of_isnullcol(al_pos, "matkst", 0);
			of_isnullcol(al_pos, "trgk", 0);
			of_isnullcol(al_pos, "tngk", 0);
			of_isnullcol(al_pos, "thgk", 0);
			of_isnullcol(al_pos, "pgk", 0);
			of_isnullcol(al_pos, "trvk", 0);
			of_isnullcol(al_pos, "tnvk", 0);
			of_isnullcol(al_pos, "thvk", 0);
			of_isnullcol(al_pos, "pvk", 0);
			// A negative quantity is priced as zero.
			if (ac_anzahl < 0)
			{
				ac_anzahl = 0;
			}
			al_dw.Set("st_itemcode", as_itemcode);
			al_dw.Set("anzahl_gesamt", ac_anzahl);
			al_dw.Set("st_ges_menge_lager", ac_anzahl);
			al_dw.Set("anzahl_baugruppe", ac_baugruppe_anzahl);
			// losgr is taken from the level's Calcqty unless lot size type 2 applies with Dispo
			// "B". In that case it is WoSplits × LotsizeWo, for example 3 × 50 = 150. If the
			// result is zero, ac_anzahl is used instead, and if that is also zero, the lot size is
			// 1. ld_dec is later used as a divisor, so it must not stay zero.
			ll_losgr_wo = Rech(ll_lvl).WoSplits;
			if (il_lotSizeCalculationType != 2 || Pb.Ne(Rech(ll_lvl).Dispo, "B"))
			{
				ld_dec = Rech(ll_lvl).Calcqty;
			}
			else
			{
				ld_dec = ll_losgr_wo * Rech(ll_lvl).LotsizeWo;
			}
			if (Pb.Eq(ld_dec, 0m))
			{
				ld_dec = ac_anzahl;
			}
			if (Pb.Eq(ld_dec, 0m))
			{
				ld_dec = ge1;
			}
			al_dw.Set("losgr", ld_dec);
			if (al_dw.Str("st_option") == null)
			{
				al_dw.Set("st_option", "N");
			}
			// A batch run leaves bmpname as it is, but a non-empty bitmapname always replaces it,
			// batch or not.
			if (!ib_batchkalk && (Pb.Nz(al_dw.Str("bmpname"), "").Trim() == ""))
			{
				al_dw.Set("bmpname", "bmp\\operation.png");
			}
			if (Pb.Nz(al_dw.Str("bitmapname"), "") != "")
			{
				al_dw.Set("bmpname", al_dw.Str("bitmapname"));
			}
			// The activity rule applies only when something is to be produced. ld_menge is
			// quantity × lot size. Codes: K deactivates at or above aktiv_wert1, G at or below it,
			// and Z outside the range aktiv_wert1 to aktiv_wert2. For example, with Z between 10
			// and 100, 2 × 100 = 200 deactivates the row. N always deactivates, J keeps the row,
			// and any other code is rewritten to J.
			DefaultQuantityPer(al_pos);
			if (ac_anzahl > 0)
			{
				ld_menge = ac_anzahl * ld_dec;
				switch (Pb.Nz(al_dw.Str("aktiv_formel"), "").ToUpperInvariant())
				{
					case "K":
						if (ld_menge >= Pb.Nz(al_dw.Dec("aktiv_wert1"), 0m))
						{
							ac_anzahl = 0m;
						}
						break;
					case "G":
						if (ld_menge <= Pb.Nz(al_dw.Dec("aktiv_wert1"), 0m))
						{
							ac_anzahl = 0m;
						}
						break;
					case "Z":
						if (ld_menge < Pb.Nz(al_dw.Dec("aktiv_wert1"), 0m) || ld_menge > Pb.Nz(al_dw.Dec("aktiv_wert2"), 0m))
						{
							ac_anzahl = 0m;
						}
						break;
					case "N":
						ac_anzahl = 0m;
						break;
					case "J":
						break;
					default:
						al_dw.Set("aktiv_formel", "J");
						break;
				}
				// If the first character of flags reads as 1, the row is deactivated, whatever the
				// formula said.
				string? txt = al_dw.Str("flags");
				if (txt?.Length > 0)
				{
					if (LongOf(txt[..1]) == 1)
					{
						ac_anzahl = 0m;
					}
				}
				al_dw.Set("aktiv", Pb.Eq(ac_anzahl, 0m) ? 0 : 1);
			}
			// The date and variant checks can only switch the row off. Once aktiv is 0, ac_anzahl
			// is forced to 0, so every quantity-scaled time and cost below comes out as zero.
			if (!DateActive(al_dw))
			{
				al_dw.Set("aktiv", 0m);
			}
			if (!VariantActive(al_dw, as_shortvariant))
			{
				al_dw.Set("aktiv", 0m);
			}
			if (Pb.Eq(al_dw.Dec("aktiv"), 0m))
			{
				ac_anzahl = 0m;
			}
			// The level's AgPos counter advances by ii_aplschritt on each call, so operations at
			// the same level get increasing positions.
			Rech(ll_olevel).AgPos += ii_aplschritt;
			al_dw.Set("pos", Rech(ll_olevel).AgPos);
			al_dw.Set("wik", 0);
			ld_wik = 0m;
			lb_paral = false;
			//CHILDS
			if (Lvl(al_pos + 1) > Lvl(al_pos))
			{
				// The first pass visits each following row while its level is deeper than the
				// operation's. Art 58, Art 55 and Art 56 rows each keep their own position
				// counter, starting at 10 and stepping by 10.
				al_dw.Set("child", ge1);
				while (al_pos < dw.RowCount && (Lvl(al_pos + 1) > ll_lvl))
				{
					al_pos += (1);
					PkRow al_dw1 = dw[al_pos];
					of_isnullcol(al_pos, "aktiv", 1m);
					al_dw1.Set("child", 0m);
					al_dw1.Set("anzahl_gesamt", ac_anzahl);
					al_dw1.Set("anzahl_baugruppe", ac_baugruppe_anzahl);
					al_dw1.Set("st_ges_menge_lager", ac_anzahl);
					DefaultQuantityPer(al_pos);
					if (Art(al_pos) == 58)
					{
						if (ac_anzahl > 0)
						{
							// An Art 58 row with no st_sww defaults to W. H rows only get a
							// position here. Rows with st_sa 1 that are not H get their time
							// recomputed from the operation's lot size.
							al_dw1.Set("st_sww", al_dw1.Str("st_sww") ?? "W");
							al_dw1.Set("matkst", (decimal?)null);
							al_dw1.Set("fertkst_vk", (decimal?)null);
							al_dw1.Set("fertkst_gk", (decimal?)null);
							al_dw1.Set("ag_tgesamt", (decimal?)null);
							if (al_dw1.Str("st_sww") == "H")
							{
								al_dw1.Set("fag_transportprice", (decimal?)null);
								al_dw1.Set("pos", ll_op_pos);
								al_dw1.Set("pos_o", ll_op_pos);
								ll_op_pos += 10;
							}
							if (Pb.Trim(al_dw1.Str("st_sa")) == "1" && Pb.Ne(al_dw1.Str("st_sww"), "H"))
							{
								al_dw1.Set("pos", ll_op_pos);
								al_dw1.Set("pos_o", ll_op_pos);
								ll_op_pos += 10;
								// This setup share per piece uses the operation's ag_tr_ges, not
								// the child's: ll_losgr_wo × ag_tr_ges / lot size.
								al_dw1.Set("ag_tr_je_stck", ll_losgr_wo * al_dw.Dec("ag_tr_ges") / ld_dec);
								if (Pb.Eq(al_dw.Dec("aktiv"), 0m))
								{
									ld_tezeit = 0m;
								}
								else if (Pb.Nz(al_dw1.Dec("ag_menge_je"), 0) > 0)
								{
									ld_tezeit = ac_anzahl * al_dw1.Dec("ag_te") / al_dw1.Dec("ag_menge_je");
								}
								else if (Pb.Ne(ld_dec, 0m))
								{
									ld_tezeit = al_dw1.Dec("ag_te") / ld_dec;
								}
								if (Pb.Nz(al_dw1.Dec("ag_nutzen"), 0) > 0)
								{
									ld_tezeit /= al_dw1.Dec("ag_nutzen");
								}
								if (Pb.Nz(al_dw1.Dec("ag_anzahl"), 0) > 0)
								{
									ld_tezeit *= al_dw1.Dec("ag_anzahl");
								}
								al_dw1.Set("ag_tgesamt", (ld_tezeit + al_dw1.Dec("ag_tr_je_stck")) * al_dw1.Dec("ag_menge_zeitje"));
								//als Alternativoperation kennzeichnen
								if (Pb.Eq(al_dw1.Dec("aktiv"), ge1))
								{
									// The first active st_sa 1 row copies its time, quantity and
									// timetype columns into the operation and sets lb_vorhanden.
									// Any later active one is deactivated, so only one such row
									// feeds the operation. This pass runs before the time
									// calculation below, so the copied values are the ones that
									// get priced.
									if (lb_vorhanden == false)
									{
										al_dw.Set("ag_tr_ges", al_dw1.Dec("ag_tr_ges"));
										al_dw.Set("ag_tr2", al_dw1.Dec("ag_tr_ges"));
										al_dw.Set("ag_te", al_dw1.Dec("ag_te"));
										al_dw.Set("ag_menge_zeitje", al_dw1.Dec("ag_menge_zeitje") ?? 1);
										al_dw.Set("ag_menge_je", al_dw1.Dec("ag_menge_je") ?? il_apl_je);
										al_dw.Set("ag_nutzen", al_dw1.Dec("ag_nutzen") ?? 1);
										al_dw.Set("ag_anzahl", al_dw1.Dec("ag_anzahl") ?? 1);
										al_dw.Set("timetype_id", al_dw1.Str("timetype_id"));
										al_dw.Set("timetype_gk_pz", al_dw1.Dec("timetype_gk_pz") ?? 0m);
										al_dw.Set("timetype_vk_pz", al_dw1.Dec("timetype_vk_pz") ?? 0m);
										//als Hauptoperation kennzeichnen
										lb_vorhanden = true;
									}
									else
									{
										al_dw1.Set("aktiv", 0m);
									}
								}
							}
						}
					}
					else if (Art(al_pos) == 55)
					{
						al_dw1.Set("matkst", (decimal?)null);
						al_dw1.Set("fertkst_vk", (decimal?)null);
						al_dw1.Set("fertkst_gk", (decimal?)null);
						al_dw1.Set("ag_tgesamt", (decimal?)null);
						if (Pb.Nz(al_dw1.Str("st_sa"), "").Trim() == "1")
						{
							if (Pb.Eq(al_dw1.Dec("aktiv"), 1))
							{
								// Among st_sa 1 parallel rows, the first active one is numbered
								// and shown as parallel. Later active ones are shown as
								// alternatives and deactivated, so the second pass skips their
								// costs. Inactive ones are only re-iconed.
								if (lb_paral == false)
								{
									al_dw1.Set("bmpname", "bmp\\operation_parallel.png");
									al_dw1.Set("pos", ll_ppos);
									al_dw1.Set("pos_o", ll_ppos);
									ll_ppos += 10;
									lb_paral = true;
								}
								else
								{
									al_dw1.Set("bmpname", "bmp\\operation_alternativ.png");
									al_dw1.Set("aktiv", 0m);//dann wird die MK NICHT berechnet
								}
							}
							else
							{
								al_dw1.Set("bmpname", "bmp\\operation_alternativ.png");
							}
						}
						else
						{
							//als Parallelop kennzeichnen 
							al_dw1.Set("bmpname", "bmp\\operation_parallel.png");
							al_dw1.Set("pos", ll_ppos);
							al_dw1.Set("pos_o", ll_ppos);
							ll_ppos += 10;
						}
					}
					else if (Art(al_pos) == 56)
					{
						//als Textoperat. kennzeichnen
						al_dw1.Set("pos", ll_text_pos);
						al_dw1.Set("pos_o", ll_text_pos);
						ll_text_pos += 10;
					}
					// siblings is rewritten on every iteration. The value left after the loop
					// compares the operation's level with the level of the row just after its last
					// child.
					al_dw.Set("siblings", Lvl(ll_at) == Lvl(al_pos + 1) ? 1 : 0);
				}
			}//CHILDS zuende

			else
			{
				al_dw.Set("child", 0m);
				al_dw.Set("siblings", Lvl(ll_at) == Lvl((ll_at) + 1) ? 1 : 0);
			}
			//AWStunden
			if (ac_anzahl > 0)
			{
				al_dw.Set("ag_tr_je_stck", al_dw.Dec("ag_tr_ges"));
			}
			if (ac_anzahl > 0)
			{
				if (ll_olevel == 2)
				{
					// On level 2 the setup time per piece is divided by the quantity too. It is
					// multiplied back by ac_anzahl later, so there the setup is not scaled by
					// quantity. Example: ag_tr_ges 30, WoSplits 1, lot size 100, quantity 2 gives
					// 0.15 × 2 = 0.3 on level 2, otherwise 0.3 × 2 = 0.6.
					al_dw.Set("ag_tr_je_stck", ll_losgr_wo * al_dw.Dec("ag_tr_ges") / (ld_dec * ac_anzahl));
				}
				else
				{
					al_dw.Set("ag_tr_je_stck", ll_losgr_wo * al_dw.Dec("ag_tr_ges") / ld_dec);
				}
			}
			// The timetyp_sp setting is read through env.Mget once and cached in is_timetyp_sp. An
			// empty result falls back to S.
			if (is_timetyp_sp == "")
			{
				is_timetyp_sp = env.Mget("timetyp_sp", "S");
				if (is_timetyp_sp == "")
					is_timetyp_sp = "S";
			}
			if (is_timetyp_sp == "N")
			{
				// In mode N, ag_te is derived from ag_th with two percentage surcharges. For
				// example, ag_th 10, input_qty 5 and input_factor 10 give 10 × 1.05 × 1.10 =
				// 11.55, and ag_tn becomes 1.55. costextented is forced to 0, so the plain path
				// below is taken.
				al_dw.Set("ag_te", al_dw.Dec("ag_th") * (1 + Pb.Nz(al_dw.Dec("input_qty"), 0m) / ge100) * (1 + Pb.Nz(al_dw.Dec("input_factor"), 0) / ge100));
				al_dw.Set("ag_tn", al_dw.Dec("ag_te") - al_dw.Dec("ag_th"));
				ld_te = al_dw.Dec("ag_te");
				al_dw.Set("costextented", 0m);
			}
			else
			{
				// costextented picks which times enter ld_te: 0 and 1 take ag_te alone and clear
				// ag_tn and ag_th, 2 adds ag_tn and clears ag_th, and 3 or more adds all three.
				switch (Pb.ToLong(al_dw.Dec("costextented")))
				{
					case 0:
					case 1:
						ld_te = al_dw.Dec("ag_te");
						al_dw.Set("ag_tn", 0m);
						al_dw.Set("ag_th", 0m);
						break;
					case 2:
						ld_te = al_dw.Dec("ag_te") + al_dw.Dec("ag_tn");
						al_dw.Set("ag_th", 0m);
						break;
					default:
						ld_te = al_dw.Dec("ag_te") + al_dw.Dec("ag_th") + al_dw.Dec("ag_tn");
						break;
				}
			}
			if (Pb.Nz(al_dw.Dec("costextented"), 0m) > 0)
			{
				//MarkUp-Kalk
				if (Pb.Eq(al_dw.Dec("aktiv"), 0m))
				{
					// In the extended path each time component is scaled separately. With
					// ag_menge_je set, it is per that quantity. Otherwise it is per lot size times
					// the quantity, and if the lot size is not positive, the unscaled value is
					// used.
					ld_tezeit = 0m;
					ld_tnzeit = 0m;
					ld_thzeit = 0m;
				}
				else
				{
					if (Pb.Nz(al_dw.Dec("ag_menge_je"), 0m) > 0)
					{
						ld_tezeit = ac_anzahl * al_dw.Dec("ag_te") / al_dw.Dec("ag_menge_je");
						ld_tnzeit = ac_anzahl * al_dw.Dec("ag_tn") / al_dw.Dec("ag_menge_je");
						ld_thzeit = ac_anzahl * al_dw.Dec("ag_th") / al_dw.Dec("ag_menge_je");
					}
					else if (ld_dec > 0)
					{
						ld_tezeit = al_dw.Dec("ag_te") / ld_dec * ac_anzahl;
						ld_tnzeit = al_dw.Dec("ag_tn") / ld_dec * ac_anzahl;
						ld_thzeit = al_dw.Dec("ag_th") / ld_dec * ac_anzahl;
					}
					else
					{
						ld_tezeit = al_dw.Dec("ag_te");
						ld_tnzeit = al_dw.Dec("ag_tn");
						ld_thzeit = al_dw.Dec("ag_th");
					}
				}
			}
			else
			{
				//keine MarkUp-Kalk
				if (Pb.Eq(al_dw.Dec("aktiv"), 0m))
				{
					// In the plain path only ld_tezeit carries time. The other components are
					// zeroed, and setup is added into ld_tezeit further down.
					ld_tezeit = 0m;
				}
				else
				{
					if (Pb.Nz(al_dw.Dec("ag_menge_je"), 0m) > 0)
					{
						ld_tezeit = (ac_anzahl * ld_te) / al_dw.Dec("ag_menge_je");
					}
					else if (ld_dec > 0)
					{
						ld_tezeit = ld_te / ld_dec * ac_anzahl;
					}
					else
					{
						ld_tezeit = ld_te * ac_anzahl;
					}
				}
				ld_trzeit = 0;
				ld_tnzeit = 0;
				ld_thzeit = 0;
			}
			// Example for the plain path: ag_te 6, ag_menge_je 0, lot size 100, quantity 2 gives
			// 0.12. ag_nutzen 2 makes it 0.06. zeitgrad 120 makes it 0.05. st_ausschproz 10 makes
			// it 0.055, and adding setup 0.3 × 2 gives 0.655.
			if (Pb.Nz(al_dw.Dec("ag_nutzen"), 0) > 0)
			{
				ld_tezeit /= al_dw.Dec("ag_nutzen");
				ld_tnzeit /= al_dw.Dec("ag_nutzen");
				ld_thzeit /= al_dw.Dec("ag_nutzen");
			}
			if (Pb.Nz(al_dw.Dec("ag_anzahl"), 0) > 0)
			{
				ld_tezeit *= al_dw.Dec("ag_anzahl");
				ld_tnzeit *= al_dw.Dec("ag_anzahl");
				ld_thzeit *= al_dw.Dec("ag_anzahl");
			}
			if (Pb.Nz(al_dw.Dec("zeitgrad"), 0m) > 0)
			{
				ld_tezeit = ld_tezeit * ge100 / al_dw.Dec("zeitgrad");
				ld_tnzeit = ld_tnzeit * ge100 / al_dw.Dec("zeitgrad");
				ld_thzeit = ld_thzeit * ge100 / al_dw.Dec("zeitgrad");
			}
			decimal lc_ausschuss = 1 + Pb.Nz(al_dw.Dec("st_ausschproz"), 0m) / ge100;
			ld_tezeit *= lc_ausschuss;
			ld_tnzeit *= lc_ausschuss;
			ld_thzeit *= lc_ausschuss;
			// ic_staffelmenge is raised from 0 to 1 here.
			if (ic_staffelmenge == 0)
			{
				ic_staffelmenge = 1;
			}
			// With extended costing, setup stays a separate ld_trzeit, so it can be priced with
			// its own rate. Otherwise it is folded into ld_tezeit.
			if (Pb.Nz(al_dw.Dec("costextented"), 0m) > 0)
			{
				ld_trzeit = ac_anzahl * al_dw.Dec("ag_tr_je_stck");
			}
			else
			{
				ld_tezeit = ld_tezeit + ac_anzahl * al_dw.Dec("ag_tr_je_stck");
				ld_trzeit = 0m;
			}
			if (al_dw.Dec("ag_menge_zeitje") > ge1)
			{
				ld_tezeit *= al_dw.Dec("ag_menge_zeitje");
				ld_tnzeit *= al_dw.Dec("ag_menge_zeitje");
				ld_thzeit *= al_dw.Dec("ag_menge_zeitje");
				ld_trzeit *= al_dw.Dec("ag_menge_zeitje");
			}
			// In mode P the total time is the largest of the te, tn and th times plus setup. In
			// every other mode it is their sum. The cost formulas below always use the sum.
			if (is_timetyp_sp == "P")
			{
				al_dw.Set("ag_tgesamt", Pb.Max(Pb.Max(ld_tezeit, ld_tnzeit), ld_thzeit) + ld_trzeit);
			}
			else
			{
				al_dw.Set("ag_tgesamt", ld_tezeit + ld_tnzeit + ld_thzeit + ld_trzeit);
			}

			// Only rows with ag_auswertsbearbeitung J get a material cost. All other rows have
			// their material and purchase price columns set to 0.
			if (Pb.Nz(al_dw.Str("ag_auswertsbearbeitung"), "") == "J")
			{
				decimal? ld_transport = 0m;
				decimal? ld_fahrten = 0m;
				if (ac_anzahl <= 0)
				{
					ld_matkst = 0m;
				}
				else
				{
					// fag_priceje -1 asks for a price lookup. Outside batch runs with
					// il_actualprice 1, the lookup goes to env.ActualPrices. Otherwise tiers 8
					// down to 1 are scanned for the highest tier whose menge is at most the lot
					// size. For example, menge3 100 and menge4 500 with lot size 200 give preis3.
					// If no tier matches, fag_price is used.
					if (Pb.Nz(al_dw.Dec("fag_priceje"), 0m) == -1m)
					{
						if (il_actualprice == 1 && !ib_batchkalk)
						{
							ld_matkst = env.ActualPrices.Get(al_dw.Str("st_matchcode"), env.Mget("ext_preisfindung", "E"), "N", "", ld_dec.GetValueOrDefault(), env.Mget("fagspecialprice", "J") == "J" ? al_dw.Str("cardcode") : null, env.BlanketAgreementPrice == 1);
						}
						else
						{
							bool lb_gefunden = false;
							for (int li_stufe = 8; li_stufe >= 1 && !lb_gefunden; li_stufe--)
							{
								string ls_pruef = li_stufe == 1 ? "preis1" : "menge" + li_stufe;
								if (ld_dec >= al_dw.Dec("menge" + li_stufe) && al_dw.Dec(ls_pruef) > 0)
								{
									ld_matkst = al_dw.Dec("preis" + li_stufe);
									lb_gefunden = true;
								}
							}
							if (!lb_gefunden)
							{
								ld_matkst = Pb.Nz(al_dw.Dec("fag_price"), 0m);
							}
						}
					}
					else
					{
						ld_matkst = Pb.Nz(al_dw.Dec("fag_price"), 0m);
						if (Pb.Nz(al_dw.Dec("fag_priceje"), 0m) > 0)
						{
							ld_matkst /= al_dw.Dec("fag_priceje");
						}
					}
					// The unit price is divided by st_umr. If the lot total is below fag_minprice,
					// the unit price is raised to match it. For example, 0.5 × 100 = 50 below a
					// minimum of 80 gives 0.8.
					if (Pb.Nz(al_dw.Dec("st_umr"), 0m) > 0)
					{
						ld_matkst /= al_dw.Dec("st_umr");
					}
					if (ld_matkst * ld_dec < Pb.Nz(al_dw.Dec("fag_minprice"), 0m))
					{
						ld_matkst = al_dw.Dec("fag_minprice") / ld_dec;
					}
					if (Pb.Nz(al_dw.Dec("fag_transportprice"), 0m) > 0)
					{
						ld_transport = al_dw.Dec("fag_transportprice");
						if (Pb.Nz(al_dw.Dec("fag_transportpricea"), 0m) > 0)
						{
							decimal? ld_transportmenge = al_dw.Dec("fag_transportpricea");
							if (Pb.Ne(ld_dec / ld_transportmenge, Pb.Int(ld_dec / ld_transportmenge)))
							{
								ld_fahrten = Pb.Int(Pb.Int(ld_dec) / ld_transportmenge) + ge1;
							}
							else
							{
								ld_fahrten = Pb.Int(Pb.Int(ld_dec) / ld_transportmenge);
							}
						}
						else
						{
							ld_fahrten = ge1;
						}
					}
					else
					{
						al_dw.Set("fag_transportprice", 0m);
					}
					// Transport is spread over the lot and then scaled to the quantity. Example:
					// unit 0.8, quantity 2, 3 trips at 60, lot size 250 gives 1.6 + 1.44 = 3.04.
					ld_matkst = ld_matkst * ac_anzahl + ld_fahrten * ld_transport / ld_dec * ac_anzahl;
				}
				al_dw.Set("st_ekpreis_vk", ld_matkst + ld_matkst / ge100 * ic_fag_vk);
				al_dw.Set("st_ekpreis_gk", ld_matkst + ld_matkst / ge100 * ic_fag_gk);
				al_dw.Set("matkst", ld_matkst);
				al_dw.Set("st_fag_kosten", ld_matkst);
				if (al_dw.Str("st_option") == "N")
				{
					PkLevel lo_rech = Rech(ll_lvl);
					lo_rech.Ekpreis += ld_matkst.GetValueOrDefault();
					lo_rech.EkpreisVollkosten += (ld_matkst / ge100 * ic_fag_vk).GetValueOrDefault();
					lo_rech.EkpreisGrenzkosten += (ld_matkst / ge100 * ic_fag_gk).GetValueOrDefault();
					lo_rech.Matkst += ld_matkst.GetValueOrDefault();
					lo_rech.FagKosten += ld_matkst.GetValueOrDefault();
				}
				// Scale columns are named by appending ii_staffel, so scale 3 writes mk3, fkgk3
				// and so on.
				al_dw.Set("mk" + ii_staffel.ToString(), ld_matkst);
				al_dw.Set("matkst", ld_matkst);
				al_dw.Set("st_ekpreis_vk", ld_matkst);
				al_dw.Set("st_ekpreis_gk", ld_matkst);
				al_dw.Set("st_ekpreis", ld_matkst);
			}
			else
			{
				al_dw.Set("mk" + ii_staffel.ToString(), 0m);
				al_dw.Set("st_ekpreis_vk", 0m);
				al_dw.Set("st_ekpreis_gk", 0m);
				al_dw.Set("st_ekpreis", 0m);
				al_dw.Set("st_fag_kosten", 0m);
				al_dw.Set("matkst", 0m);
			}
			// With pcostaktiv 1, an extra cost uses the pgk and pvk rates per ii_arbplatz_kstje
			// over all time components. It is reported under ptimetype_id and added to the
			// operation's cost below.
			if (Pb.Eq(al_dw.Dec("pcostaktiv"), ge1))
			{
				ld_pkgk = (ld_tezeit + ld_tnzeit + ld_thzeit + ld_trzeit) * Pb.Nz(al_dw.Dec("pgk") / ii_arbplatz_kstje, 0m);
				ld_pkvk = (ld_tezeit + ld_tnzeit + ld_thzeit + ld_trzeit) * Pb.Nz(al_dw.Dec("pvk") / ii_arbplatz_kstje, 0m);
				of_calc_addtimetype(al_dw.Str("ptimetype_id"), al_dw.Dec("pgk") / ii_arbplatz_kstje, al_dw.Dec("pvk") / ii_arbplatz_kstje, al_dw.Dec("ptimetype_gk_pz"), al_dw.Dec("ptimetype_vk_pz"), ld_trzeit, ld_tezeit, ld_tnzeit, ld_thzeit, 0m, 0m);
			}
			else
			{
				ld_pkgk = 0m;
				ld_pkvk = 0m;
			}
			// Without extended costing, the whole time uses the ag_grenzkosten and ag_vollkosten
			// rates. With it, each component uses its own rate and its own timetype. tn is
			// reported only from costextented 2 and th only from 3.
			if (Pb.Eq(al_dw.Dec("costextented"), 0m))
			{
				ld_fkgk = (ld_tezeit + ld_tnzeit + ld_thzeit + ld_trzeit) * (al_dw.Dec("ag_grenzkosten") / ii_arbplatz_kstje);
				ld_fkvk = (ld_tezeit + ld_tnzeit + ld_thzeit + ld_trzeit) * (al_dw.Dec("ag_vollkosten") / ii_arbplatz_kstje);
				if (Pb.Nz(al_dw.Str("timetype_id"), "") != "")
				{
					of_calc_addtimetype(al_dw.Str("timetype_id"), al_dw.Dec("ag_grenzkosten") / ii_arbplatz_kstje, al_dw.Dec("ag_vollkosten") / ii_arbplatz_kstje, al_dw.Dec("timetype_gk_pz"), al_dw.Dec("timetype_vk_pz"), ld_trzeit, ld_tezeit, ld_tnzeit, ld_thzeit, ld_matkst, ld_matkst);
				}
			}
			else
			{
				if (Pb.Nz(al_dw.Str("timetype_id"), "").Trim() != "")
				{
					of_calc_addtimetype(al_dw.Str("timetype_id"), al_dw.Dec("ag_grenzkosten") / ii_arbplatz_kstje, al_dw.Dec("ag_vollkosten") / ii_arbplatz_kstje, al_dw.Dec("timetype_gk_pz"), al_dw.Dec("timetype_vk_pz"), 0m, ld_tezeit, 0m, 0m, ld_matkst, ld_matkst);
				}
				if (Pb.Nz(al_dw.Str("trtimetype_id"), "").Trim() != "")
				{
					of_calc_addtimetype(al_dw.Str("trtimetype_id"), al_dw.Dec("trgk") / ii_arbplatz_kstje, al_dw.Dec("trvk") / ii_arbplatz_kstje, al_dw.Dec("trtimetype_gk_pz"), al_dw.Dec("trtimetype_vk_pz"), ld_trzeit, 0m, 0m, 0m, ld_matkst, ld_matkst);
				}
				if (Pb.Nz(al_dw.Str("tntimetype_id"), "").Trim() != "" && al_dw.Dec("costextented") >= ge2)
				{
					of_calc_addtimetype(al_dw.Str("tntimetype_id"), al_dw.Dec("tngk") / ii_arbplatz_kstje, al_dw.Dec("tnvk") / ii_arbplatz_kstje, al_dw.Dec("tntimetype_gk_pz"), al_dw.Dec("tntimetype_vk_pz"), 0m, 0m, ld_tnzeit, 0m, ld_matkst, ld_matkst);
				}
				if (Pb.Nz(al_dw.Str("thtimetype_id"), "").Trim() != "" && al_dw.Dec("costextented") >= ge3)
				{
					of_calc_addtimetype(al_dw.Str("thtimetype_id"), al_dw.Dec("thgk") / ii_arbplatz_kstje, al_dw.Dec("thvk") / ii_arbplatz_kstje, al_dw.Dec("thtimetype_gk_pz"), al_dw.Dec("thtimetype_vk_pz"), 0m, 0m, 0m, ld_thzeit, ld_matkst, ld_matkst);
				}
				ld_fkgk = ld_tezeit * Pb.Nz(al_dw.Dec("ag_grenzkosten"), 0m) / ii_arbplatz_kstje
					+ ld_trzeit * Pb.Nz(al_dw.Dec("trgk"), 0m) / ii_arbplatz_kstje
					+ ld_thzeit * Pb.Nz(al_dw.Dec("thgk"), 0m) / ii_arbplatz_kstje
					+ ld_tnzeit * Pb.Nz(al_dw.Dec("tngk"), 0m) / ii_arbplatz_kstje;
				ld_fkvk = ld_tezeit * Pb.Nz(al_dw.Dec("ag_vollkosten"), 0m) / ii_arbplatz_kstje
					+ ld_trzeit * Pb.Nz(al_dw.Dec("trvk"), 0m) / ii_arbplatz_kstje
					+ ld_thzeit * Pb.Nz(al_dw.Dec("thvk"), 0m) / ii_arbplatz_kstje
					+ ld_tnzeit * Pb.Nz(al_dw.Dec("tnvk"), 0m) / ii_arbplatz_kstje;
			}
			ld_fkgk += ld_pkgk;
			ld_fkvk += ld_pkvk;
			al_dw.Set("fertkst_gk", ld_fkgk);
			al_dw.Set("fertkst_vk", ld_fkvk);
			al_dw.Set("fkgk" + ii_staffel.ToString(), ld_fkgk + ld_sum_gk);
			al_dw.Set("fkvk" + ii_staffel.ToString(), ld_fkvk + ld_sum_vk);
			al_dw.Set("hkgk" + ii_staffel.ToString(), ld_fkgk + ld_sum_gk);
			al_dw.Set("hkvk" + ii_staffel.ToString(), ld_fkvk + ld_sum_vk);
			al_dw.Set("tges" + ii_staffel.ToString(), Pb.Max(ld_tezeit + ld_trzeit + ld_thzeit + ld_tnzeit, ld_tges));
			// al_pos is reset so that the second pass walks the same nested rows again, now that
			// the operation's own time ld_tezeit is known.
			al_pos = ll_at;
			ld_fag_vk = 0m;
			ld_fag_gk = 0m;
			if (Lvl(al_pos + 1) > Lvl(al_pos))
			{
				while (al_pos < dw.RowCount && (Lvl(al_pos + 1) > ll_lvl))
				{
					al_pos += (1);
					PkRow al_dw1 = dw[al_pos];
					// Art 55 children are priced only when the child and the operation are both
					// active and the quantity is positive. A child with no own times gets st_abm1
					// percent of the operation's time, defaulting to 100. For example, 50 with
					// 0.655 gives 0.3275.
					if (Art(al_pos) == 55 && ac_anzahl > 0 && Pb.Eq(al_dw1.Dec("aktiv"), ge1) && Pb.Eq(al_dw.Dec("aktiv"), ge1))
					{
						al_dw1.Set("st_abm1", al_dw1.Dec("st_abm1") ?? 100m);
						if (Pb.Nz(al_dw1.Dec("ag_tr2"), 0m) > 0 || Pb.Nz(al_dw1.Dec("ag_te"), 0m) > 0)
						{
							ld_child_zeit = Pb.Nz(al_dw1.Dec("ag_te"), 0m);
							if (Pb.Nz(al_dw1.Dec("ag_nutzen"), 0m) > 0)
							{
								ld_child_zeit /= al_dw1.Dec("ag_nutzen");
							}
							if (Pb.Nz(al_dw1.Dec("ag_anzahl"), 0m) > 0)
							{
								ld_child_zeit *= al_dw1.Dec("ag_anzahl");
							}
							// With ag_menge_je 0, the child's time is not scaled by quantity and
							// its ag_tr2 is added whole. Otherwise the setup share ag_tr2 / lot
							// size, rounded to 6 places, is applied per piece.
							if (Pb.Nz(al_dw1.Dec("ag_menge_je"), 1m) == 0)
							{
								ld_child_zeit = (ld_child_zeit + Pb.Nz(al_dw1.Dec("ag_tr2"), 0m)) * Pb.Nz(al_dw1.Dec("ag_menge_zeitje"), 1m);
							}
							else
							{
								decimal? ld_tr_anteil = Pb.Round(al_dw1.Dec("ag_tr2") / ld_dec, 6);
								ld_child_zeit = (ld_child_zeit * ac_anzahl / al_dw1.Dec("ag_menge_je") + Pb.Nz(ld_tr_anteil, 0m) * ac_anzahl) * Pb.Nz(al_dw1.Dec("ag_menge_zeitje"), 1m);
							}
						}
						else
						{
							ld_child_zeit = ld_tezeit / ge100 * al_dw1.Dec("st_abm1");
						}
						ld_child_gk = Pb.Nz(al_dw1.Dec("ag_grenzkosten"), 0m) / ii_arbplatz_kstje * ld_child_zeit;
						ld_child_vk = Pb.Nz(al_dw1.Dec("ag_vollkosten"), 0m) / ii_arbplatz_kstje * ld_child_zeit;
						// A child with pcostaktiv 1 contributes no time or cost here.
						if (Pb.Eq(al_dw1.Dec("pcostaktiv"), ge1))
						{
							ld_child_gk = 0m;
							ld_child_vk = 0m;
							ld_child_zeit = 0m;
						}
						al_dw1.Set("fertkst_vk", Pb.Nz(al_dw1.Dec("ag_vollkosten"), 0m) / ii_arbplatz_kstje * ld_child_zeit);
						al_dw1.Set("fertkst_gk", Pb.Nz(al_dw1.Dec("ag_grenzkosten"), 0m) / ii_arbplatz_kstje * ld_child_zeit);
						al_dw1.Set("matkst", 0m);
						ld_sum_vk += ld_child_vk;
						ld_sum_gk += ld_child_gk;
						// The operation's scale columns, written above before any child was priced,
						// take the parallel children's sums as they grow.
						al_dw.Set("fkgk" + ii_staffel.ToString(), ld_fkgk + ld_sum_gk);
						al_dw.Set("fkvk" + ii_staffel.ToString(), ld_fkvk + ld_sum_vk);
						al_dw.Set("hkgk" + ii_staffel.ToString(), ld_fkgk + ld_sum_gk);
						al_dw.Set("hkvk" + ii_staffel.ToString(), ld_fkvk + ld_sum_vk);
						al_dw1.Set("ag_tgesamt", ld_child_zeit);
						if (Pb.Nz(al_dw1.Str("timetype_id"), "") != "")
						{
							of_calc_addtimetype(al_dw1.Str("timetype_id"), al_dw1.Dec("ag_grenzkosten") / ii_arbplatz_kstje, al_dw1.Dec("ag_vollkosten") / ii_arbplatz_kstje, al_dw1.Dec("timetype_gk_pz"), al_dw1.Dec("timetype_vk_pz"), 0m, ld_child_zeit, 0m, 0m, 0m, 0m);
						}
					}
					else if (Art(al_pos) == 58 && ac_anzahl > 0 && al_dw1.Str("st_sww") == "W" && Pb.Eq(al_dw1.Dec("aktiv"), ge1) && Pb.Eq(al_dw.Dec("aktiv"), ge1))
					{
						of_isnullcol(al_pos, "fag_transportprice", 0m);
						al_dw1.Set("typuser2", al_dw1.Str("typuser2") ?? "0");
						switch (Pb.Nz(al_dw1.Str("typuser2"), "0"))
						{
							case "0":
								of_isnullcol(al_pos, "fag_transportpricea", 0m);
								if (Pb.Eq(al_dw1.Dec("fag_transportpricea"), 0m))
								{
									ld_wik = al_dw1.Dec("fag_transportprice") / ld_dec;
								}
								else
								{
									ld_wik = al_dw1.Dec("fag_transportprice") / al_dw1.Dec("fag_transportpricea") * ac_anzahl;
								}
								of_calc_addtimetype(al_dw1.Str("trtimetype_id"), 0m, 0m, al_dw1.Dec("trtimetype_gk_pz"), al_dw1.Dec("trtimetype_vk_pz"), 0m, 0m, 0m, 0m, ld_wik, ld_wik);
								of_isnullcol(al_pos, "fag_price", 0m);
								if (Pb.Nz(al_dw1.Dec("fag_priceje"), 0m) == 0)
								{
									al_dw1.Set("fag_priceje", ge1);
								}
								ld_fag_gk = al_dw1.Dec("fag_price") / al_dw1.Dec("fag_priceje") * ac_anzahl;
								ld_fag_vk = ld_fag_gk;
								of_calc_addtimetype(al_dw1.Str("thtimetype_id"), 0m, 0m, al_dw1.Dec("thtimetype_gk_pz"), al_dw1.Dec("thtimetype_vk_pz"), 0m, 0m, 0m, 0m, ld_fag_gk, ld_fag_vk);
								break;
							case "1":
								of_isnullcol(al_pos, "fag_minprice", 0m);
								if (Pb.Nz(al_dw1.Dec("st_firmcode"), 0m) == 0)
								{
									al_dw1.Set("st_firmcode", ge1);
								}
								if (Pb.Eq(al_dw1.Dec("fag_minprice"), 0m))
								{
									ld_wik = al_dw1.Dec("fag_transportprice");
								}
								else
								{
									ld_wik = al_dw1.Dec("fag_transportprice") / al_dw1.Dec("fag_minprice") * ac_anzahl;
									ld_wik = ld_wik * ld_tezeit / al_dw1.Dec("st_firmcode");
								}
								of_calc_addtimetype(al_dw1.Str("trtimetype_id"), 0m, 0m, al_dw1.Dec("trtimetype_gk_pz"), al_dw1.Dec("trtimetype_vk_pz"), 0m, 0m, 0m, 0m, ld_wik, ld_wik);
								of_isnullcol(al_pos, "ag_grenzkosten", 0m);
								of_isnullcol(al_pos, "ag_vollkosten", 0m);
								ld_fag_gk = al_dw1.Dec("ag_grenzkosten") * ld_tezeit / al_dw1.Dec("st_firmcode");
								ld_fag_vk = al_dw1.Dec("ag_vollkosten") * ld_tezeit / al_dw1.Dec("st_firmcode");
								of_calc_addtimetype(al_dw1.Str("thtimetype_id"), 0m, 0m, al_dw1.Dec("thtimetype_gk_pz"), al_dw1.Dec("thtimetype_vk_pz"), 0m, 0m, 0m, 0m, ld_fag_gk, ld_fag_vk);
								break;
						}
						// ld_wik is not reset between children, so the level total further down
						// receives only the value of the last child that set it.
						al_dw1.Set("matkst", ld_wik);
						al_dw1.Set("fertkst_gk", ld_fag_gk);
						al_dw1.Set("fertkst_vk", ld_fag_vk);
					}
				}
			}
			// Level totals grow only for active rows with st_option N. FertkstVk and FertkstGk
			// include the parallel children's sums, while Vollkosten and Grenzkosten hold the
			// operation's own cost.
			if (al_dw.Str("st_option") == "N" && Pb.Eq(al_dw.Dec("aktiv"), ge1))
			{
				PkLevel lo_rech = Rech(ll_lvl);
				lo_rech.Te += Pb.Max(ld_tezeit + ld_trzeit + ld_thzeit + ld_tnzeit, ld_tges).GetValueOrDefault();
				lo_rech.Grenzkosten += ld_fkgk.GetValueOrDefault();
				lo_rech.Vollkosten += ld_fkvk.GetValueOrDefault();
				lo_rech.FertkstVk += (ld_fkvk + ld_sum_vk).GetValueOrDefault();
				lo_rech.FertkstGk += (ld_fkgk + ld_sum_gk).GetValueOrDefault();
				lo_rech.WikGk += ld_wik.GetValueOrDefault();
				lo_rech.WikVk += ld_wik.GetValueOrDefault();
			}
			return al_pos;
		}
	}
}
