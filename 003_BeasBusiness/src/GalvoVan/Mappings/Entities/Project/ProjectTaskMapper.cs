/*
 * Holds a single expression tree that copies six ProjectTaskDB fields unchanged into a
 * ProjectTaskDto, without trimming or flag decoding.
 */
using System.Linq.Expressions;

using BeasBusiness.Mappings.Common;
using BeasBusiness.Models.Project;

namespace BeasBusiness.Mappings.Entities.Project;

internal static class ProjectTaskMapper {
    /// <summary>
    /// As an expression rather than a compiled delegate, a LINQ query provider can translate this
    /// projection.
    /// </summary>
    public static readonly Expression<Func<ProjectTaskDB, ProjectTaskDto>> FromDbToDto =
        db => new ProjectTaskDto {
            Prjuid = db.Prjuid,
            PrjCode = db.PrjCode,
            Task = db.Task,
            Description = db.Description,
            LinkWorkorder = db.LinkWorkorder,
            SortId = db.SortId,
        };
}
