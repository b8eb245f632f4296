/*
 * Converts warehouse rule lines between their row, transfer object and domain forms. Reading turns
 * the integer flag columns into booleans. The step to the domain form normalizes the text fields.
 * ApplyDomain writes edited content back onto an existing row. Copy builds a new row from an
 * existing one under new keys and stamps fresh audit values. Keys and audit fields never pass
 * through the domain form, so they survive an update unchanged.
 */
using BeasBusiness.Models.Warehouse.WarehouseRule;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Warehouse.WarehouseRule;

internal static class WarehouseRuleLineMapper
{
    public const string DefaultBitmap = "bmp\\formel.png";
    public const int DefaultColorId = 0;

    /// <summary>
    /// Only the exact value 1 reads as true for OnlyPostOut and OnlyQc. A stored 0, 2 or -1 all
    /// read as false.
    /// </summary>
    public static readonly Expression<Func<WarehouseRuleLineDB, WarehouseRuleLineDto>> FromDbToDto = db => new WarehouseRuleLineDto
    {
        Code = db.Code,
        Type = db.Type,
        LineId = db.LineId,
        SortId = db.SortId,
        RuleId = db.RuleId,
        Description = db.Description,
        DocType = db.DocType,
        CardCode = db.CardCode,
        ProjectCode = db.ProjectCode,
        WarehouseCode = db.WarehouseCode,
        FromWarehouseCode = db.FromWarehouseCode,
        ToWarehouseCode = db.ToWarehouseCode,
        ToBinCode = db.ToBinCode,
        OnlyPostOut = db.OnlyPostOut == 1,
        OnlyQc = db.OnlyQc == 1,
        Bitmap = db.Bitmap,
        ColorId = db.ColorId,
        CreatedTimestamp = db.CreatedTimestamp,
        CreatedUser = db.CreatedUser,
        ModifiedTimestamp = db.ModifiedTimestamp,
        ModifiedUser = db.ModifiedUser
    };

    /// <summary>
    /// Code, Type, LineId and SortId are left out, so the domain object carries only editable
    /// content. A DocType of " po " becomes "PO", and a blank one stays null.
    /// </summary>
    public static WarehouseRuleLineDomain FromDtoToDomain(WarehouseRuleLineDto dto)
    {
        return new WarehouseRuleLineDomain
        {
            RuleId = Clean(dto.RuleId),
            Description = Clean(dto.Description),
            DocType = Clean(dto.DocType)?.ToUpperInvariant(),
            CardCode = Clean(dto.CardCode),
            ProjectCode = Clean(dto.ProjectCode),
            WarehouseCode = Clean(dto.WarehouseCode),
            FromWarehouseCode = Clean(dto.FromWarehouseCode),
            ToWarehouseCode = Clean(dto.ToWarehouseCode),
            ToBinCode = Clean(dto.ToBinCode),
            OnlyPostOut = dto.OnlyPostOut,
            OnlyQc = dto.OnlyQc,
            Bitmap = Clean(dto.Bitmap),
            ColorId = dto.ColorId
        };
    }

    /// <summary>
    /// Updates the given row in place rather than creating one. Keys, audit fields and the
    /// production line and bin code fields keep whatever values the row already held.
    /// </summary>
    public static void ApplyDomain(WarehouseRuleLineDB db, WarehouseRuleLineDomain domain)
    {
        db.RuleId = domain.RuleId;
        db.Description = domain.Description;
        db.DocType = domain.DocType;
        db.CardCode = domain.CardCode;
        db.ProjectCode = domain.ProjectCode;
        db.WarehouseCode = domain.WarehouseCode;
        db.FromWarehouseCode = domain.FromWarehouseCode;
        db.ToWarehouseCode = domain.ToWarehouseCode;
        db.ToBinCode = domain.ToBinCode;
        // True is stored as 1 and false as 0. If the property is nullable, a null is also stored
        // as 1, because only an explicit false gives 0.
        db.OnlyPostOut = domain.OnlyPostOut != false ? 1 : 0;
        db.OnlyQc = domain.OnlyQc != false ? 1 : 0;
        db.Bitmap = domain.Bitmap;
        db.ColorId = domain.ColorId;
    }

    /// <summary>
    /// Unlike ApplyDomain, this copies ProductionLine and the three BinCode fields as well. The
    /// created and modified stamps are both set to the same now and currentUser.
    /// </summary>
    public static WarehouseRuleLineDB Copy(WarehouseRuleLineDB source, string code, string type, int lineId, int? sortId, string currentUser, DateTime now)
    {
        return new WarehouseRuleLineDB
        {
            Code = code,
            Type = type,
            LineId = lineId,
            SortId = sortId,
            RuleId = source.RuleId,
            Description = source.Description,
            DocType = source.DocType,
            CardCode = source.CardCode,
            ProjectCode = source.ProjectCode,
            WarehouseCode = source.WarehouseCode,
            FromWarehouseCode = source.FromWarehouseCode,
            ToWarehouseCode = source.ToWarehouseCode,
            ToBinCode = source.ToBinCode,
            OnlyPostOut = source.OnlyPostOut,
            OnlyQc = source.OnlyQc,
            ProductionLine = source.ProductionLine,
            BinCodeFilter = source.BinCodeFilter,
            BinCodeOrder = source.BinCodeOrder,
            BinCodeScript = source.BinCodeScript,
            Bitmap = source.Bitmap,
            ColorId = source.ColorId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };
    }

    /// <summary>
    /// Null, empty and whitespace-only input all become null, so blanks are stored as null rather
    /// than as "". For example, " W01 " becomes "W01".
    /// </summary>
    private static string Clean(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }
}
