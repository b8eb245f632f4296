/*
 * Projects an API call row to its DTO as an expression tree that can be used inside queries.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Mappings.Analytics;

internal static class ApiCallMapper
{
	/// <summary>
	/// Null text columns become empty strings and are trimmed. Source is the exception: it falls
	/// back to BeasWeb. UserAgent is also an exception: it keeps its spacing.
	/// </summary>
	public static readonly Expression<Func<ApiCallDB, ApiCallDto>> FromDbToDto = db => new ApiCallDto
	{
		Id = db.Id,
		UserCode = (db.UserCode ?? "").Trim(),
		Method = (db.Method ?? "").Trim(),
		Path = (db.Path ?? "").Trim(),
		StatusCode = db.StatusCode,
		Duration = db.Duration,
		EntityName = (db.EntityName ?? "").Trim(),
		Operation = (db.Operation ?? "").Trim(),
		EntityKey = (db.EntityKey ?? "").Trim(),
		Source = ((db.Source ?? "BeasWeb")).Trim(),
		IpAddress = ((db.IpAddress ?? "")).Trim(),
		UserAgent = ((db.UserAgent ?? "")),
		Version = ((db.Version ?? "")).Trim(),
		CreatedAt = db.CreatedAt
	};
}
