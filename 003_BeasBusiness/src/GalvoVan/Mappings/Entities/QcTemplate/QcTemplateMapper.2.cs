/*
 * Builds a QcTemplateDto from a stored template row and an optional group row, as an expression
 * tree for use in a query projection. Text codes are trimmed of padding, and the group's bitmap
 * and color come through only when a group row is present.
 */
using BeasBusiness.Models.QcGroup;
using BeasBusiness.Models.QcTemplate;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.QcTemplate
{
    internal static class QcTemplateMapper
    {
        /// <summary>
        /// Being an expression rather than a delegate, a LINQ provider can translate it; running it
        /// in memory needs Compile(). Code is trimmed without a null check, while nullable strings
        /// are checked first, so a null Relevant stays null and " X " becomes "X". A null grp gives
        /// null GroupBitmap and GroupColorId.
        /// </summary>
        public static readonly Expression<Func<QcTemplateDB, QcGroupDB?, QcTemplateDto>> FromDbToDto = (db, grp) => new QcTemplateDto
        {
            Code = db.Code.Trim(),
            Description = db.Description,
            Bitmap = db.Bitmap,
            ColorId = db.ColorId,
            GroupId = db.GroupId,
            GroupBitmap = grp != null ? grp.Bitmap : null,
            GroupColorId = grp != null ? grp.ColorId : null,
            Relevant = db.Relevant == null ? null : db.Relevant.Trim(),
            MeId = db.MeId == null ? null : db.MeId.Trim(),
            PrintFlag = db.PrintFlag == null ? null : db.PrintFlag.Trim(),
            Type = db.Type == null ? null : db.Type.Trim(),
            ToolId = db.ToolId == null ? null : db.ToolId.Trim(),
            TypeValue = db.TypeValue,
            RuleId = db.RuleId,
            OnlyAllPoReceipt = db.OnlyAllPoReceipt,
            OnlyAllMeasuredPosition = db.OnlyAllMeasuredPosition,
            AllwaysAfterError = db.AllwaysAfterError,
            ManualRelease = db.ManualRelease,
            CardCode = db.CardCode,
            ReleaseAutomatic = db.ReleaseAutomatic,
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
}
