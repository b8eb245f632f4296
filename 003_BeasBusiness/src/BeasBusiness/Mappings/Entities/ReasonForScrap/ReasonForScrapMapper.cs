using BeasBusiness.Models.ReasonForScrap;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.ReasonForScrap
{
    /// <summary>
    /// Statyczna klasa opakowujÄ…ca wyraĹĽenie LINQ
    /// </summary>
    internal static class ReasonForScrapMapper
    {
        /// <summary>
        /// WyraĹĽenie(odwzorowanie) mapujÄ…ce z bazy <see cref="ReasonForScrapDB"/> do DTO <see cref="ReasonForScrapDto"/>.<br/>
        /// Ze wzglÄ™du na niedoskonaĹ‚oĹ›Ä‡ EF Core i lambd nie moĹĽna wywoĹ‚ywaÄ‡ innych fragmentĂłw kodu z wnÄ™trza mapowania, np. <code>FromModelToDto<DTO>.
        /// </summary>
        public static readonly Expression<Func<ReasonForScrapDB, ReasonForScrapDto>> FromDbToDto = db => new()
        {
            ScrapId = db.ScrapId != null ? db.ScrapId.Trim() : string.Empty,
            Description = db.Description,
            Active = db.Active,
            LockDescription = db.LockDescription,
            CheckQuantity = db.CheckQuantity,
            FilterProductionType = db.FilterProductionType,
            FilterResourceId = db.FilterResourceId,
            FilterPersonId = db.FilterPersonId,
            BitmapName = db.BitmapName,
            Color = db.Color,
            UDF1 = db.UDF1,
            UDF2 = db.UDF2,
            UDF3 = db.UDF3,
            UDF4 = db.UDF4,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser,

        };
    }
}
