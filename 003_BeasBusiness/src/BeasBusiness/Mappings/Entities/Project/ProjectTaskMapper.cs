/*
 * Defines a projection from a project task row to its DTO as an expression tree, copying six
 * fields one-for-one with no trimming or null defaults.
 */
using BeasBusiness.Models.Project;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.Project
{
    internal static class ProjectTaskMapper
    {
        public static readonly Expression<Func<ProjectTaskDB, ProjectTaskDto>> FromDbToDto =
            db => new ProjectTaskDto
            {
                Prjuid = db.Prjuid,
                PrjCode = db.PrjCode,
                Task = db.Task,
                Description = db.Description,
                LinkWorkorder = db.LinkWorkorder,
                SortId = db.SortId
            };
    }
}
