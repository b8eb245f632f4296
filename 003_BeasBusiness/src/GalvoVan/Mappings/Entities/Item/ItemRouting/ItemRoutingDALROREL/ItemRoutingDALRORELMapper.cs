/*
 * Translates item routing rows between the entity ItemRoutingTUPADB and four routing DTOs, in both
 * directions. Reading uses the four expression-tree projections. A LINQ Select can apply them to a
 * query, or they can be compiled for in-memory use, and each copies the shared columns and adds
 * its kind's Tool or Resource details. Writing takes two steps: a ToFields overload pulls the
 * editable columns out of a DTO into a DalrorelFields bag through FromShared, and ApplyFields then
 * copies that bag onto an existing entity. Keys, the kind-specific position id and the audit
 * columns flow only on the read path, never through DalrorelFields.
 */
using BeasBusiness.Models.Item.ItemRouting.ItemRoutingDALROREL;
using BeasBusiness.Models.Resource;
using BeasBusiness.Models.Tool;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Item.ItemRouting.ItemRoutingDALROREL
{
    /// <summary>
    /// Maps one row type, ItemRoutingTUPADB, to four transfer objects (tool, utility, parallel,
    /// alternative). All four kinds share the same columns, so a column change must be made in
    /// every projection, in FromShared, in DalrorelFields and in ApplyFields.
    /// </summary>
    internal static class ItemRoutingDALRORELMapper
    {
        /// <summary>
        /// Projection for tool rows. The entity's ToolPositionId is exposed as ToolPositionId, and
        /// ToolTypeId, Description, DrawingNumber and DeterminedTime come from the Tool navigation.
        /// IsActive is true only when Active equals 1, so 0, 2 or any other value reads as false.
        /// ToolCode is trimmed here, so " T100 " becomes "T100", and a null code stays null. The
        /// null checks are written as ternaries because an expression tree cannot contain the ?.
        /// operator; a row with no related Tool gets null in each of the four Tool fields.
        /// </summary>
        public static readonly Expression<Func<ItemRoutingTUPADB, ItemRoutingToolDto>> ToToolDto =
            db => new ItemRoutingToolDto
            {
                ItemCode = db.ItemCode,
                PositionId = db.PositionId,
                ToolPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode != null ? db.ToolCode.Trim() : null,
                ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
                Description = db.Tool != null ? db.Tool.Description : null,
                DrawingNumber = db.Tool != null ? db.Tool.DrawingNumber : null,
                DeterminedTime = db.Tool != null ? db.Tool.DeterminedTime : null, 
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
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
        /// Same shape as ToToolDto, except that ToolPositionId is exposed as UtilityPositionId and
        /// DeterminedTime is not copied. ToolTypeId, Description and DrawingNumber still come from
        /// the Tool navigation, not from Resource, and ToolCode is trimmed the same way.
        /// </summary>
        public static readonly Expression<Func<ItemRoutingTUPADB, ItemRoutingUtilityDto>> ToUtilityDto =
            db => new ItemRoutingUtilityDto
            {
                ItemCode = db.ItemCode,
                PositionId = db.PositionId,
                UtilityPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode != null ? db.ToolCode.Trim() : null,
                ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
                Description = db.Tool != null ? db.Tool.Description : null,
                DrawingNumber = db.Tool != null ? db.Tool.DrawingNumber : null,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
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
        /// Parallel rows take their descriptive fields from the Resource navigation instead of
        /// Tool: Description, BitmapId and ColorId, each null when there is no related Resource.
        /// ToolPositionId is exposed as ParallelPositionId. No ToolTypeId, DrawingNumber or
        /// DeterminedTime is projected for this kind.
        /// </summary>
        public static readonly Expression<Func<ItemRoutingTUPADB, ItemRoutingParallelDto>> ToParallelDto =
            db => new ItemRoutingParallelDto
            {
                ItemCode = db.ItemCode,
                PositionId = db.PositionId,
                ParallelPositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode != null ? db.ToolCode.Trim() : null,
                Description = db.Resource != null ? db.Resource.Description : null,
                BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
                ColorId = db.Resource != null ? db.Resource.ColorId : null, 
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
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
        /// Identical in shape to ToParallelDto, with ToolPositionId exposed as
        /// AlternativePositionId. The Alternative column is also copied as a plain value, so the
        /// DTO carries both the alternative position id and that column as two separate values.
        /// </summary>
        public static readonly Expression<Func<ItemRoutingTUPADB, ItemRoutingAlternativeDto>> ToAlternativeDto =
            db => new ItemRoutingAlternativeDto
            {
                ItemCode = db.ItemCode,
                PositionId = db.PositionId,
                AlternativePositionId = db.ToolPositionId,
                ResourceType = db.ResourceType,
                SortPosition = db.SortPosition,
                IsActive = db.Active == 1,
                ToolCode = db.ToolCode != null ? db.ToolCode.Trim() : null,
                Description = db.Resource != null ? db.Resource.Description : null,
                BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
                ColorId = db.Resource != null ? db.Resource.ColorId : null,
                Quantity = db.Quantity,
                SetupTime = db.SetupTime,
                ProcessTime = db.ProcessTime,
                QuantityPer = db.QuantityPer,
                QuantityTimePer = db.QuantityTimePer,
                AdditionalInfo = db.AdditionalInfo,
                Count = db.Count,
                Yield = db.Yield,
                TimeTypeId = db.TimeTypeId,
                WaitTime = db.WaitTime,
                WaitTimeType = db.WaitTimeType,
                Share = db.Share,
                Alternative = db.Alternative,
                WorkGroupType = db.WorkGroupType,
                OptimizedId = db.OptimizedId,
                IgnoreOwnResourcePrice = db.IgnoreOwnResourcePrice,
                AllowManualChange = db.AllowManualChange,
                QuantityScrap = db.QuantityScrap,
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
        /// Extracts the editable columns of a tool DTO for writing back. ItemCode, PositionId,
        /// ToolPositionId, ResourceType, the Tool-derived fields and the audit fields are not
        /// passed, so changes a caller makes to them on the DTO never reach ApplyFields. Arguments
        /// are given in FromShared's positional order.
        /// </summary>
        public static DalrorelFields ToFields(ItemRoutingToolDto d) => FromShared(d.SortPosition, d.IsActive, d.ToolCode,
            d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield,
            d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId,
            d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5,
            d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);

        /// <summary>
        /// Utility counterpart of the tool overload. UtilityPositionId and the Tool-derived fields
        /// are left out in the same way, and the argument order is identical.
        /// </summary>
        public static DalrorelFields ToFields(ItemRoutingUtilityDto d) => FromShared(d.SortPosition, d.IsActive, d.ToolCode,
            d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield,
            d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId,
            d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5,
            d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);

        /// <summary>
        /// Parallel counterpart. Description, BitmapId and ColorId, which came from Resource on
        /// read, are not carried into DalrorelFields, so edits to them on the DTO are dropped here.
        /// </summary>
        public static DalrorelFields ToFields(ItemRoutingParallelDto d) => FromShared(d.SortPosition, d.IsActive, d.ToolCode,
            d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo, d.Count, d.Yield,
            d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType, d.OptimizedId,
            d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.UDF1, d.UDF2, d.UDF3, d.UDF4, d.UDF5,
            d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);

        /// <summary>
        /// Alternative counterpart, with the same argument order as the other three overloads; only
        /// the line wrapping differs.
        /// </summary>
        public static DalrorelFields ToFields(ItemRoutingAlternativeDto d) => FromShared(d.SortPosition, d.IsActive,
            d.ToolCode, d.Quantity, d.SetupTime, d.ProcessTime, d.QuantityPer, d.QuantityTimePer, d.AdditionalInfo,
            d.Count, d.Yield, d.TimeTypeId, d.WaitTime, d.WaitTimeType, d.Share, d.Alternative, d.WorkGroupType,
            d.OptimizedId, d.IgnoreOwnResourcePrice, d.AllowManualChange, d.QuantityScrap, d.UDF1, d.UDF2, d.UDF3,
            d.UDF4, d.UDF5, d.UDF6, d.UDF7, d.UDF8, d.UDF9, d.UDF10, d.UDF11, d.UDF12, d.UDF13, d.UDF14, d.UDF15);

        /// <summary>
        /// Overwrites the 36 shared columns of an existing entity with the values in f, including
        /// nulls, so a null in f clears the column rather than keeping the old value. ItemCode,
        /// PositionId, ToolPositionId, ResourceType and the Created/Modified columns are left as
        /// they were on db. Both db and f must be non-null, because the first assignment
        /// dereferences each of them.
        /// </summary>
        public static void ApplyFields(ItemRoutingTUPADB db, DalrorelFields f)
        {
            db.SortPosition = f.SortPosition;
            // Reverses the read mapping Active == 1: true is stored as 1 and false as 0. A row
            // read with Active 2 comes back as IsActive false and is saved as 0, so values other
            // than 0 and 1 do not survive a read-then-write round trip.
            db.Active = f.IsActive ? 1 : 0;
            // Stored exactly as given. The trimming done by the projections is not repeated here,
            // so surrounding spaces in f.ToolCode reach the entity unchanged.
            db.ToolCode = f.ToolCode;
            db.Quantity = f.Quantity;
            db.SetupTime = f.SetupTime;
            db.ProcessTime = f.ProcessTime;
            db.QuantityPer = f.QuantityPer;
            db.QuantityTimePer = f.QuantityTimePer;
            db.AdditionalInfo = f.AdditionalInfo;
            db.Count = f.Count;
            db.Yield = f.Yield;
            db.TimeTypeId = f.TimeTypeId;
            db.WaitTime = f.WaitTime;
            db.WaitTimeType = f.WaitTimeType;
            db.Share = f.Share;
            db.Alternative = f.Alternative;
            db.WorkGroupType = f.WorkGroupType;
            db.OptimizedId = f.OptimizedId;
            db.IgnoreOwnResourcePrice = f.IgnoreOwnResourcePrice;
            db.AllowManualChange = f.AllowManualChange;
            db.QuantityScrap = f.QuantityScrap;
            // UDF1 to UDF15 are copied straight across with no trimming or null handling, so an
            // empty string and null stay distinct.
            db.UDF1 = f.UDF1;
            db.UDF2 = f.UDF2;
            db.UDF3 = f.UDF3;
            db.UDF4 = f.UDF4;
            db.UDF5 = f.UDF5;
            db.UDF6 = f.UDF6;
            db.UDF7 = f.UDF7;
            db.UDF8 = f.UDF8;
            db.UDF9 = f.UDF9;
            db.UDF10 = f.UDF10;
            db.UDF11 = f.UDF11;
            db.UDF12 = f.UDF12;
            db.UDF13 = f.UDF13;
            db.UDF14 = f.UDF14;
            db.UDF15 = f.UDF15;
        }

        /// <summary>
        /// Single place that builds DalrorelFields, so the four ToFields overloads cannot drift apart
        /// field by field. Parameters are positional. The WorkGroupType parameter keeps its
        /// capitalised name, and the assignment below resolves to that parameter.
        /// </summary>
        private static DalrorelFields FromShared(
            int? sortPosition, bool isActive, string toolCode, int? quantity,
            decimal? setupTime, decimal? processTime, decimal? quantityPer, int? quantityTimePer,
            string additionalInfo, decimal? count, decimal? @yield, string timeTypeId,
            int? waitTime, int? waitTimeType, decimal? share, int? alternative, String WorkGroupType,
            int? optimizedId, int? ignoreOwnResourcePrice, int? allowManualChange, decimal? quantityScrap,
            string udf1, string udf2, string udf3, string udf4, string udf5,
            string udf6, string udf7, string udf8, string udf9, string udf10,
            string udf11, string udf12, string udf13, string udf14, string udf15) =>
            new DalrorelFields
            {
                SortPosition = sortPosition,
                IsActive = isActive,
                ToolCode = toolCode,
                Quantity = quantity,
                SetupTime = setupTime,
                ProcessTime = processTime,
                QuantityPer = quantityPer,
                QuantityTimePer = quantityTimePer,
                AdditionalInfo = additionalInfo,
                Count = count,
                Yield = yield,
                TimeTypeId = timeTypeId,
                WaitTime = waitTime,
                WaitTimeType = waitTimeType,
                Share = share,
                Alternative = alternative,
                WorkGroupType = WorkGroupType,
                OptimizedId = optimizedId,
                IgnoreOwnResourcePrice = ignoreOwnResourcePrice,
                AllowManualChange = allowManualChange,
                QuantityScrap = quantityScrap,
                UDF1 = udf1,
                UDF2 = udf2,
                UDF3 = udf3,
                UDF4 = udf4,
                UDF5 = udf5,
                UDF6 = udf6,
                UDF7 = udf7,
                UDF8 = udf8,
                UDF9 = udf9,
                UDF10 = udf10,
                UDF11 = udf11,
                UDF12 = udf12,
                UDF13 = udf13,
                UDF14 = udf14,
                UDF15 = udf15
            };

        /// <summary>
        /// Write-side bag of the editable shared columns. In this class only FromShared fills it,
        /// and ApplyFields reads it. Because it is public inside an internal class, only code in
        /// the same assembly can reach it. Its property types match the FromShared parameters one
        /// for one. SetupTime, ProcessTime and QuantityPer are all decimal?, so a swapped argument
        /// among them would still compile.
        /// </summary>
        public sealed class DalrorelFields
        {
            /// <summary>
            /// Nullable like most members, so a missing sort position is written back as null
            /// rather than 0.
            /// </summary>
            public int? SortPosition { get; set; }
            /// <summary>
            /// The only non-nullable member. A freshly constructed DalrorelFields has IsActive
            /// false, which ApplyFields stores as 0.
            /// </summary>
            public bool IsActive { get; set; }
            public string ToolCode { get; set; }
            public int? Quantity { get; set; }
            public decimal? SetupTime { get; set; }
            public decimal? ProcessTime { get; set; }
            public decimal? QuantityPer { get; set; }
            public int? QuantityTimePer { get; set; }
            public string AdditionalInfo { get; set; }
            public decimal? Count { get; set; }
            public decimal? Yield { get; set; }
            public string TimeTypeId { get; set; }
            public int? WaitTime { get; set; }
            public int? WaitTimeType { get; set; }
            public decimal? Share { get; set; }
            public int? Alternative { get; set; }
            /// <summary>
            /// A string, unlike the numeric columns around it. The FromShared parameter of the same
            /// name passes it through unchanged.
            /// </summary>
            public string WorkGroupType { get; set; }
            public int? OptimizedId { get; set; }
            public int? IgnoreOwnResourcePrice { get; set; }
            public int? AllowManualChange { get; set; }
            public decimal? QuantityScrap { get; set; }
            /// <summary>
            /// The UDF members hold free text and pass from DTO to entity without any validation or
            /// conversion.
            /// </summary>
            public string UDF1 { get; set; }
            public string UDF2 { get; set; }
            public string UDF3 { get; set; }
            public string UDF4 { get; set; }
            public string UDF5 { get; set; }
            public string UDF6 { get; set; }
            public string UDF7 { get; set; }
            public string UDF8 { get; set; }
            public string UDF9 { get; set; }
            public string UDF10 { get; set; }
            public string UDF11 { get; set; }
            public string UDF12 { get; set; }
            public string UDF13 { get; set; }
            public string UDF14 { get; set; }
            public string UDF15 { get; set; }
        }
    }
}
