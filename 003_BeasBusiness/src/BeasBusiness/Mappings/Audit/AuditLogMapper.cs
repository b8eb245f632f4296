/*
 * Projects an audit log row to its DTO as an expression tree that can be used inside queries.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Audit;

namespace BeasBusiness.Mappings.Audit;

internal static class AuditLogMapper
{
	/// <summary>
	/// OldValues, NewValues, ChangedProperties and Reason keep their nulls and spacing. Every other
	/// text field turns null into an empty string and is trimmed.
	/// </summary>
	public static readonly Expression<Func<AuditLogDB, AuditLogDto>> FromDbToDto = db => new AuditLogDto
	{
		Id = db.Id,
		SequenceNumber = db.SequenceNumber,
		EntityName = (db.EntityName ?? "").Trim(),
		EntityKey = (db.EntityKey ?? "").Trim(),
		Operation = (db.Operation ?? "").Trim(),
		OldValues = db.OldValues,
		NewValues = db.NewValues,
		ChangedProperties = db.ChangedProperties,
		UserCode = (db.UserCode ?? "").Trim(),
		UserName = (db.UserName ?? "").Trim(),
		TimestampUtc = db.TimestampUtc,
		Reason = db.Reason,
		PreviousHash = (db.PreviousHash ?? "").Trim(),
		Hash = (db.Hash ?? "").Trim(),
		Version = (db.Version ?? "").Trim()
	};
}
