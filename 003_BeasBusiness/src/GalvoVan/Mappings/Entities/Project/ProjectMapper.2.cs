using System.Linq.Expressions;

using BeasBusiness.Mappings.Common;
using BeasBusiness.Models.Project;

namespace BeasBusiness.Mappings.Entities.Project;

/// <summary>
/// Expression tree for projecting <see cref="ProjectDB"/> onto the
/// REST <see cref="ProjectDto"/> shape. Intended to run inside
/// <c>.Select()</c> against an EF <c>IQueryable</c>. Decodes the
/// Y/N flag into a boolean.
/// </summary>
internal static class ProjectMapper {
    /// <summary>
    /// Active is true only for an exact "Y"; "N", null, lowercase "y" or a padded "Y " all read as
    /// false. Code and Name are not trimmed here, unlike the quality-control mappers.
    /// </summary>
    public static readonly Expression<Func<ProjectDB, ProjectDto>> FromDbToDto =
        db => new ProjectDto {
            Code = db.Code,
            Name = db.Name,
            Active = db.Active == "Y",
        };
}
