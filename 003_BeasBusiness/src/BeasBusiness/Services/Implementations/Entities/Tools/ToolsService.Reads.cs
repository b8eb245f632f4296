using System.Linq.Expressions;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;
using BeasBusiness.Services.Implementations.Entities.Resources.ResourceDocuments;
using BeasBusiness.Services.Repositories.System;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.Tools;

// Lecturas del recurso herramienta: el detalle completo con sus hijos.
public partial class ToolsService
{
    // Devuelve la herramienta con sus componentes y sus cambios de coste cargados.
    public async Task<ToolDto?> GetByKeyAsync(string code)
    {
        // The code must match exactly here, while CodeIsTakenAsync ignores case. When nothing is
        // found, null is returned and no child queries run.
        ToolDto? dto = await Get().FirstOrDefaultAsync(x => x.Code == code);
        if (dto == null) return null;

        // Children are loaded with dto.Code as read from the database, so their queries use the
        // stored key rather than the caller's spelling.
        await LoadChildrenAsync(dto);
        return dto;
    }

    // Documentos de la herramienta con la disponibilidad de sus adjuntos SAP, enunciado de
    // componentes y cambios de coste.
    private async Task LoadChildrenAsync(ToolDto dto)
    {
        // Documents are kept as one serialized text column. They are parsed into entries first
        // because the availability check works on the parsed list.
        dto.DocumentEntries = ResourceDocumentsCodec.Parse(dto.Documents);
        // Sets the availability of each entry's SAP attachment in place, so it must run after
        // Parse.
        await ResourceDocumentAvailability.ApplyAsync(dto.DocumentEntries, sapAttachments);
        // Components and cost changes are read with separate no-tracking queries, so later edits
        // to the returned lists never reach the context.
        dto.Components = await LoadComponentsAsync(dto.Code);
        dto.CostChanges = await LoadCostChangesAsync(dto.Code);
    }

    // Comprueba si el código ya existe, sin distinguir mayúsculas.
    private Task<bool> CodeIsTakenAsync(string code)
    {
        // Both sides are upper-cased, so "t1" and "T1" count as the same code whatever the column
        // collation is.
        string upperCode = code.ToUpperInvariant();
        // AsNoTracking because this is only an existence test.
        return beasContext.Tools.AsNoTracking().AnyAsync(x => x.Code.ToUpper() == upperCode);
    }

    // Enunciado de la herramienta: la BOM de componentes con los datos del componente resueltos.
    private async Task<List<ToolComponentDto>> LoadComponentsAsync(string code)
        => await beasContext.ToolComponents
            .AsNoTracking()
            .Where(c => c.ToolCode == code)
            .GroupJoin(beasContext.Tools,
                c => c.ComponentCode,
                t => t.Code,
                (c, tools) => new { c, tools })
            .SelectMany(x => x.tools.DefaultIfEmpty(), (x, t) => new ToolComponentDto
            {
                PositionId = x.c.PositionId,
                ComponentCode = x.c.ComponentCode.Trim(),
                Quantity = x.c.Quantity,
                Info = x.c.Info,
                ComponentDescription = t != null ? t.Description : null,
                ComponentDrawingNumber = t != null ? t.DrawingNumber : null,
                ComponentKind = t != null ? t.Kind : null,
                CreatedTimestamp = x.c.CreatedTimestamp,
                CreatedUser = x.c.CreatedUser,
                ModifiedTimestamp = x.c.ModifiedTimestamp,
                ModifiedUser = x.c.ModifiedUser
            })
            .OrderBy(c => c.PositionId)
            .ToListAsync();

    // Cambios de coste de la herramienta, del más antiguo al más reciente.
    private async Task<List<ToolCostChangeDto>> LoadCostChangesAsync(string code)
        => await beasContext.ToolCostChanges
            .AsNoTracking()
            .Where(c => c.ToolCode == code)
            .OrderBy(c => c.CreatedTimestamp)
            .ThenBy(c => c.Message)
            .Select(c => new ToolCostChangeDto
            {
                Message = c.Message.Trim(),
                Amount = c.Amount,
                Originator = c.Originator,
                CreatedTimestamp = c.CreatedTimestamp,
                CreatedUser = c.CreatedUser
            })
            .ToListAsync();
}
