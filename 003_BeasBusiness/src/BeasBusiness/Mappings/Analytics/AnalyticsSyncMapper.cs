/*
 * Projects a sync row to its DTO as an expression tree; a null Status becomes an empty string, and
 * any other Status is trimmed.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Mappings.Analytics;

internal static class AnalyticsSyncMapper
{
	public static readonly Expression<Func<AnalyticsSyncDB, AnalyticsSyncDto>> FromDbToDto = db => new AnalyticsSyncDto
	{
		Id = db.Id,
		SyncedAt = db.SyncedAt,
		Status = (db.Status ?? "").Trim(),
		RecordsSynced = db.RecordsSynced,
		ErrorMessage = db.ErrorMessage
	};
}
