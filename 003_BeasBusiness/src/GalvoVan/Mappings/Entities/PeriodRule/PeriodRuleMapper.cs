/*
 * Converts period rule records between three shapes: the database row, a transfer object and a
 * domain object. Rows become transfer objects through an expression tree, which a LINQ query
 * provider can translate into a projection, and through a compiled delegate of that same tree for
 * objects already in memory. Transfer objects become domain objects, and domain objects become
 * rows, through plain field-by-field methods. On the way in, the identifier and six time-window
 * strings are trimmed and four numeric flags become booleans; on the way out, those booleans are
 * written back as 1 or 0. The created and modified timestamps and users travel only from row to
 * transfer object.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.PeriodRule;

namespace BeasBusiness.Mappings.Entities.PeriodRule
{
    /// <summary>
    /// A full round trip from row to transfer object to domain object and back to row is not
    /// lossless. Trimmed strings stay trimmed, and any flag value other than 1, such as 2 or null,
    /// comes back as 0. The audit fields read from the row are not carried into the new row, so
    /// whatever writes that row must set them separately.
    /// </summary>
    internal static class PeriodRuleMapper
    {
        /// <summary>
        /// This is kept as an expression rather than a delegate so it can be passed to a queryable
        /// Select and run as part of the query. The string fields use "== null ? null : Trim()"
        /// because the null-conditional operator cannot appear inside an expression tree. StdRglId
        /// is trimmed with no null check, so the compiled form needs a non-null identifier and
        /// would throw on a row without one. Each flag comparison turns 1 into true and everything
        /// else into false, null included. For example, Sperren 1 gives true, 0 gives false, and
        /// null also gives false. A Zuschl1Von of "A1  " becomes "A1", and a null one stays null.
        /// </summary>
        public static readonly Expression<Func<PeriodRuleDB, PeriodRuleDto>> FromDbToDto = (db) => new PeriodRuleDto
        {
            StdRglId = db.StdRglId.Trim(),
            Bez = db.Bez,
            Color = db.Color,
            BitmapId = db.BitmapId,
            BegVorKernzt = db.BegVorKernzt,
            BegWaehKernzt = db.BegWaehKernzt,
            BegNachRundung = db.BegNachRundung,
            EndWaehKernzt = db.EndWaehKernzt,
            EndNachKernzt = db.EndNachKernzt,
            EndNachGltzt = db.EndNachGltzt,
            TolztBeg = db.TolztBeg,
            TolztEnde = db.TolztEnde,
            Urlstd = db.Urlstd,
            Sperren = db.Sperren == 1,
            PauseStmp = db.PauseStmp == 1,
            HolidayWorkDay = db.HolidayWorkDay == 1,
            Locked = db.Locked == 1,
            GleitzeitGrenze = db.GleitzeitGrenze,
            GleitzeitGrenze2 = db.GleitzeitGrenze2,
            GleitzeitGrenzePc = db.GleitzeitGrenzePc,
            GleitzeitGrenze2Pc = db.GleitzeitGrenze2Pc,
            GleitzeitGrenzeWagetype = db.GleitzeitGrenzeWagetype,
            GleitzeitGrenze2Wagetype = db.GleitzeitGrenze2Wagetype,
            OverloudWagetype = db.OverloudWagetype,
            OverloudPc = db.OverloudPc,
            Uberstd1Ab = db.Uberstd1Ab,
            Uberstd1Zuschlag = db.Uberstd1Zuschlag,
            Uberstd1Wagetype = db.Uberstd1Wagetype,
            Uberstd2Ab = db.Uberstd2Ab,
            Uberstd2Zuschlag = db.Uberstd2Zuschlag,
            Uberstd2Wagetype = db.Uberstd2Wagetype,
            Uberstd3Ab = db.Uberstd3Ab,
            Uberstd3Zuschlag = db.Uberstd3Zuschlag,
            Uberstd3Wagetype = db.Uberstd3Wagetype,
            SaUberstd1Ab = db.SaUberstd1Ab,
            SaUberstd1Zuschlag = db.SaUberstd1Zuschlag,
            SaUberstd1Wagetype = db.SaUberstd1Wagetype,
            SaUberstd2Ab = db.SaUberstd2Ab,
            SaUberstd2Zuschlag = db.SaUberstd2Zuschlag,
            SaUberstd2Wagetype = db.SaUberstd2Wagetype,
            SaUberstd3Ab = db.SaUberstd3Ab,
            SaUberstd3Zuschlag = db.SaUberstd3Zuschlag,
            SaUberstd3Wagetype = db.SaUberstd3Wagetype,
            SoUberstd1Ab = db.SoUberstd1Ab,
            SoUberstd1Zuschlag = db.SoUberstd1Zuschlag,
            SoUberstd1Wagetype = db.SoUberstd1Wagetype,
            SoUberstd2Ab = db.SoUberstd2Ab,
            SoUberstd2Zuschlag = db.SoUberstd2Zuschlag,
            SoUberstd2Wagetype = db.SoUberstd2Wagetype,
            SoUberstd3Ab = db.SoUberstd3Ab,
            SoUberstd3Zuschlag = db.SoUberstd3Zuschlag,
            SoUberstd3Wagetype = db.SoUberstd3Wagetype,
            WeekUber1Ab = db.WeekUber1Ab,
            WeekUber1Zuschlag = db.WeekUber1Zuschlag,
            WeekUber1Wagetype = db.WeekUber1Wagetype,
            WeekUber2Ab = db.WeekUber2Ab,
            WeekUber2Zuschlag = db.WeekUber2Zuschlag,
            WeekUber2Wagetype = db.WeekUber2Wagetype,
            WeekUber3Ab = db.WeekUber3Ab,
            WeekUber3Zuschlag = db.WeekUber3Zuschlag,
            WeekUber3Wagetype = db.WeekUber3Wagetype,
            Zuschl1Von = db.Zuschl1Von == null ? null : db.Zuschl1Von.Trim(),
            Zuschl1Bis = db.Zuschl1Bis == null ? null : db.Zuschl1Bis.Trim(),
            Zuschl1bVon = db.Zuschl1bVon == null ? null : db.Zuschl1bVon.Trim(),
            Zuschl1bBis = db.Zuschl1bBis == null ? null : db.Zuschl1bBis.Trim(),
            Zuschl2Von = db.Zuschl2Von == null ? null : db.Zuschl2Von.Trim(),
            Zuschl2Bis = db.Zuschl2Bis == null ? null : db.Zuschl2Bis.Trim(),
            Zuschl1Pz = db.Zuschl1Pz,
            Zuschl1Wagetype = db.Zuschl1Wagetype,
            Zuschl1bPz = db.Zuschl1bPz,
            Zuschl1bWagetype = db.Zuschl1bWagetype,
            Zuschl2Pz = db.Zuschl2Pz,
            Zuschl2Wagetype = db.Zuschl2Wagetype,
            CreatedTimestamp = db.CreatedTimestamp,
            CreatedUser = db.CreatedUser,
            ModifiedTimestamp = db.ModifiedTimestamp,
            ModifiedUser = db.ModifiedUser
        };

        /// <summary>
        /// Every value is copied unchanged, because the transfer object already holds trimmed
        /// strings and boolean flags. The conversion is therefore only as clean as the object
        /// passed in. A transfer object built some other way than through FromDbToDto keeps any
        /// padding or other values it carries. The four audit fields are not copied, so the domain
        /// object gets none of the created or modified data from the row. A null dto makes the
        /// initializer throw a NullReferenceException on its first member access.
        /// </summary>
        public static PeriodRuleDomain FromDtoToDomain(PeriodRuleDto dto) => new()
        {
            StdRglId = dto.StdRglId,
            Bez = dto.Bez,
            Color = dto.Color,
            BitmapId = dto.BitmapId,
            BegVorKernzt = dto.BegVorKernzt,
            BegWaehKernzt = dto.BegWaehKernzt,
            BegNachRundung = dto.BegNachRundung,
            EndWaehKernzt = dto.EndWaehKernzt,
            EndNachKernzt = dto.EndNachKernzt,
            EndNachGltzt = dto.EndNachGltzt,
            TolztBeg = dto.TolztBeg,
            TolztEnde = dto.TolztEnde,
            Urlstd = dto.Urlstd,
            Sperren = dto.Sperren,
            PauseStmp = dto.PauseStmp,
            HolidayWorkDay = dto.HolidayWorkDay,
            Locked = dto.Locked,
            GleitzeitGrenze = dto.GleitzeitGrenze,
            GleitzeitGrenze2 = dto.GleitzeitGrenze2,
            GleitzeitGrenzePc = dto.GleitzeitGrenzePc,
            GleitzeitGrenze2Pc = dto.GleitzeitGrenze2Pc,
            GleitzeitGrenzeWagetype = dto.GleitzeitGrenzeWagetype,
            GleitzeitGrenze2Wagetype = dto.GleitzeitGrenze2Wagetype,
            OverloudWagetype = dto.OverloudWagetype,
            OverloudPc = dto.OverloudPc,
            Uberstd1Ab = dto.Uberstd1Ab,
            Uberstd1Zuschlag = dto.Uberstd1Zuschlag,
            Uberstd1Wagetype = dto.Uberstd1Wagetype,
            Uberstd2Ab = dto.Uberstd2Ab,
            Uberstd2Zuschlag = dto.Uberstd2Zuschlag,
            Uberstd2Wagetype = dto.Uberstd2Wagetype,
            Uberstd3Ab = dto.Uberstd3Ab,
            Uberstd3Zuschlag = dto.Uberstd3Zuschlag,
            Uberstd3Wagetype = dto.Uberstd3Wagetype,
            SaUberstd1Ab = dto.SaUberstd1Ab,
            SaUberstd1Zuschlag = dto.SaUberstd1Zuschlag,
            SaUberstd1Wagetype = dto.SaUberstd1Wagetype,
            SaUberstd2Ab = dto.SaUberstd2Ab,
            SaUberstd2Zuschlag = dto.SaUberstd2Zuschlag,
            SaUberstd2Wagetype = dto.SaUberstd2Wagetype,
            SaUberstd3Ab = dto.SaUberstd3Ab,
            SaUberstd3Zuschlag = dto.SaUberstd3Zuschlag,
            SaUberstd3Wagetype = dto.SaUberstd3Wagetype,
            SoUberstd1Ab = dto.SoUberstd1Ab,
            SoUberstd1Zuschlag = dto.SoUberstd1Zuschlag,
            SoUberstd1Wagetype = dto.SoUberstd1Wagetype,
            SoUberstd2Ab = dto.SoUberstd2Ab,
            SoUberstd2Zuschlag = dto.SoUberstd2Zuschlag,
            SoUberstd2Wagetype = dto.SoUberstd2Wagetype,
            SoUberstd3Ab = dto.SoUberstd3Ab,
            SoUberstd3Zuschlag = dto.SoUberstd3Zuschlag,
            SoUberstd3Wagetype = dto.SoUberstd3Wagetype,
            WeekUber1Ab = dto.WeekUber1Ab,
            WeekUber1Zuschlag = dto.WeekUber1Zuschlag,
            WeekUber1Wagetype = dto.WeekUber1Wagetype,
            WeekUber2Ab = dto.WeekUber2Ab,
            WeekUber2Zuschlag = dto.WeekUber2Zuschlag,
            WeekUber2Wagetype = dto.WeekUber2Wagetype,
            WeekUber3Ab = dto.WeekUber3Ab,
            WeekUber3Zuschlag = dto.WeekUber3Zuschlag,
            WeekUber3Wagetype = dto.WeekUber3Wagetype,
            Zuschl1Von = dto.Zuschl1Von,
            Zuschl1Bis = dto.Zuschl1Bis,
            Zuschl1bVon = dto.Zuschl1bVon,
            Zuschl1bBis = dto.Zuschl1bBis,
            Zuschl2Von = dto.Zuschl2Von,
            Zuschl2Bis = dto.Zuschl2Bis,
            Zuschl1Pz = dto.Zuschl1Pz,
            Zuschl1Wagetype = dto.Zuschl1Wagetype,
            Zuschl1bPz = dto.Zuschl1bPz,
            Zuschl1bWagetype = dto.Zuschl1bWagetype,
            Zuschl2Pz = dto.Zuschl2Pz,
            Zuschl2Wagetype = dto.Zuschl2Wagetype
        };

        /// <summary>
        /// Only the four flags are converted here; every other member is copied as it stands.
        /// Sperren and PauseStmp are cast to short? while HolidayWorkDay and Locked are assigned as
        /// plain numbers, so the row properties differ in type, and any change to a flag has to
        /// keep its own cast. After this step none of the four flags is ever null. For example, a
        /// row read with PauseStmp null becomes false and is written back as 0. The created and
        /// modified members are left unset here, so they hold whatever the new row starts with
        /// until the caller fills them in.
        /// </summary>
        public static PeriodRuleDB FromDomainToDb(PeriodRuleDomain domain) => new()
        {
            StdRglId = domain.StdRglId,
            Bez = domain.Bez,
            Color = domain.Color,
            BitmapId = domain.BitmapId,
            BegVorKernzt = domain.BegVorKernzt,
            BegWaehKernzt = domain.BegWaehKernzt,
            BegNachRundung = domain.BegNachRundung,
            EndWaehKernzt = domain.EndWaehKernzt,
            EndNachKernzt = domain.EndNachKernzt,
            EndNachGltzt = domain.EndNachGltzt,
            TolztBeg = domain.TolztBeg,
            TolztEnde = domain.TolztEnde,
            Urlstd = domain.Urlstd,
            Sperren = (short?)(domain.Sperren ? 1 : 0),
            PauseStmp = (short?)(domain.PauseStmp ? 1 : 0),
            HolidayWorkDay = domain.HolidayWorkDay ? 1 : 0,
            Locked = domain.Locked ? 1 : 0,
            GleitzeitGrenze = domain.GleitzeitGrenze,
            GleitzeitGrenze2 = domain.GleitzeitGrenze2,
            GleitzeitGrenzePc = domain.GleitzeitGrenzePc,
            GleitzeitGrenze2Pc = domain.GleitzeitGrenze2Pc,
            GleitzeitGrenzeWagetype = domain.GleitzeitGrenzeWagetype,
            GleitzeitGrenze2Wagetype = domain.GleitzeitGrenze2Wagetype,
            OverloudWagetype = domain.OverloudWagetype,
            OverloudPc = domain.OverloudPc,
            Uberstd1Ab = domain.Uberstd1Ab,
            Uberstd1Zuschlag = domain.Uberstd1Zuschlag,
            Uberstd1Wagetype = domain.Uberstd1Wagetype,
            Uberstd2Ab = domain.Uberstd2Ab,
            Uberstd2Zuschlag = domain.Uberstd2Zuschlag,
            Uberstd2Wagetype = domain.Uberstd2Wagetype,
            Uberstd3Ab = domain.Uberstd3Ab,
            Uberstd3Zuschlag = domain.Uberstd3Zuschlag,
            Uberstd3Wagetype = domain.Uberstd3Wagetype,
            SaUberstd1Ab = domain.SaUberstd1Ab,
            SaUberstd1Zuschlag = domain.SaUberstd1Zuschlag,
            SaUberstd1Wagetype = domain.SaUberstd1Wagetype,
            SaUberstd2Ab = domain.SaUberstd2Ab,
            SaUberstd2Zuschlag = domain.SaUberstd2Zuschlag,
            SaUberstd2Wagetype = domain.SaUberstd2Wagetype,
            SaUberstd3Ab = domain.SaUberstd3Ab,
            SaUberstd3Zuschlag = domain.SaUberstd3Zuschlag,
            SaUberstd3Wagetype = domain.SaUberstd3Wagetype,
            SoUberstd1Ab = domain.SoUberstd1Ab,
            SoUberstd1Zuschlag = domain.SoUberstd1Zuschlag,
            SoUberstd1Wagetype = domain.SoUberstd1Wagetype,
            SoUberstd2Ab = domain.SoUberstd2Ab,
            SoUberstd2Zuschlag = domain.SoUberstd2Zuschlag,
            SoUberstd2Wagetype = domain.SoUberstd2Wagetype,
            SoUberstd3Ab = domain.SoUberstd3Ab,
            SoUberstd3Zuschlag = domain.SoUberstd3Zuschlag,
            SoUberstd3Wagetype = domain.SoUberstd3Wagetype,
            WeekUber1Ab = domain.WeekUber1Ab,
            WeekUber1Zuschlag = domain.WeekUber1Zuschlag,
            WeekUber1Wagetype = domain.WeekUber1Wagetype,
            WeekUber2Ab = domain.WeekUber2Ab,
            WeekUber2Zuschlag = domain.WeekUber2Zuschlag,
            WeekUber2Wagetype = domain.WeekUber2Wagetype,
            WeekUber3Ab = domain.WeekUber3Ab,
            WeekUber3Zuschlag = domain.WeekUber3Zuschlag,
            WeekUber3Wagetype = domain.WeekUber3Wagetype,
            Zuschl1Von = domain.Zuschl1Von,
            Zuschl1Bis = domain.Zuschl1Bis,
            Zuschl1bVon = domain.Zuschl1bVon,
            Zuschl1bBis = domain.Zuschl1bBis,
            Zuschl2Von = domain.Zuschl2Von,
            Zuschl2Bis = domain.Zuschl2Bis,
            Zuschl1Pz = domain.Zuschl1Pz,
            Zuschl1Wagetype = domain.Zuschl1Wagetype,
            Zuschl1bPz = domain.Zuschl1bPz,
            Zuschl1bWagetype = domain.Zuschl1bWagetype,
            Zuschl2Pz = domain.Zuschl2Pz,
            Zuschl2Wagetype = domain.Zuschl2Wagetype
        };

        /// <summary>
        /// The delegate is compiled once, when the class is first initialized, and then reused.
        /// This avoids the cost of calling Compile on every mapping. It uses the same tree as
        /// FromDbToDto, so any edit to that expression changes both the query projection and this
        /// in-memory conversion. It should be used for rows that are already loaded, for example
        /// mapping a list in memory. FromDbToDto should be used instead when the projection has to
        /// run inside the database query.
        /// </summary>
        public static readonly Func<PeriodRuleDB, PeriodRuleDto> CompiledFromDbToDto = FromDbToDto.Compile();
    }
}
