/*
 * Projects a daily analytics row to its DTO as an expression tree, copying the totals unchanged.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Mappings.Analytics;

internal static class DailyAnalyticsMapper
{
	/// <summary>
	/// Synced is true only for a trimmed "Y". A null value falls back to "N", so null, "N" and
	/// lowercase "y" all give false.
	/// </summary>
	public static readonly Expression<Func<DailyAnalyticsDB, DailyAnalyticsDto>> FromDbToDto = db => new DailyAnalyticsDto
	{
		Id = db.Id,
		Date = db.Date,
		UniqueUsers = db.UniqueUsers,
		TotalLogins = db.TotalLogins,
		TotalPageViews = db.TotalPageViews,
		TotalApiCalls = db.TotalApiCalls,
		TotalCreates = db.TotalCreates,
		TotalUpdates = db.TotalUpdates,
		TotalDeletes = db.TotalDeletes,
		AvgSessionDurationMinutes = db.AvgSessionDurationMinutes,
		Synced = ((db.Synced ?? "N")).Trim() == "Y"
	};
}
