/*
 * Carries one time receipt in full. That covers its system number, the order line it belongs to
 * through DocEntry and its line numbers, and the personnel, resource and time type with their
 * names. It also holds start and end times, duration, good and scrap quantities, status flags,
 * fifteen free UDF strings, its scrap rows and the created and modified stamps.
 */
using System;
using System.Collections.Generic;

namespace BeasBusiness.Models.TimeReceipt;

public class TimeReceiptDto
{
    public int SystemNumber {get; set;}
    /// <summary>
    /// DocEntry is the only required member, so an object initializer must set it, while every
    /// other value may be left at its default.
    /// </summary>
    public required int DocEntry {get; set;}
    public int LineNumber {get; set;}
    public int LineNumber2 {get; set;}
    public int? LineNumber3 {get; set;}
    public int? Barcode {get; set;}
    public string? OrderName {get; set;}
    public string? CustomerId {get; set;}
    public string? CustomerName {get; set;}
    public string? Project {get; set;}
    public DateTime? OrderDate {get; set;}
    public string? ItemCode {get; set;}
    public string? ItemName {get; set;}
    public string? Activity {get; set;}
    public string? OpSequenceText {get; set;}
    public string? PersonnelId {get; set;}
    public string? PersonnelName {get; set;}
    public string? ResourceId {get; set;}
    public string? ResourceName {get; set;}
    /// <summary>
    /// These flags are nullable, unlike the plain bools on TimeReceiptDefaultsDto, so null stays
    /// distinct from false.
    /// </summary>
    public bool? ExternalWork {get; set;}
    public string? TimeType {get; set;}
    public string? TimeTypeName {get; set;}
    public string? CostElementId {get; set;}
    public string? CostCenter {get; set;}
    public DateTime? StartDateTime {get; set;}
    public DateTime? EndDateTime {get; set;}
    public DateTime? ValuationDate {get; set;}
    /// <summary>
    /// Duration is a non-nullable decimal, so an unset value reads as 0 rather than null.
    /// </summary>
    public decimal Duration {get; set;}
    public decimal? QuantityGood {get; set;}
    public decimal? QuantityScrap {get; set;}
    public decimal? QuantityGoodRUoM {get; set;}
    public decimal? QuantityScrapRUoM {get; set;}
    public string? RUoM {get; set;}
    public decimal? RUoMFactor {get; set;}
    public decimal? ExternalCosts {get; set;}
    public string? Remarks {get; set;}
    public string? BatchNum {get; set;}
    public string? ToolId {get; set;}
    public int? BplId {get; set;}
    public string? BplName {get; set;}
    public bool? CloseEntry {get; set;}
    public bool? OperationClosed {get; set;}
    public bool? Canceled {get; set;}
    public bool? HasJournalEntry {get; set;}
    public string? LogInfo {get; set;}
    public string? UDF1 {get; set;}
    public string? UDF2 {get; set;}
    public string? UDF3 {get; set;}
    public string? UDF4 {get; set;}
    public string? UDF5 {get; set;}
    public string? UDF6 {get; set;}
    public string? UDF7 {get; set;}
    public string? UDF8 {get; set;}
    public string? UDF9 {get; set;}
    public string? UDF10 {get; set;}
    public string? UDF11 {get; set;}
    public string? UDF12 {get; set;}
    public string? UDF13 {get; set;}
    public string? UDF14 {get; set;}
    public string? UDF15 {get; set;}
    /// <summary>
    /// Unlike the lists on TimeReceiptDefaultsDto, this one has no default and stays null unless
    /// assigned.
    /// </summary>
    public List<TimeReceiptScrapDto>? TimeReceiptScrap {get; set;}
    public DateTime? CreatedTimestamp {get; set;}
    public string? CreatedUser {get; set;}
    public DateTime? ModifiedTimestamp {get; set;}
    public string? ModifiedUser {get; set;}
}
