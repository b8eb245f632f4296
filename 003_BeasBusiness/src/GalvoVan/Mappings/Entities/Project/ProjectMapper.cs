/*
 * Builds project DTOs from rows as an expression tree; Active is true only when the stored flag
 * equals "Y".
 */
using System.Linq.Expressions;
using BeasBusiness.Models.Project;

namespace BeasBusiness.Mappings.Entities.Project;

internal static class ProjectMapper {
    public static readonly Expression<Func<ProjectDB, ProjectDto>> FromDbToDto = db =>
        new ProjectDto {
            Code = db.Code,
            Name = db.Name,
            Active = db.Active == "Y",
        };
}
