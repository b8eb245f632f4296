/*
 * Maps time receipts between the stored production-time rows, routing operations and scrap rows on
 * one side and the DTOs on the other, and builds the key/value payload for creating a time
 * receipt. The three read mappings are expression trees rather than delegates, so a query provider
 * can translate them inside a Select, or they can be compiled and run in memory.
 * BuildLegacyCreatePayload fills a dictionary from a TimeReceiptDto, adds its scrap rows through
 * BuildLegacyScrapRows, and passes both the header and each row through WithoutNulls so that keys
 * with null values are left out.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using BeasBusiness.Models.TimeReceipt;
using BeasBusiness.Models.ProductionTime;
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;

namespace BeasBusiness.Mappings.Entities.TimeReceipt
{
    /// <summary>
    /// Holds no state; every member is a pure mapping from its inputs.
    /// </summary>
    internal static class TimeReceiptMapper
    {
        /// <summary>
        /// Each navigation property is checked for null before it is read, so a row whose related
        /// record is missing gives null or default fields instead of failing when the expression is
        /// compiled and run in memory. PersonnelName joins the two name parts with a space and
        /// trims the result: Name1 "Anna" and Name2 null give "Anna", and two null parts give an
        /// empty string rather than null. Canceled is true only when Cancel is non-null and
        /// non-zero. Identifier columns are trimmed of surrounding whitespace.
        /// </summary>
        public static readonly Expression<Func<ProductionTimeDB, TimeReceiptDto>> FromDbToDto = db =>
        new TimeReceiptDto
        {
            SystemNumber = db.BuchNrId,
            DocEntry = db.BelnrId,
            LineNumber = db.BelposId,
            LineNumber2 = db.PosId,
            LineNumber3 = db.ResourcenposId,

            // Identity
            Barcode = db.Operation != null ? db.Operation.Number : default(int?),
            OrderName = db.Auftrag,
            CustomerId = db.WorkOrder != null ? db.WorkOrder.CustomerId : default(string),
            CustomerName = db.WorkOrder != null ? db.WorkOrder.CustomerName : default(string),
            Project = db.Project,
            OrderDate = db.WorkOrder != null ? db.WorkOrder.OrderDate : default(DateTime?),
            ItemCode = db.Position != null ? db.Position.ItemCode : default(string),
            ItemName = db.Position != null ? db.Position.ItemName : default(string),
            Activity = db.Operation != null ? db.Operation.Description : default(string),
            OpSequenceText = db.Operation != null ? db.Operation.PositionText : default(string),

            // Time
            PersonnelId = db.PersId != null ? db.PersId.Trim() : default(string),
            PersonnelName = db.Personnel != null ? ((db.Personnel.Name1 ?? "") + " " + (db.Personnel.Name2 ?? "")).Trim() : default(string),
            ResourceId = db.APlatzId != null ? db.APlatzId.Trim() : default(string),
            ResourceName = db.Resource != null ? db.Resource.Description : default(string),
            ExternalWork = db.Auswaertsbearbeitung,
            TimeType = db.Typ != null ? db.Typ.Trim() : default(string),
            TimeTypeName = db.TimeOperator != null ? db.TimeOperator.Name : default(string),
            CostElementId = db.TimeTypeId != null ? db.TimeTypeId.Trim() : default(string),
            CostCenter = db.KststId != null ? db.KststId.Trim() : default(string),
            StartDateTime = db.AnfZeit,
            EndDateTime = db.EndZeit,
            ValuationDate = db.DocDate,
            Duration = db.Zeit,

            // Quantities
            QuantityGood = db.MengeGut,
            QuantityScrap = db.MengeSchlecht,
            QuantityGoodRUoM = db.MengeGutRm,
            QuantityScrapRUoM = db.MengeSchlechtRm,
            RUoM = db.RmMe != null ? db.RmMe.Trim() : default(string),
            RUoMFactor = db.RmFaktor,
            ExternalCosts = db.ExternalCost,

            // Metadata
            Remarks = db.Grund,
            BatchNum = db.BatchNum,
            ToolId = db.WkzId != null ? db.WkzId.Trim() : default(string),
            BplId = db.BplId,
            BplName = db.BplName,
            CloseEntry = db.Abgkz,
            OperationClosed = db.Operation != null ? db.Operation.Closed : false,
            Canceled = db.Cancel != null && db.Cancel != 0 ? true : false,
            HasJournalEntry = db.JournalEntry,
            LogInfo = db.LogInfo,

            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            UDF5 = db.UDF5,
            UDF6 = db.UDF6,
            UDF7 = db.UDF7,
            UDF8 = db.UDF8,
            UDF9 = db.UDF9,
            UDF10 = db.UDF10,
            UDF11 = db.UDF11,
            UDF12 = db.UDF12,
            UDF13 = db.UDF13,
            UDF14 = db.UDF14,
            UDF15 = db.UDF15,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Projects one routing operation into the shape used to pick an operation for a time
        /// receipt. OrderName and CustomerName need both Position and its Header to be present, and
        /// are null otherwise.
        /// </summary>
        public static readonly Expression<Func<WorkOrderRoutingDB, TimeReceiptOperationDto>> FromRoutingToOperationDto = op =>
        new TimeReceiptOperationDto
        {
            DocEntry = op.DocEntry,
            LineNumber = op.LineNumber,
            LineNumber2 = op.PosId,
            OrderName = op.Position != null && op.Position.Header != null ? op.Position.Header.SalesOrder : null,
            CustomerName = op.Position != null && op.Position.Header != null ? op.Position.Header.CustomerName : null,
            ItemCode = op.Position != null ? op.Position.ItemCode : null,
            ItemName = op.Position != null ? op.Position.ItemName : null,
            Activity = op.Description,
            ResourceId = op.ResourceId != null ? op.ResourceId.Trim() : null,
            ResourceName = op.Resource != null ? op.Resource.Description : null,
            Barcode = op.Number,
            Closed = op.Closed,
        };

        /// <summary>
        /// The systemNumber argument is written as the row's SystemNumber, so any SystemNumber
        /// carried on the DTO is not used here.
        /// </summary>
        public static TimeReceiptScrapDB FromScrapDtoToDb(int systemNumber, TimeReceiptScrapDto dto) =>
            new TimeReceiptScrapDB
            {
                SystemNumber = systemNumber,
                ScrapId = dto.ScrapId,
                Quantity = dto.Quantity,
                ScrapPercent = dto.ScrapPercent,
                ScrapReason = dto.ScrapReason,
                UDF1 = dto.UDF1,
                UDF2 = dto.UDF2,
                UDF3 = dto.UDF3,
                UDF4 = dto.UDF4
            };

        /// <summary>
        /// A null Quantity in the stored row becomes 0 in the DTO, so readers never see a missing
        /// quantity.
        /// </summary>
        public static readonly Expression<Func<TimeReceiptScrapDB, TimeReceiptScrapDto>> FromScrapDbToDto =
            db => new TimeReceiptScrapDto
            {
                SystemNumber = db.SystemNumber,
                ScrapId = db.ScrapId,
                Quantity = db.Quantity ?? 0,
                ScrapPercent = db.ScrapPercent,
                ScrapReason = db.ScrapReason,
                UDF1 = db.UDF1,
                UDF2 = db.UDF2,
                UDF3 = db.UDF3,
                UDF4 = db.UDF4,
            };

        /// <summary>
        /// Key names follow the payload contract rather than the DTO, and some values are fixed:
        /// CalculateDuration is false, so Duration is sent as given; ManualBooking is true;
        /// IntermediateReport is false; LogInfo and LogInfoHtml are empty strings.
        /// </summary>
        public static Dictionary<string, object> BuildLegacyCreatePayload(TimeReceiptDto dto)
        {
            // TimeType falls back to "A", Remarks to "" and CloseEntry to false, so these keys are
            // always present. Times are sent as hour and minute only, so 14:05:59 becomes "14:05",
            // and the valuation date drops its time part, so 2:30 pm on a given day becomes that
            // day's "yyyy-MM-dd". The invariant culture keeps these formats the same on every
            // server locale.
            var raw = new Dictionary<string, object>
            {
                ["DocEntry"] = dto.DocEntry,
                ["LineNumber"] = dto.LineNumber,
                ["LineNumber2"] = dto.LineNumber2,
                // Resource position is mandatory for BEAS
                ["LineNumber3"] = dto.LineNumber3 > 0 ? dto.LineNumber3 : 0,
                ["TimeType"] = dto.TimeType ?? "A",
                ["PersonnelId"] = dto.PersonnelId,
                ["ResourceId"] = dto.ResourceId,
                ["ValuationDate"] = dto.ValuationDate?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                ["StartTime"] = dto.StartDateTime?.ToString("HH:mm", CultureInfo.InvariantCulture),
                ["EndTime"] = dto.EndDateTime?.ToString("HH:mm", CultureInfo.InvariantCulture),
                ["Duration"] = dto.Duration,
                ["CalculateDuration"] = false,
                ["QuantityGood"] = dto.QuantityGood,
                ["QuantityScrap"] = dto.QuantityScrap,
                ["QuantityGoodRUoM"] = dto.QuantityGoodRUoM,
                ["QuantityScrapRUoM"] = dto.QuantityScrapRUoM,
                ["RUoM"] = dto.RUoM,
                ["RUoMFactor"] = dto.RUoMFactor,
                ["ExternalCosts"] = dto.ExternalCosts,
                ["CostElementId"] = dto.CostElementId,
                ["CostCenter"] = dto.CostCenter,
                ["BatchNum"] = dto.BatchNum,
                ["Remarks"] = dto.Remarks ?? "",
                ["CloseEntry"] = dto.CloseEntry ?? false,
                ["IntermediateReport"] = false,
                ["ManualBooking"] = true,
                ["LogInfo"] = "",
                ["LogInfoHtml"] = "",
                ["UDF1"] = dto.UDF1,
                ["UDF2"] = dto.UDF2,
                ["UDF3"] = dto.UDF3,
                ["UDF4"] = dto.UDF4,
                ["UDF5"] = dto.UDF5,
                ["UDF6"] = dto.UDF6,
                ["UDF7"] = dto.UDF7,
                ["UDF8"] = dto.UDF8,
                ["UDF9"] = dto.UDF9,
                ["UDF10"] = dto.UDF10,
                ["UDF11"] = dto.UDF11,
                ["UDF12"] = dto.UDF12,
                ["UDF13"] = dto.UDF13,
                ["UDF14"] = dto.UDF14,
                ["UDF15"] = dto.UDF15,
                ["TimeReceiptScrap"] = BuildLegacyScrapRows(dto.TimeReceiptScrap)
            };

            // Only null values are removed here. Empty strings, zeros, false and the scrap list
            // remain, even when that list is empty.
            return WithoutNulls(raw);
        }

        /// <summary>
        /// Turns each scrap DTO into a small dictionary with the keys ScrapId, Quantity,
        /// ScrapReason and Percent. The DTO's ScrapPercent is sent under the key "Percent", and
        /// SystemNumber and the scrap UDFs are not included.
        /// </summary>
        private static List<Dictionary<string, object>> BuildLegacyScrapRows(IReadOnlyList<TimeReceiptScrapDto>? scrap)
        {
            // Null and empty input both give a new empty list, so the payload always carries a
            // TimeReceiptScrap entry.
            if (scrap is null || scrap.Count == 0)
                return [];

            // The target-typed new() takes its type from the WithoutNulls parameter. Each row is
            // filtered on its own, so a row with a null ScrapReason is sent without that key.
            return scrap.Select(row => WithoutNulls(new()
            {
                ["ScrapId"] = row.ScrapId,
                ["Quantity"] = row.Quantity,
                ["ScrapReason"] = row.ScrapReason,
                ["Percent"] = row.ScrapPercent,
            })).ToList();
        }

        /// <summary>
        /// Returns a new dictionary and leaves the input unchanged. Its keys are unique because
        /// they come from an existing dictionary, so ToDictionary cannot fail on duplicates. The
        /// result uses the default key comparer, whatever comparer the input had.
        /// </summary>
        public static Dictionary<string, object> WithoutNulls(Dictionary<string, object> raw)
            => raw.Where(kvp => kvp.Value is not null).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
    }
}
