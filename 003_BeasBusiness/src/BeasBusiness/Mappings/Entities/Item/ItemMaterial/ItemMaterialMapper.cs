/*
 * Converts bill-of-materials lines between the row type, the DTO and the domain type. Reading goes
 * through the FromDbToDto expression, which a LINQ provider can run inside the query, so its null
 * checks on the Material navigation are written as conditionals: an expression tree can't hold the
 * ?. operator. A line's description resolves to its own text when UseOwnDescription is 1 or no
 * material is joined, and otherwise to Material.ItemName. Its drawing number is its own when set,
 * else the material's. Writing goes the other way: FromDtoToDb builds a new row and then reuses
 * ApplyDtoToDb, which also serves updates of an existing row.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Item.ItemMaterial;

namespace BeasBusiness.Mappings.Entities.Item.ItemMaterial;

/// <summary>
/// Maps bill-of-materials lines (BEAS_STL) between the table row, the DTO and the domain object
/// that validates a line. The "J"/"N" active flag and the 0/1 flags become bools in the DTO.
/// </summary>
internal static class ItemMaterialMapper
{
    /// <summary>
    /// Any IsActiveRaw other than No, including null, reads as active; writes store only Yes or No.
    /// </summary>
    private const string Yes = "J";
    private const string No = "N";

    /// <summary>
    /// The line as read: the description and drawing number fall back to the material's own
    /// unless the line uses its own description.
    /// </summary>
    public static readonly Expression<Func<ItemMaterialDB, ItemMaterialDto>> FromDbToDto = db => new ItemMaterialDto
    {
        ItemCode = db.ItemCode,
        PositionId = db.PositionId,
        PositionText = db.PositionText,
        IsActive = db.IsActiveRaw != No,
        MaterialCode = db.MaterialCode,
        MaterialDescription = db.MaterialDescription,
        ResolvedDescription = db.UseOwnDescription == 1 || db.Material == null ? db.MaterialDescription : db.Material.ItemName,
        ResolvedDrawingNumber = db.DrawingNumber ?? (db.Material == null ? null : db.Material.DrawingNumber),
        MaterialMatchcode = db.Material == null ? null : db.Material.MatchCode,
        Version = db.Version,
        InputQuantity = db.InputQuantity,
        InputUnit = db.InputUnitCode,
        InputFactor = db.InputFactor,
        ScrapFixedQty = db.ScrapFixedQty,
        ScrapPercentage = db.ScrapPercentage,
        LinkedOperation = db.LinkedOperation,
        VariantsRaw = db.VariantsRaw,
        WhsCode = db.WhsCode,
        BinCode = db.BinCode,
        DrawingNumber = db.DrawingNumber,
        RoundingType = db.RoundingType,
        RoundingDecimals = db.RoundingDecimals,
        Length = db.Length,
        Width = db.Width,
        Height = db.Height,
        Info = db.Info,
        AdditionalText = db.AdditionalText,
        ValidDateFrom = db.DateFrom,
        ValidDateTo = db.DateTo,
        IVersionFrom = db.IVersionFrom,
        IVersionTo = db.IVersionTo,
        IVersionRange = db.IVersionRange,
        OnlyReservationBooking = db.OnlyReservationBooking == 1,
        DontPostScrap = db.DontPostScrap == 1,
        PlanningMethod = db.PlanningMethod,
        BitmapName = db.BitmapName,
        ColorId = db.ColorId,
        NonSynchronized = db.NonSynchronized,
        StockQuantity = db.StockQuantity,
        ConsumptionQuantity = db.ConsumptionQuantity,
        QuantityPer = db.QuantityPer,
        Formula = db.Formula,
        CaftInfo = db.CaftInfo,
        UnitIn = db.UnitIn,
        Scripts = db.Scripts,
        ExpandId = db.ExpandId,
        AlternativeMaterial = db.AlternativeMaterial,
        BeasVersion = db.BeasVersion,
        RestChargeOff = db.RestChargeOff,
        SortId = db.SortId,
        UseOwnDescription = db.UseOwnDescription == 1,
        ShortVariant = db.ShortVariant,
        BbdOption = db.BbdOption,
        UDF1 = db.UDF1, UDF2 = db.UDF2, UDF3 = db.UDF3, UDF4 = db.UDF4, UDF5 = db.UDF5,
        UDF6 = db.UDF6, UDF7 = db.UDF7, UDF8 = db.UDF8, UDF9 = db.UDF9, UDF10 = db.UDF10,
        UDF11 = db.UDF11, UDF12 = db.UDF12, UDF13 = db.UDF13, UDF14 = db.UDF14, UDF15 = db.UDF15,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser,
    };

    /// <summary>The fields the line's rules look at.</summary>
    public static ItemMaterialDomain FromDtoToDomain(ItemMaterialDto dto) => new()
    {
        ItemCode = dto.ItemCode,
        PositionId = dto.PositionId,
        PositionText = dto.PositionText,
        IsActive = dto.IsActive,
        MaterialCode = dto.MaterialCode,
        MaterialDescription = dto.MaterialDescription,
        Version = dto.Version,
        InputQuantity = dto.InputQuantity,
        InputUnitCode = dto.InputUnit,
        InputFactor = dto.InputFactor,
        ScrapFixedQty = dto.ScrapFixedQty,
        ScrapPercentage = dto.ScrapPercentage,
        LinkedOperation = dto.LinkedOperation,
        WhsCode = dto.WhsCode,
        BinCode = dto.BinCode,
        DrawingNumber = dto.DrawingNumber,
        QuantityPer = dto.QuantityPer,
        SortId = dto.SortId,
        UseOwnDescription = dto.UseOwnDescription ? 1 : 0,
    };

    /// <summary>A new row; the key fields and audit stamps are set by the caller.</summary>
    public static ItemMaterialDB FromDtoToDb(ItemMaterialDto dto)
    {
        // ItemCode.Trim() needs a non-null ItemCode. A blank or whitespace-only MaterialCode is
        // stored as null and anything else is trimmed, so " M-1 " becomes "M-1". Item is left
        // null, with null! to quiet the nullable check.
        var db = new ItemMaterialDB
        {
            ItemCode = dto.ItemCode.Trim(),
            Item = null!,
            PositionId = dto.PositionId,
            IsActiveRaw = Yes,
            MaterialCode = string.IsNullOrWhiteSpace(dto.MaterialCode) ? null : dto.MaterialCode.Trim(),
        };
        // Runs after the initializer, so IsActiveRaw ends up as Yes or No from dto.IsActive, and
        // the other editable fields come from the same code an update uses.
        ApplyDtoToDb(dto, db);
        return db;
    }

    /// <summary>
    /// Copies the editable fields onto a row. The keys, the material code (checked by the caller)
    /// and the audit stamps are left alone.
    /// </summary>
    public static void ApplyDtoToDb(ItemMaterialDto dto, ItemMaterialDB db)
    {
        db.PositionText = dto.PositionText;
        // A row whose flag was neither J nor N reads as active, so saving it unchanged stores J.
        db.IsActiveRaw = dto.IsActive ? Yes : No;
        // MaterialDescription is written, never ResolvedDescription, so a description taken from
        // the material on read isn't copied into the line.
        db.MaterialDescription = dto.MaterialDescription;
        db.Version = dto.Version;
        db.InputQuantity = dto.InputQuantity;
        db.InputUnitCode = dto.InputUnit;
        db.InputFactor = dto.InputFactor;
        db.ScrapFixedQty = dto.ScrapFixedQty;
        db.ScrapPercentage = dto.ScrapPercentage;
        db.LinkedOperation = dto.LinkedOperation;
        db.VariantsRaw = dto.VariantsRaw;
        db.WhsCode = dto.WhsCode;
        db.BinCode = dto.BinCode;
        // DrawingNumber is the line's own column; the DTO's ResolvedDrawingNumber, which may come
        // from the material, is never written back.
        db.DrawingNumber = dto.DrawingNumber;
        db.RoundingType = dto.RoundingType;
        db.RoundingDecimals = dto.RoundingDecimals;
        db.Length = dto.Length;
        db.Width = dto.Width;
        db.Height = dto.Height;
        db.Info = dto.Info;
        db.AdditionalText = dto.AdditionalText;
        db.DateFrom = dto.ValidDateFrom;
        db.DateTo = dto.ValidDateTo;
        db.IVersionFrom = dto.IVersionFrom;
        db.IVersionTo = dto.IVersionTo;
        db.IVersionRange = dto.IVersionRange;
        // The bools go back to the 1/0 integers that the read side compares against 1, so any
        // other integer stored before reads as false and is rewritten as 0.
        db.OnlyReservationBooking = dto.OnlyReservationBooking ? 1 : 0;
        db.DontPostScrap = dto.DontPostScrap ? 1 : 0;
        db.PlanningMethod = dto.PlanningMethod;
        db.BitmapName = dto.BitmapName;
        db.ColorId = dto.ColorId;
        // A null QuantityPer keeps the row's current value instead of clearing it: a row holding 2
        // with a DTO holding null stays at 2, while a DTO holding 3 sets 3.
        db.QuantityPer = dto.QuantityPer ?? db.QuantityPer;
        db.Formula = dto.Formula;
        db.UnitIn = dto.UnitIn;
        db.AlternativeMaterial = dto.AlternativeMaterial;
        db.RestChargeOff = dto.RestChargeOff;
        db.UseOwnDescription = dto.UseOwnDescription ? 1 : 0;
        db.ShortVariant = dto.ShortVariant;
        db.BbdOption = dto.BbdOption;
        // All fifteen user-defined fields are overwritten, so a null in the DTO clears the column.
        db.UDF1 = dto.UDF1; db.UDF2 = dto.UDF2; db.UDF3 = dto.UDF3; db.UDF4 = dto.UDF4; db.UDF5 = dto.UDF5;
        db.UDF6 = dto.UDF6; db.UDF7 = dto.UDF7; db.UDF8 = dto.UDF8; db.UDF9 = dto.UDF9; db.UDF10 = dto.UDF10;
        db.UDF11 = dto.UDF11; db.UDF12 = dto.UDF12; db.UDF13 = dto.UDF13; db.UDF14 = dto.UDF14; db.UDF15 = dto.UDF15;
    }
}
