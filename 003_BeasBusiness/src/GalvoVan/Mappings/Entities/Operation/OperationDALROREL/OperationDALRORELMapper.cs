/*
 * Holds four reusable projections that turn the same OperationTUPADB row into four DTO shapes,
 * each copying the shared quantity, timing, UDF and audit columns one-to-one. Each is a LINQ
 * expression tree, not a compiled delegate, so a query provider can translate it inside an
 * IQueryable Select, or a caller can compile it for in-memory use. The variants differ only in
 * three ways: which position-id property receives ToolPositionId, whether descriptive columns come
 * from the Tool or the Resource navigation, and whether bitmap and colour are included. No
 * projection filters on ResourceType, so every row passed in is projected by whichever expression
 * the caller picks.
 */
using BeasBusiness.Models.Operation.OperationDALROREL;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Operation.OperationDALROREL;

/// <summary>
/// Only static readonly expression fields; the class holds no state, so the same expression
/// instances are shared by every caller.
/// </summary>
internal static class OperationDALRORELMapper
{
    /// <summary>
    /// Reads ToolTypeId and Description from the Tool navigation, falling back to null when no Tool
    /// is attached; the ternary form is used because the null-conditional operator is not allowed
    /// inside an expression tree. IsActive is true only when Active equals exactly 1, so 0, 2 or
    /// any other value yields false. When mapping columns to OperationToolDto, keep this list in
    /// step with the other three projections, since the shared fields are copied identically in all
    /// of them.
    /// </summary>
    public static readonly Expression<Func<OperationTUPADB, OperationToolDto>> ToToolDto = db => new OperationToolDto
    {
        OperationCode = db.OperationCode,
        ToolPositionId = db.ToolPositionId,
        ResourceType = db.ResourceType,
        SortPosition = db.SortPosition,
        IsActive = db.Active == 1,
        ToolCode = db.ToolCode,
        ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
        Description = db.Tool != null ? db.Tool.Description : null,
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
    /// Identical to ToToolDto except that the row's ToolPositionId lands in UtilityPositionId and
    /// the target type is OperationUtilityDto; tool-derived fields still come from the Tool
    /// navigation with the same null fallback.
    /// </summary>
    public static readonly Expression<Func<OperationTUPADB, OperationUtilityDto>> ToUtilityDto = db => new OperationUtilityDto
    {
        OperationCode = db.OperationCode,
        UtilityPositionId = db.ToolPositionId,
        ResourceType = db.ResourceType,
        SortPosition = db.SortPosition,
        IsActive = db.Active == 1,
        ToolCode = db.ToolCode,
        ToolTypeId = db.Tool != null ? db.Tool.ToolTypeId : null,
        Description = db.Tool != null ? db.Tool.Description : null,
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
    /// Takes Description, BitmapId and ColorId from the Resource navigation instead of Tool, and
    /// stores ToolPositionId as ParallelPositionId. The (int?) cast on ColorId gives both ternary
    /// branches a nullable type, so null is a legal result; for example a row without a Resource
    /// produces Description, BitmapId and ColorId all null while the copied columns still carry
    /// their values.
    /// </summary>
    public static readonly Expression<Func<OperationTUPADB, OperationParallelDto>> ToParallelDto = db => new OperationParallelDto
    {
        OperationCode = db.OperationCode,
        ParallelPositionId = db.ToolPositionId,
        ResourceType = db.ResourceType,
        SortPosition = db.SortPosition,
        IsActive = db.Active == 1,
        ToolCode = db.ToolCode,
        Description = db.Resource != null ? db.Resource.Description : null,
        BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
        ColorId = db.Resource != null ? (int?)db.Resource.ColorId : null,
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
    /// Same Resource-based lookup as ToParallelDto, including the nullable ColorId cast and the
    /// exact-1 test for IsActive, but writes ToolPositionId into AlternativePositionId of an
    /// OperationAlternativeDto. The row's own Alternative column is still copied unchanged
    /// alongside it.
    /// </summary>
    public static readonly Expression<Func<OperationTUPADB, OperationAlternativeDto>> ToAlternativeDto = db => new OperationAlternativeDto
    {
        OperationCode = db.OperationCode,
        AlternativePositionId = db.ToolPositionId,
        ResourceType = db.ResourceType,
        SortPosition = db.SortPosition,
        IsActive = db.Active == 1,
        ToolCode = db.ToolCode,
        Description = db.Resource != null ? db.Resource.Description : null,
        BitmapId = db.Resource != null ? db.Resource.BitmapId : null,
        ColorId = db.Resource != null ? (int?)db.Resource.ColorId : null,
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
}
