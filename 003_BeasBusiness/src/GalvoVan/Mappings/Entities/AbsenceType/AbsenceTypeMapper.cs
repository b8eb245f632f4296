/*
 * Converts absence-type records between three shapes: a database row to a DTO, the DTO to a domain
 * object, and the domain object back to a row. Row to DTO is an expression tree, which a query
 * provider can translate, and a compiled delegate for objects already in memory. The row stores
 * flags as "J"/"N" text or 1/0 numbers, while the DTO and domain use booleans. All other fields
 * are copied as they are.
 */
using BeasBusiness.Models.AbsenceType;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.AbsenceType;

internal static class AbsenceTypeMapper
{
	/// <summary>
	/// Each flag becomes true only on an exact match. For example, AddSollStd " J " trims to "J"
	/// and gives true, but null or "N" gives false. AnwBeachtung 1 gives true, while 0, 2 or null
	/// gives false.
	/// </summary>
	public static readonly Expression<Func<AbsenceTypeDB, AbsenceTypeDto>> FromDbToDto =
		db => new AbsenceTypeDto
		{
			AbsenceReasonId = db.AbsenceReasonId.Trim(),
			Description = db.Description,
			PaidPercent = db.PaidPercent,
			SickPercent = db.SickPercent,
			VacationPercent = db.VacationPercent,
			TrainingPercent = db.TrainingPercent,
			HoursType = db.HoursType,
			Hours = db.Hours,
			PlanToActual = (db.AddSollStd != null && db.AddSollStd.Trim() == "J") ? true : false,
			ConsiderAttendance = (db.AnwBeachtung == 1) ? true : false,
			DayOff = (db.FreeOfWork == 1) ? true : false,
			Available = (db.IfAvailable == 1) ? true : false,
			Locked = (db.Locked == 1) ? true : false,
			WageType1 = db.WageType1,
			WageType1Pc = db.WageType1Pc,
			WageType2 = db.WageType2,
			WageType2Pc = db.WageType2Pc,
			Color = db.Color,
			BitmapId = db.BitmapId,
			UDF1 = db.UDF1,
			UDF2 = db.UDF2,
			UDF3 = db.UDF3,
			UDF4 = db.UDF4,

			CreatedTimestamp = db.CreatedTimestamp,
			CreatedUser = db.CreatedUser,
			ModifiedTimestamp = db.ModifiedTimestamp,
			ModifiedUser = db.ModifiedUser
		};
	/// <summary>
	/// This delegate is compiled once, when the type is initialised, and reused for mapping objects
	/// already in memory.
	/// </summary>
	public static readonly Func<AbsenceTypeDB, AbsenceTypeDto> CompiledFromDbToDto = FromDbToDto.Compile();

	/// <summary>
	/// The created and modified timestamps and users are not carried into the domain object.
	/// </summary>
	public static AbsenceTypeDomain FromDtoToDomain(AbsenceTypeDto dto) => new AbsenceTypeDomain
	{
		AbsenceReasonId = dto.AbsenceReasonId,
		Description = dto.Description,
		PaidPercent = dto.PaidPercent,
		SickPercent = dto.SickPercent,
		VacationPercent = dto.VacationPercent,
		TrainingPercent = dto.TrainingPercent,
		HoursType = dto.HoursType,
		Hours = dto.Hours,
		PlanToActual = dto.PlanToActual,
		ConsiderAttendance = dto.ConsiderAttendance,
		DayOff = dto.DayOff,
		Available = dto.Available,
		Locked = dto.Locked,
		WageType1 = dto.WageType1,
		WageType1Pc = dto.WageType1Pc,
		WageType2 = dto.WageType2,
		WageType2Pc = dto.WageType2Pc,
		Color = dto.Color,
		BitmapId = dto.BitmapId,
		UDF1 = dto.UDF1,
		UDF2 = dto.UDF2,
		UDF3 = dto.UDF3,
		UDF4 = dto.UDF4
	};

	/// <summary>
	/// Flags are written back as "J"/"N" or 1/0, so a row read with AnwBeachtung 2 maps to false
	/// and is saved as 0. The created and modified fields are not assigned here.
	/// </summary>
	public static AbsenceTypeDB FromDomainToDb(AbsenceTypeDomain domain) => new AbsenceTypeDB
	{
		AbsenceReasonId = domain.AbsenceReasonId,
		Description = domain.Description,
		PaidPercent = domain.PaidPercent,
		SickPercent = domain.SickPercent,
		VacationPercent = domain.VacationPercent,
		TrainingPercent = domain.TrainingPercent,
		HoursType = domain.HoursType,
		Hours = domain.Hours,
		AddSollStd = domain.PlanToActual ? "J" : "N",
		AnwBeachtung = (short?)(domain.ConsiderAttendance == true ? 1 : 0),
		FreeOfWork = (short?)(domain.DayOff == true ? 1 : 0),
		IfAvailable = (domain.Available == true ? 1 : 0),
		Locked = (domain.Locked == true ? 1 : 0),
		WageType1 = domain.WageType1,
		WageType1Pc = domain.WageType1Pc,
		WageType2 = domain.WageType2,
		WageType2Pc = domain.WageType2Pc,
		Color = domain.Color,
		BitmapId = domain.BitmapId,
		UDF1 = domain.UDF1,
		UDF2 = domain.UDF2,
		UDF3 = domain.UDF3,
		UDF4 = domain.UDF4
	};
}
