/*
 * Maps one row of the MRP scenario header table onto a plain mutable object for Entity Framework
 * Core; the class has no methods, constructors or logic, only auto-properties. Each property's
 * Column attribute gives the stored column name, and that name often differs from the C# name, so
 * raw SQL or reports against the table must use the column names. Apart from Id, every property is
 * nullable, so a row with empty columns still loads and every reader must handle null for each
 * setting. StringLength declares the maximum length in the model, and properties without it
 * declare no limit here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using BeasBusiness.Models.Audit;
using BeasBusiness.Models.Permission;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Models.MrpScenario;

/// <summary>
/// Entity for one MRP planning scenario header, stored in BEAS_MRP_PLANUNG with the integer NR
/// column as its only key. The NotAuditable attribute keeps it out of auditing because each MRP run
/// rewrites its result rows, so changes here leave no audit trail; removing that attribute would
/// start auditing a row that every calculation touches.
/// </summary>
[PermissionResource("mrp-scenarios", Category = "Planning", Module = "Material Management")]
[Table("BEAS_MRP_PLANUNG")]
[PrimaryKey(nameof(Id))]
[NotAuditable("MRP planning scenarios are user-managed configuration but the result rows are rewritten on every MRP run; the header is treated as transient planning state, not audited master data")]
internal class MrpScenarioDB {
    /// <summary>
    /// Id is named as the key twice: by Key here and by PrimaryKey on the class. Both point at the
    /// same single property, so keep them in step if the key ever changes.
    /// </summary>
    [Key]
    [Column("NR")]
    public int Id { get; set; }
    /// <summary>
    /// Description is the only free-text label for the scenario and is capped at 80 characters.
    /// </summary>
    [Column("BEZEICHNUNG"), StringLength(80)]
    public string? Description { get; set; }
    /// <summary>
    /// ItemFrom and ItemTo are a pair of item code bounds of 50 characters each. Nothing here
    /// checks that both are set or that they are in order, so any such rule lies with the code that
    /// reads them.
    /// </summary>
    [Column("ITEMCODE_VON"), StringLength(50)]
    public string? ItemFrom { get; set; }
    [Column("ITEMCODE_BIS"), StringLength(50)]
    public string? ItemTo { get; set; }
    /// <summary>
    /// These four filter columns each hold up to 2048 characters in one string. Any list inside
    /// them has to be split by whatever consumes the value.
    /// </summary>
    [Column("FILTER_ITMGRP"), StringLength(2048)]
    public string? FilterItemGroups { get; set; }
    [Column("FILTER_MATGRP"), StringLength(2048)]
    public string? FilterMaterialGroups { get; set; }
    [Column("FILTER_USERS"), StringLength(2048)]
    public string? FilterUsers { get; set; }
    [Column("FILTER_ITEMPROPERTY"), StringLength(2048)]
    public string? FilterItemProperties { get; set; }
    /// <summary>
    /// FilterSalesItem and FilterPurchaseItem are nullable ints rather than single-character flags,
    /// so null is a distinct state from any stored number.
    /// </summary>
    [Column("FILTER_SALESITEM")]
    public int? FilterSalesItem { get; set; }
    [Column("FILTER_PURCHASEITEM")]
    public int? FilterPurchaseItem { get; set; }
    /// <summary>
    /// ViewType and GrossCalculation are one-character strings. The model accepts any single
    /// character, because the allowed letters are not fixed in this class; most switches further
    /// down follow this pattern.
    /// </summary>
    [Column("VIEW_TYPE"), StringLength(1)]
    public string? ViewType { get; set; }
    [Column("GROBPLANUNG"), StringLength(1)]
    public string? GrossCalculation { get; set; }
    /// <summary>
    /// Order maps AUFTRAG and pairs with OrderPosition (AUFTRAG_POS) further down. The two share
    /// the column prefix but are separate nullable values.
    /// </summary>
    [Column("AUFTRAG"), StringLength(50)]
    public string? Order { get; set; }
    /// <summary>
    /// The planning window is stored as start and end dates. PlanningEndDays also holds the end as
    /// a day count in LIEFERDATUM_BIS_DATE, and nothing here keeps the two end values consistent or
    /// says which one a run uses.
    /// </summary>
    [Column("LIEFERDATUM_VON")]
    public DateTime? PlanningStartDate { get; set; }
    [Column("LIEFERDATUM_BIS")]
    public DateTime? PlanningEndDate { get; set; }
    [Column("LIEFERDATUM_BIS_DATE")]
    public int? PlanningEndDays { get; set; }
    /// <summary>
    /// ForecastCodes has no declared length, while Summary maps PROGNOSE_ANSICHT and is limited to
    /// 20 characters.
    /// </summary>
    [Column("PROGNOSE_CODE")]
    public string? ForecastCodes { get; set; }
    [Column("PROGNOSE_ANSICHT"), StringLength(20)]
    public string? Summary { get; set; }
    [Column("PROGABRABRUF_TAGE")]
    public int? ForecastCallOffDays { get; set; }
    /// <summary>
    /// OnlyWithPegging and PriceCalculate are nullable ints carrying ZeroOneFlag with arguments 0
    /// and 1 respectively. Unlike the one-character string switches around them, changing either to
    /// a string would alter the stored column type.
    /// </summary>
    [Column("ONLY_WITH_REQUIREMENTS"), ZeroOneFlag(0)]
    public int? OnlyWithPegging { get; set; }
    [Column("PRICING"), ZeroOneFlag(1)]
    public int? PriceCalculate { get; set; }
    [Column("SUMMIERUNG"), StringLength(1)]
    public string? SumPegging { get; set; }
    /// <summary>
    /// MRPPROGB through MRPAKTUALISIEREN are a run of one-character columns, with
    /// MrpSpecialForecast as the exception at 20 characters.
    /// </summary>
    [Column("MRPPROGB"), StringLength(1)]
    public string? MrpProgB { get; set; }
    [Column("MRPSONDERPROGNOSE"), StringLength(20)]
    public string? MrpSpecialForecast { get; set; }
    [Column("MRPPROGCC"), StringLength(1)]
    public string? MrpProgCc { get; set; }
    [Column("MRPPRIORRICHTUNG"), StringLength(1)]
    public string? MrpPriorityDirection { get; set; }
    [Column("MRPDETAIL"), StringLength(1)]
    public string? MrpDetail { get; set; }
    /// <summary>
    /// CalculateLeadTime maps MRPCALCTIME. When tracing a stored value, search by the Column value
    /// rather than the property name.
    /// </summary>
    [Column("MRPCALCTIME"), StringLength(1)]
    public string? CalculateLeadTime { get; set; }
    [Column("MRPRETOURE"), StringLength(1)]
    public string? ManualReturns { get; set; }
    [Column("MRPFAG"), StringLength(1)]
    public string? MrpFag { get; set; }
    [Column("MSERVICEBEST"), StringLength(1)]
    public string? MrpServiceOrders { get; set; }
    [Column("MRPAKTUALISIEREN"), StringLength(1)]
    public string? MrpRefresh { get; set; }
    /// <summary>
    /// MrpFilter1 to MrpFilter3 are capped at 255 characters each. They are separate from the
    /// 2048-character filter columns above and from RunFilter and FilterSql, which declare no
    /// limit.
    /// </summary>
    [Column("MRPFILTER1"), StringLength(255)]
    public string? MrpFilter1 { get; set; }
    [Column("MRPFILTER2"), StringLength(255)]
    public string? MrpFilter2 { get; set; }
    [Column("MRPFILTER3"), StringLength(255)]
    public string? MrpFilter3 { get; set; }
    [Column("AUFTRAG_POS")]
    public int? OrderPosition { get; set; }
    /// <summary>
    /// LastCalculation, CalculateSwitch and CalculationState describe the most recent calculation.
    /// CalculationState (BERECHNENSTATUS, 20 characters) is a different column from
    /// CalculationStatus (STATUSINFO, 50 characters) near the end of the class.
    /// </summary>
    [Column("LETZTEBERECHNUNG")]
    public DateTime? LastCalculation { get; set; }
    [Column("BERECHNENSCHALTER"), StringLength(1)]
    public string? CalculateSwitch { get; set; }
    [Column("BERECHNENSTATUS"), StringLength(20)]
    public string? CalculationState { get; set; }
    /// <summary>
    /// RunFilter maps the FILTER column. FilterSql, the last property, maps FILTER_OWN instead.
    /// </summary>
    [Column("FILTER")]
    public string? RunFilter { get; set; }
    /// <summary>
    /// These three warehouse strings have no declared length. The general-versus-replenishment
    /// pairing here matches WarehouseCodes and ReplenishmentWarehouseCodes further down.
    /// </summary>
    [Column("WAREHOUSECOMMAND")]
    public string? WarehouseCommand { get; set; }
    [Column("WAREHOUSECOMMANDREPLENISHMENT")]
    public string? ReplenishmentWarehouseCommand { get; set; }
    [Column("WAREHOUSETRANSAKTION")]
    public string? WarehouseTransaction { get; set; }
    /// <summary>
    /// ConsiderCalculation maps MRPKALKAKTIV and SalesSubassemblyBreakdown maps MRPSALESBREAKDOWN;
    /// both are one character.
    /// </summary>
    [Column("MRPKALKAKTIV"), StringLength(1)]
    public string? ConsiderCalculation { get; set; }
    [Column("MRPSALESBREAKDOWN"), StringLength(1)]
    public string? SalesSubassemblyBreakdown { get; set; }
    [Column("TEILEKONTO"), StringLength(1)]
    public string? PartsAccount { get; set; }
    /// <summary>
    /// MpsCodes maps MPS and declares no length, unlike the one-character columns on either side of
    /// it.
    /// </summary>
    [Column("MPS")]
    public string? MpsCodes { get; set; }
    /// <summary>
    /// The AKTIV_ columns begin here, one character each, one per switch. Property names do not
    /// follow the column names, for example ShowPurchaseQuotations maps AKTIV_LIEFERANTENANFRAGEN,
    /// so match on the Column value when following a setting into the table.
    /// </summary>
    [Column("AKTIV_SCM"), StringLength(1)]
    public string? ScmActive { get; set; }
    [Column("AKTIV_FERTIGUNGZUGANG"), StringLength(1)]
    public string? GoodsReceiptFromProduction { get; set; }
    [Column("AKTIV_LAGER"), StringLength(1)]
    public string? WarehousesActive { get; set; }
    [Column("AKTIV_LIEFERANTENANFRAGEN"), StringLength(1)]
    public string? ShowPurchaseQuotations { get; set; }
    [Column("AKTIV_BLANKETAGREEMENTSUPPLIERS"), StringLength(1)]
    public string? PurchaseBlanketAgreements { get; set; }
    [Column("AKTIV_BLANKETAGREEMENTCLIENTS"), StringLength(1)]
    public string? SalesBlanketAgreements { get; set; }
    [Column("AKTIV_LIEFERANTENANFRAGENBEWERTEN"), StringLength(1)]
    public string? EvaluatePurchaseQuotations { get; set; }
    [Column("AKTIV_SAPPURCHASEREQUEST"), StringLength(1)]
    public string? ShowPurchaseRequests { get; set; }
    [Column("AKTIV_SAPPURCHASEREQUESTEVALUATE"), StringLength(1)]
    public string? EvaluatePurchaseRequests { get; set; }
    [Column("AKTIV_WIEDERKEHRENDEBESTELLUNG"), StringLength(1)]
    public string? RecurringPurchaseOrders { get; set; }
    [Column("AKTIV_WIEDERKEHRENDEAUFTRAEGE"), StringLength(1)]
    public string? RecurringSalesOrders { get; set; }
    [Column("AKTIV_FERTIGUNGABGANG"), StringLength(1)]
    public string? GoodsIssueForProduction { get; set; }
    [Column("AKTIV_FERTIGUNGAUFLOESUNG"), StringLength(1)]
    public string? SubassemblyBreakdown { get; set; }
    [Column("AKTIV_FERTIGUNGANFORDERUNG"), StringLength(1)]
    public string? ConsiderProductionDemands { get; set; }
    [Column("AKTIV_AUFTRAG"), StringLength(1)]
    public string? SalesOrders { get; set; }
    /// <summary>
    /// UnapprovedSalesOrders maps AKTIV_AUFTRAGCONFIRMED. The next property maps a column spelled
    /// OrderConfirmedExtented, and that spelling must stay exactly as it is because the Column
    /// value has to match the table.
    /// </summary>
    [Column("AKTIV_AUFTRAGCONFIRMED"), StringLength(1)]
    public string? UnapprovedSalesOrders { get; set; }
    [Column("OrderConfirmedExtented"), StringLength(2048)]
    public string? SalesOrderFilterSql { get; set; }
    [Column("AKTIV_VORAUSRECHNUNG"), StringLength(1)]
    public string? SalesOrderReserveInvoices { get; set; }
    /// <summary>
    /// The purchase-order switches run from here to PurchaseOrderReserveInvoices, all one-character
    /// strings.
    /// </summary>
    [Column("AKTIV_BESTELLUNG"), StringLength(1)]
    public string? PurchaseOrders { get; set; }
    [Column("AKTIV_BESTELLUNGFREIGEGEBENAKTIV"), StringLength(1)]
    public string? ValueUnapprovedPurchaseOrders { get; set; }
    [Column("AKTIV_BESTELLUNGGEPARKT"), StringLength(1)]
    public string? ShowDraftPurchaseOrders { get; set; }
    [Column("AKTIV_BESTELLUNGGEPARKTAKTIV"), StringLength(1)]
    public string? EvaluateDraftPurchaseOrders { get; set; }
    [Column("AKTIV_BESTELLUNGGEGENRECHNEN"), StringLength(1)]
    public string? ConsiderPurchaseOrderReceipts { get; set; }
    [Column("AKTIV_BESTELLUNGVORAUSRECHNUNG"), StringLength(1)]
    public string? PurchaseOrderReserveInvoices { get; set; }
    /// <summary>
    /// These three SCM switches are one character each; the B variant maps to
    /// EvaluateScmPurchaseSchedules.
    /// </summary>
    [Column("AKTIV_BESTELLRAHMENSCM"), StringLength(1)]
    public string? ScmPurchaseSchedules { get; set; }
    [Column("AKTIV_PROGNOSESCM"), StringLength(1)]
    public string? ScmForecast { get; set; }
    [Column("AKTIV_BESTELLRAHMENSCMB"), StringLength(1)]
    public string? EvaluateScmPurchaseSchedules { get; set; }
    /// <summary>
    /// ChecksMinimumStock maps AKTIV_MINDESTBESTAND. It is a different column from
    /// ChecksWarehouseMinimum (CheckMinWhsInventory) further down.
    /// </summary>
    [Column("AKTIV_MINDESTBESTAND"), StringLength(1)]
    public string? ChecksMinimumStock { get; set; }
    [Column("AKTIV_INVTRANSREQ"), StringLength(1)]
    public string? InventoryTransferRequests { get; set; }
    [Column("AKTIV_LAGERBESTAND"), StringLength(1)]
    public string? WarehouseStockActive { get; set; }
    [Column("AKTIV_ERWEITERUNG"), StringLength(1)]
    public string? ExtensionActive { get; set; }
    [Column("AKTIV_LAGERGEGENRECHNEN"), StringLength(1)]
    public string? IncludeWarehouseStock { get; set; }
    [Column("AKTIV_LAGERTRANSAKTIONSFILTER"), StringLength(1)]
    public string? WarehouseFilterInTransactions { get; set; }
    [Column("AKTIV_WITHOUTLOCKBATCH"), StringLength(1)]
    public string? LockedBatchesAvailable { get; set; }
    /// <summary>
    /// WmsQualityStatusFilter is the only 255-character text in this run of one-character AKTIV_
    /// switches.
    /// </summary>
    [Column("FILTER_WMS_QUALITY_STATUS"), StringLength(255)]
    public string? WmsQualityStatusFilter { get; set; }
    [Column("AKTIV_ANFORDERUNG"), StringLength(1)]
    public string? PurchaseOrderDemands { get; set; }
    [Column("AKTIV_ANFORDERUNGGEGENRECHNEN"), StringLength(1)]
    public string? ConsiderDemands { get; set; }
    [Column("AKTIV_FERTIGUNGGEGENRECHNEN"), StringLength(1)]
    public string? ConsiderProductionReceipts { get; set; }
    /// <summary>
    /// MinimumInventoryBreakdown through ResourceScheduling continue the one-character AKTIV_
    /// switches.
    /// </summary>
    [Column("AKTIV_MINDESTBESTANDAUFL"), StringLength(1)]
    public string? MinimumInventoryBreakdown { get; set; }
    [Column("AKTIV_WOPLANNED"), StringLength(1)]
    public string? ConsiderPlannedProductionOrders { get; set; }
    [Column("AKTIV_MAINTENANCE"), StringLength(1)]
    public string? PlannedMaintenanceOrders { get; set; }
    [Column("AKTIV_ABGANGDISSEKUNDAER"), StringLength(1)]
    public string? SecondaryDemandOfUnvaluedIssues { get; set; }
    [Column("AKTIV_WOLOCK"), StringLength(1)]
    public string? ConsiderBlockedProductionOrders { get; set; }
    [Column("AKTIV_RESOURCE"), StringLength(1)]
    public string? ResourceScheduling { get; set; }
    /// <summary>
    /// ConsiderOperationLink maps CALC_BEDARFSDATUM as a single character. InflowInFutureDays is a
    /// nullable int read from CALC_REQUIRECOVERDAY.
    /// </summary>
    [Column("CALC_BEDARFSDATUM"), StringLength(1)]
    public string? ConsiderOperationLink { get; set; }
    [Column("CALC_REQUIRECOVERDAY")]
    public int? InflowInFutureDays { get; set; }
    /// <summary>
    /// ConsiderMultipleOrders maps AUFL_AUFTRAGVIELFACHES and ProtocolActive maps AKTIV_PROTOCOL;
    /// both are one character.
    /// </summary>
    [Column("AUFL_AUFTRAGVIELFACHES"), StringLength(1)]
    public string? ConsiderMultipleOrders { get; set; }
    [Column("AKTIV_PROTOCOL"), StringLength(1)]
    public string? ProtocolActive { get; set; }
    /// <summary>
    /// The four rights columns are independent 255-character strings. This class does not parse or
    /// enforce them; their format and use are decided by whatever reads the entity.
    /// </summary>
    [Column("RIGHTS_EDIT"), StringLength(255)]
    public string? RightsEdit { get; set; }
    [Column("RIGHTS_VIEW"), StringLength(255)]
    public string? RightsView { get; set; }
    [Column("RIGHTS_CALCULATE"), StringLength(255)]
    public string? RightsCalculate { get; set; }
    [Column("RIGHTS_FIXFILTER"), StringLength(255)]
    public string? RightsFixFilter { get; set; }
    /// <summary>
    /// WarehouseCodes and ReplenishmentWarehouseCodes declare no length, so a long code list is not
    /// cut short by this model.
    /// </summary>
    [Column("WHSCODES")]
    public string? WarehouseCodes { get; set; }
    [Column("WHSCODESREPLENISHMENT")]
    public string? ReplenishmentWarehouseCodes { get; set; }
    /// <summary>
    /// UseReservationBalance and UseProductionReceiptReservation are one-character switches stored
    /// in USERESERVATIONSALDO and WO_USERESERVATIONLINK.
    /// </summary>
    [Column("USERESERVATIONSALDO"), StringLength(1)]
    public string? UseReservationBalance { get; set; }
    [Column("WO_USERESERVATIONLINK"), StringLength(1)]
    public string? UseProductionReceiptReservation { get; set; }
    /// <summary>
    /// OrderRecommendationBy, OrderProposalCalculate, ShowWeeks and ProposalBase are nullable ints
    /// whose allowed values are not fixed in this class.
    /// </summary>
    [Column("OrderProposalDefault")]
    public int? OrderRecommendationBy { get; set; }
    [Column("OrderProposalCalculate")]
    public int? OrderProposalCalculate { get; set; }
    [Column("ShowWeeks")]
    public int? ShowWeeks { get; set; }
    [Column("ProposalBase")]
    public int? ProposalBase { get; set; }
    /// <summary>
    /// This starts 18 numbered period slots. Slot n is spread across PeriodFromN, PeriodToN,
    /// OrderProposalDayN and OrderProposalTitleN, linked only by the numeric suffix; slot 3, for
    /// example, is OrderProposalFrom3, OrderProposalTo3, OrderProposalDay3 and OrderProposalTitle3.
    /// Adding a nineteenth slot means adding four properties and four columns.
    /// </summary>
    [Column("OrderProposalFrom1")]
    public DateTime? PeriodFrom1 { get; set; }
    [Column("OrderProposalFrom2")]
    public DateTime? PeriodFrom2 { get; set; }
    [Column("OrderProposalFrom3")]
    public DateTime? PeriodFrom3 { get; set; }
    [Column("OrderProposalFrom4")]
    public DateTime? PeriodFrom4 { get; set; }
    [Column("OrderProposalFrom5")]
    public DateTime? PeriodFrom5 { get; set; }
    [Column("OrderProposalFrom6")]
    public DateTime? PeriodFrom6 { get; set; }
    [Column("OrderProposalFrom7")]
    public DateTime? PeriodFrom7 { get; set; }
    [Column("OrderProposalFrom8")]
    public DateTime? PeriodFrom8 { get; set; }
    [Column("OrderProposalFrom9")]
    public DateTime? PeriodFrom9 { get; set; }
    [Column("OrderProposalFrom10")]
    public DateTime? PeriodFrom10 { get; set; }
    [Column("OrderProposalFrom11")]
    public DateTime? PeriodFrom11 { get; set; }
    [Column("OrderProposalFrom12")]
    public DateTime? PeriodFrom12 { get; set; }
    [Column("OrderProposalFrom13")]
    public DateTime? PeriodFrom13 { get; set; }
    [Column("OrderProposalFrom14")]
    public DateTime? PeriodFrom14 { get; set; }
    [Column("OrderProposalFrom15")]
    public DateTime? PeriodFrom15 { get; set; }
    [Column("OrderProposalFrom16")]
    public DateTime? PeriodFrom16 { get; set; }
    [Column("OrderProposalFrom17")]
    public DateTime? PeriodFrom17 { get; set; }
    [Column("OrderProposalFrom18")]
    public DateTime? PeriodFrom18 { get; set; }
    /// <summary>
    /// PeriodToN maps OrderProposalToN. Nothing here requires it to fall after the matching
    /// PeriodFromN, or to be set when PeriodFromN is.
    /// </summary>
    [Column("OrderProposalTo1")]
    public DateTime? PeriodTo1 { get; set; }
    [Column("OrderProposalTo2")]
    public DateTime? PeriodTo2 { get; set; }
    [Column("OrderProposalTo3")]
    public DateTime? PeriodTo3 { get; set; }
    [Column("OrderProposalTo4")]
    public DateTime? PeriodTo4 { get; set; }
    [Column("OrderProposalTo5")]
    public DateTime? PeriodTo5 { get; set; }
    [Column("OrderProposalTo6")]
    public DateTime? PeriodTo6 { get; set; }
    [Column("OrderProposalTo7")]
    public DateTime? PeriodTo7 { get; set; }
    [Column("OrderProposalTo8")]
    public DateTime? PeriodTo8 { get; set; }
    [Column("OrderProposalTo9")]
    public DateTime? PeriodTo9 { get; set; }
    [Column("OrderProposalTo10")]
    public DateTime? PeriodTo10 { get; set; }
    [Column("OrderProposalTo11")]
    public DateTime? PeriodTo11 { get; set; }
    [Column("OrderProposalTo12")]
    public DateTime? PeriodTo12 { get; set; }
    [Column("OrderProposalTo13")]
    public DateTime? PeriodTo13 { get; set; }
    [Column("OrderProposalTo14")]
    public DateTime? PeriodTo14 { get; set; }
    [Column("OrderProposalTo15")]
    public DateTime? PeriodTo15 { get; set; }
    [Column("OrderProposalTo16")]
    public DateTime? PeriodTo16 { get; set; }
    [Column("OrderProposalTo17")]
    public DateTime? PeriodTo17 { get; set; }
    [Column("OrderProposalTo18")]
    public DateTime? PeriodTo18 { get; set; }
    /// <summary>
    /// OrderProposalDay1 to OrderProposalDay18 are nullable ints, one per period slot, matched by
    /// suffix.
    /// </summary>
    [Column("OrderProposalDay1")]
    public int? OrderProposalDay1 { get; set; }
    [Column("OrderProposalDay2")]
    public int? OrderProposalDay2 { get; set; }
    [Column("OrderProposalDay3")]
    public int? OrderProposalDay3 { get; set; }
    [Column("OrderProposalDay4")]
    public int? OrderProposalDay4 { get; set; }
    [Column("OrderProposalDay5")]
    public int? OrderProposalDay5 { get; set; }
    [Column("OrderProposalDay6")]
    public int? OrderProposalDay6 { get; set; }
    [Column("OrderProposalDay7")]
    public int? OrderProposalDay7 { get; set; }
    [Column("OrderProposalDay8")]
    public int? OrderProposalDay8 { get; set; }
    [Column("OrderProposalDay9")]
    public int? OrderProposalDay9 { get; set; }
    [Column("OrderProposalDay10")]
    public int? OrderProposalDay10 { get; set; }
    [Column("OrderProposalDay11")]
    public int? OrderProposalDay11 { get; set; }
    [Column("OrderProposalDay12")]
    public int? OrderProposalDay12 { get; set; }
    [Column("OrderProposalDay13")]
    public int? OrderProposalDay13 { get; set; }
    [Column("OrderProposalDay14")]
    public int? OrderProposalDay14 { get; set; }
    [Column("OrderProposalDay15")]
    public int? OrderProposalDay15 { get; set; }
    [Column("OrderProposalDay16")]
    public int? OrderProposalDay16 { get; set; }
    [Column("OrderProposalDay17")]
    public int? OrderProposalDay17 { get; set; }
    [Column("OrderProposalDay18")]
    public int? OrderProposalDay18 { get; set; }
    /// <summary>
    /// Each of the 18 slot titles is capped at 20 characters.
    /// </summary>
    [Column("OrderProposalTitle1"), StringLength(20)]
    public string? OrderProposalTitle1 { get; set; }
    [Column("OrderProposalTitle2"), StringLength(20)]
    public string? OrderProposalTitle2 { get; set; }
    [Column("OrderProposalTitle3"), StringLength(20)]
    public string? OrderProposalTitle3 { get; set; }
    [Column("OrderProposalTitle4"), StringLength(20)]
    public string? OrderProposalTitle4 { get; set; }
    [Column("OrderProposalTitle5"), StringLength(20)]
    public string? OrderProposalTitle5 { get; set; }
    [Column("OrderProposalTitle6"), StringLength(20)]
    public string? OrderProposalTitle6 { get; set; }
    [Column("OrderProposalTitle7"), StringLength(20)]
    public string? OrderProposalTitle7 { get; set; }
    [Column("OrderProposalTitle8"), StringLength(20)]
    public string? OrderProposalTitle8 { get; set; }
    [Column("OrderProposalTitle9"), StringLength(20)]
    public string? OrderProposalTitle9 { get; set; }
    [Column("OrderProposalTitle10"), StringLength(20)]
    public string? OrderProposalTitle10 { get; set; }
    [Column("OrderProposalTitle11"), StringLength(20)]
    public string? OrderProposalTitle11 { get; set; }
    [Column("OrderProposalTitle12"), StringLength(20)]
    public string? OrderProposalTitle12 { get; set; }
    [Column("OrderProposalTitle13"), StringLength(20)]
    public string? OrderProposalTitle13 { get; set; }
    [Column("OrderProposalTitle14"), StringLength(20)]
    public string? OrderProposalTitle14 { get; set; }
    [Column("OrderProposalTitle15"), StringLength(20)]
    public string? OrderProposalTitle15 { get; set; }
    [Column("OrderProposalTitle16"), StringLength(20)]
    public string? OrderProposalTitle16 { get; set; }
    [Column("OrderProposalTitle17"), StringLength(20)]
    public string? OrderProposalTitle17 { get; set; }
    [Column("OrderProposalTitle18"), StringLength(20)]
    public string? OrderProposalTitle18 { get; set; }
    /// <summary>
    /// UserField1Sql to UserField4Sql hold up to 1024 characters each. Each one pairs by number
    /// with a 50-character UserFieldNText below, stored in the USERFIELDNTEXT column.
    /// </summary>
    [Column("USERFIELD1"), StringLength(1024)]
    public string? UserField1Sql { get; set; }
    [Column("USERFIELD2"), StringLength(1024)]
    public string? UserField2Sql { get; set; }
    [Column("USERFIELD3"), StringLength(1024)]
    public string? UserField3Sql { get; set; }
    [Column("USERFIELD4"), StringLength(1024)]
    public string? UserField4Sql { get; set; }
    [Column("USERFIELD1TEXT"), StringLength(50)]
    public string? UserField1Text { get; set; }
    [Column("USERFIELD2TEXT"), StringLength(50)]
    public string? UserField2Text { get; set; }
    [Column("USERFIELD3TEXT"), StringLength(50)]
    public string? UserField3Text { get; set; }
    [Column("USERFIELD4TEXT"), StringLength(50)]
    public string? UserField4Text { get; set; }
    /// <summary>
    /// OwnTableSql maps CheckRequirementSql with no declared length. OwnTableSubassemblyBreakdown
    /// maps CheckRequirementBreakdown as one character, so the C# and column names differ for both.
    /// </summary>
    [Column("CheckRequirementSql")]
    public string? OwnTableSql { get; set; }
    [Column("CheckRequirementBreakdown"), StringLength(1)]
    public string? OwnTableSubassemblyBreakdown { get; set; }
    /// <summary>
    /// BranchId and BranchName are stored side by side from BPLId and BPLName. Nothing in this
    /// class keeps the name in step with the id.
    /// </summary>
    [Column("BPLId")]
    public int? BranchId { get; set; }
    [Column("BPLName"), StringLength(100)]
    public string? BranchName { get; set; }
    /// <summary>
    /// BitmapName, ColorId and SortId are display values kept on the scenario row.
    /// </summary>
    [Column("BITMAPNAME"), StringLength(50)]
    public string? BitmapName { get; set; }
    [Column("COLORID")]
    public int? ColorId { get; set; }
    [Column("SortId")]
    public int? SortId { get; set; }
    /// <summary>
    /// From here the Count and Time ints hold figures for a calculation, with no unit stated in
    /// this class. They are all nullable, so a scenario that has never been calculated may load
    /// them as null. MaterialBlock, mapped from FTSTLBlock, sits inside this run.
    /// </summary>
    [Column("CountItems")]
    public int? CountItems { get; set; }
    [Column("CountFTPosLink")]
    public int? CountPositionLinks { get; set; }
    [Column("TimeReadFtposLink")]
    public int? TimeReadPositionLinks { get; set; }
    [Column("CountFTPos")]
    public int? CountPositions { get; set; }
    [Column("TimeFTPos")]
    public int? TimePositions { get; set; }
    [Column("CountTimeReservation")]
    public int? CountTimeReservations { get; set; }
    [Column("TimeCalcTimeReservation")]
    public int? TimeCalcTimeReservations { get; set; }
    [Column("FTSTLBlock")]
    public int? MaterialBlock { get; set; }
    [Column("CountFTSTL")]
    public int? CountMaterials { get; set; }
    [Column("TimeCalcFTSTL")]
    public int? TimeCalcMaterials { get; set; }
    /// <summary>
    /// CountForecasts and TimeCalcForecasts map columns spelled CountForcast and TimeCalcForcast.
    /// Those Column values must keep that spelling to match the table.
    /// </summary>
    [Column("CountForcast")]
    public int? CountForecasts { get; set; }
    [Column("TimeCalcForcast")]
    public int? TimeCalcForecasts { get; set; }
    [Column("CountPurchase")]
    public int? CountPurchase { get; set; }
    [Column("TimeCalcPurchase")]
    public int? TimeCalcPurchase { get; set; }
    [Column("CountSales")]
    public int? CountSales { get; set; }
    [Column("TimeCalcSales")]
    public int? TimeCalcSales { get; set; }
    /// <summary>
    /// QuantityMultiLevel maps CountMultiLevel, TotalLines maps CountDetail and TimeCalcBalance
    /// maps TimeCalcSaldo, so these property names differ from their columns.
    /// </summary>
    [Column("CountMultiLevel")]
    public int? QuantityMultiLevel { get; set; }
    [Column("TimeCalcMultiLevel")]
    public int? TimeMultiLevel { get; set; }
    [Column("CountDetail")]
    public int? TotalLines { get; set; }
    [Column("TimeCalcSaldo")]
    public int? TimeCalcBalance { get; set; }
    [Column("TimeCalcPrice")]
    public int? TimeCalcPrice { get; set; }
    /// <summary>
    /// StartDate and EndDate come from TimeStartMRP and TimeEndMRP. They are separate values from
    /// PlanningStartDate and PlanningEndDate, which hold the planning window.
    /// </summary>
    [Column("TimeStartMRP")]
    public DateTime? StartDate { get; set; }
    [Column("TimeEndMRP")]
    public DateTime? EndDate { get; set; }
    /// <summary>
    /// ChecksWarehouseMinimum maps CheckMinWhsInventory, a different column from
    /// AKTIV_MINDESTBESTAND behind ChecksMinimumStock.
    /// </summary>
    [Column("CheckMinWhsInventory"), StringLength(1)]
    public string? ChecksWarehouseMinimum { get; set; }
    /// <summary>
    /// CalculationStatus (STATUSINFO, 50 characters) is separate from CalculationState
    /// (BERECHNENSTATUS, 20 characters), so updating one leaves the other as it was.
    /// </summary>
    [Column("STATUSINFO"), StringLength(50)]
    public string? CalculationStatus { get; set; }
    /// <summary>
    /// ExecuteIn through CoverageCalculationOrder are one-character switches. Their allowed letters
    /// are not fixed in this class.
    /// </summary>
    [Column("CALC_EXEC"), StringLength(1)]
    public string? ExecuteIn { get; set; }
    [Column("CALC_ZERO_DEMAND"), StringLength(1)]
    public string? DisplayZeroDemand { get; set; }
    [Column("APPLY_FILTERS_IN_CALC"), StringLength(1)]
    public string? ApplyFiltersInCalculation { get; set; }
    [Column("AKTIV_VERSIONS"), StringLength(1)]
    public string? TracksVersions { get; set; }
    [Column("MRPCOVERAGECALCULATIONORDER"), StringLength(1)]
    public string? CoverageCalculationOrder { get; set; }
    /// <summary>
    /// FilterSql maps FILTER_OWN and declares no length, unlike the 2048-character filter columns
    /// near the top of the class.
    /// </summary>
    [Column("FILTER_OWN")]
    public string? FilterSql { get; set; }
}
