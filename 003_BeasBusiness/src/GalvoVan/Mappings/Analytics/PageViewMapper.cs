/*
 * Projects page-view database rows into DTOs, trimming each string field and turning null into
 * empty.
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Analytics;

namespace BeasBusiness.Mappings.Analytics;

internal static class PageViewMapper
{
    /// <summary>
    /// An expression tree, so a LINQ query provider can translate it; call Compile to run it on
    /// objects.
    /// </summary>
    public static readonly Expression<Func<PageViewDB, PageViewDto>> FromDbToDto = db => new PageViewDto
    {
        Id = db.Id,
        UserCode = (db.UserCode ?? "").Trim(),
        PagePath = (db.PagePath ?? "").Trim(),
        PageTitle = (db.PageTitle ?? "").Trim(),
        Duration = db.Duration,
        Version = (db.Version ?? "").Trim(),
        VisitId = (db.VisitId ?? "").Trim(),
        Route = (db.Route ?? "").Trim(),
        CreatedAt = db.CreatedAt
    };
}
