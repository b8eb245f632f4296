/*
 * Gives an expression tree that builds an interruption DTO from a database row, for use inside
 * query projections. Almost every field is copied as it stands; only the two identifiers are
 * trimmed.
 */
using BeasBusiness.Models.Interruption;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Interruption;

// Expression<> Mapper para projeções LINQ (EF Core) diretamente no SQL
internal static class InterruptionMapper
{
	/// <summary>
	/// AplatzId is trimmed with no null guard. ReasonId is guarded, so a null reason maps to null
	/// rather than being trimmed. A field added to the DTO needs its own line here, or it keeps its
	/// default value.
	/// </summary>
	public static readonly Expression<Func<InterruptionDB, InterruptionDto>> FromDbToDto = db => new InterruptionDto
	{
		AplatzId = db.AplatzId.Trim(),
		IntNr = db.IntNr,
		ResourceType = db.ResourceType,
		DateFrom = db.DateFrom,
		DateTo = db.DateTo,
		StatusId = db.StatusId,
		ReasonId = db.ReasonId != null ? db.ReasonId.Trim() : null,
		ReasonInfo = db.ReasonInfo,
		DontStopTimeCounter = db.DontStopTimeCounter,
		PersonId = db.PersonId,
		PersonName = db.PersonName,
		PersonIdEnd = db.PersonIdEnd,
		PersonNameEnd = db.PersonNameEnd,
		BaseType = db.BaseType,
		BaseDocNum = db.BaseDocNum,
		BaseLine = db.BaseLine,
		BaseLine2 = db.BaseLine2,
		UDF1 = db.UDF1,
		UDF2 = db.UDF2,
		UDF3 = db.UDF3,
		UDF4 = db.UDF4,
		CreatedTimestamp = db.CreatedTimestamp,
		CreatedUser = db.CreatedUser,
		ModifiedTimestamp = db.ModifiedTimestamp,
		ModifiedUser = db.ModifiedUser
	};
}
