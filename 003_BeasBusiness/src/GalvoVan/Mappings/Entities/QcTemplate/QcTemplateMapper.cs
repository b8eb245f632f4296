/*
 * Turns a QC template row and its optional group row into a QcTemplateDto, kept as an expression
 * tree so a query can project with it or callers can compile it. A null group gives null group
 * bitmap and color and sets GroupExists to false.
 */
using System;
using System.Linq.Expressions;
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcTemplate;

namespace BeasBusiness.Mappings.Entities.QcTemplate;

internal static class QcTemplateMapper
{
    /// <summary>
    /// Relevant and PrintFlag become "J" only when the trimmed value is exactly "J"; anything else,
    /// including null or "j", becomes "N". Type falls back to "M" when null or blank, so " " gives
    /// "M". The three nullable release and error flags default to 0.
    /// </summary>
    public static readonly Expression<Func<QcTemplateDB, QcGroupDB, QcTemplateDto>> FromDbToDto =
        (db, grp) => new QcTemplateDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            GroupId = db.GroupId,
            GroupBitmap = grp != null ? grp.Bitmap : null,
            GroupColorId = grp != null ? grp.ColorId : null,
            GroupExists = grp != null,
            Relevant = db.Relevant != null && db.Relevant.Trim() == "J" ? "J" : "N",
            MeId = db.MeId != null ? db.MeId.Trim() : null,
            PrintFlag = db.PrintFlag != null && db.PrintFlag.Trim() == "J" ? "J" : "N",
            Type = db.Type == null || db.Type.Trim() == "" ? "M" : db.Type.Trim(),
            ToolId = db.ToolId != null ? db.ToolId.Trim() : null,
            TypeValue = db.TypeValue,
            RuleId = db.RuleId,
            OnlyAllPoReceipt = db.OnlyAllPoReceipt,
            OnlyAllMeasuredPosition = db.OnlyAllMeasuredPosition,
            AllwaysAfterError = db.AllwaysAfterError ?? 0,
            ManualRelease = db.ManualRelease ?? 0,
            CardCode = db.CardCode,
            ReleaseAutomatic = db.ReleaseAutomatic ?? 0,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            Script = db.Script,
            QCPickList = db.QCPickList,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };
}
