/*
 * Creates, updates and deletes tool records, each with its component lines and cost-change
 * entries, and lists where other master data refers to a tool. Create and update share one path:
 * fill defaults, map the incoming DTO to a domain object, validate it, check referenced codes
 * against their tables, then write the header and child rows through one tracked context. Each
 * successful create or update ends by reloading the tool through GetByKeyAsync, so callers receive
 * the same shape as a read. Delete refuses a tool that any routing, quality, maintenance, time or
 * parent-tool row still uses, then removes its children and downtimes together with the header.
 */
using System.Data.Common;
using BeasBusiness.Data;
using BeasBusiness.Mappings.Entities.Resource;
using BeasBusiness.Mappings.Entities.Tool;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.System;
using BeasBusiness.Models.Tool;
using BeasBusiness.Models.Tool.ToolComponent;
using BeasBusiness.Models.Tool.ToolCostChange;
using BeasBusiness.Models.Resource.ResourceDowntime;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace BeasBusiness.Services.Implementations.Entities.Tools;

// El recurso herramienta: cabecera, enunciado de componentes y cambios de coste, en un único alta o
// modificación, más las consultas de uso por el que está referida desde los otros datos maestros.
public partial class ToolsService : IToolsRepository
{
    /// <summary>
    /// No-tracking query projected through the mapper; GetByKeyAsync filters it by code, and
    /// callers can add their own filters before it runs.
    /// </summary>
    public IQueryable<global::BeasBusiness.Models.Tool.ToolDto> Get() => beasContext.Tools.AsNoTracking().Select(global::BeasBusiness.Mappings.Entities.Tool.ToolMapper.FromDbToDto);
    /// <summary>
    /// Selects the tool's own downtime rows in DeleteAsync, so downtimes of other resource types
    /// with the same code are left alone.
    /// </summary>
    private const string DowntimeResourceType = "tool";

    // Tipo de objeto base de los objetos de mantenimiento que apuntan a una herramienta.
    private const string MaintenanceBaseObjectType = "tool";

    /// <summary>
    /// One context for all reads and writes: Add, RemoveRange and property changes made by the
    /// helpers are only tracked, and they reach the database at the next SaveChangesAsync.
    /// </summary>
    private readonly BeasDbContext beasContext;
    /// <summary>
    /// Used only when loading documents, to mark which attachments are available.
    /// </summary>
    private readonly ISapAttachmentsRepository sapAttachments;

    public ToolsService(BeasDbContext beasContext, ISapAttachmentsRepository sapAttachments)
    {
        this.beasContext = beasContext;
        this.sapAttachments = sapAttachments;
    }

    // ================================================================
    // CREAR
    // ================================================================

    // Alta de la herramienta con cabecera, enunciado de componentes y cambios de coste. Los campos
    // sin informar toman sus valores por defecto; los elementos de coste, de la configuración, y el
    // almacén, del artículo. No debe existir ninguna herramienta con el mismo código.
    public async Task<ToolDto> CreateAsync(ToolDto dto, string currentUser)
    {
        // A blank type becomes "W" before defaults and mapping run. UpdateAsync reads a blank
        // stored type the same way, so both paths agree.
        dto.ToolTypeId = string.IsNullOrWhiteSpace(dto.ToolTypeId) ? "W" : dto.ToolTypeId.Trim();
        // Defaults are applied before the domain object is built, so Validate sees the filled
        // values rather than the nulls sent by the caller.
        await ApplyCreateDefaultsAsync(dto);

        ToolDomain domain = ToolMapper.FromDtoToDomain(dto);
        domain.Validate();
        domain.Normalize();
        // The trimmed code keys the header, every child row and the final reload. CodeIsTakenAsync
        // compares in upper case, so "abc" is rejected when "ABC" already exists.
        string trimmedCode = dto.Code.Trim();

        if (await CodeIsTakenAsync(trimmedCode))
            throw new AlreadyExistsException("TOOL", trimmedCode);

        // The new tool is not saved yet, so a component line that names the tool's own code fails
        // here with EntityNotFoundException.
        await ValidateComponentsExistAsync(dto.Components);
        // With no stored row, every non-empty reference counts as changed and is checked.
        await ValidateReferencesAsync(dto, null);

        // Documentos: se guardan serializados si vienen informados.
        if (dto.DocumentEntries != null)
            dto.Documents = ResourceDocumentsCodec.Serialize(dto.DocumentEntries);

        // One timestamp is shared by the header, the components and the cost changes, so all rows
        // of one create carry identical created and modified values.
        DateTime now = DateTime.Now;

        // Only the key, the type and the audit fields are set here; ApplyDtoToDb fills the rest
        // from the DTO and the domain object.
        ToolDB toolDB = new()
        {
            Code = trimmedCode,
            ToolTypeId = dto.ToolTypeId,
            CreatedTimestamp = now,
            CreatedUser = currentUser,
            ModifiedTimestamp = now,
            ModifiedUser = currentUser
        };

        ToolMapper.ApplyDtoToDb(dto, domain, toolDB);
        // Add only tracks the row; nothing is written until SaveChangesAsync below.
        beasContext.Tools.Add(toolDB);

        // An empty existing set makes every incoming line an insert; a null component list inserts
        // nothing.
        SaveComponents(trimmedCode, dto.Components, Array.Empty<ToolComponentDB>(),
            currentUser, now);
        // With no existing entries there can be no case-only duplicates, so the intermediate save
        // inside SaveCostChangesAsync never runs on create and everything is written by the single
        // save that follows.
        await SaveCostChangesAsync(trimmedCode, dto.CostChanges,
            Array.Empty<ToolCostChangeDB>(), currentUser, now);

        await beasContext.SaveChangesAsync();

        // The reload returns parsed documents and component descriptions joined from the tool
        // table. The row was just saved, so the null-forgiving operator holds.
        return (await GetByKeyAsync(trimmedCode))!;
    }

    // ================================================================
    // MODIFICAR
    // ================================================================

    // Modificación de la herramienta: cabecera, enunciado de componentes y cambios de coste. El tipo
    // no puede cambiarse; los componentes y los cambios de coste solo se sustituyen si vienen informados.
    public async Task<ToolDto> UpdateAsync(string code, ToolDto dto, string currentUser)
    {
        // The route code is compared with the trimmed body code, ignoring case: route "abc" with
        // body " ABC " passes. The lookup below still uses the route value.
        if (!string.Equals(code, dto.Code?.Trim(), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The tool code in the route and in the body must match.");

        // Loaded with tracking, so the property changes made by ApplyDtoToDb and the audit fields
        // are saved without an explicit Update call.
        ToolDB? dbEntity = await beasContext.Tools.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity == null)
            throw new EntityNotFoundException("TOOL", code);

        // A blank stored type is read as "W", the same default CreateAsync applies.
        string storedToolTypeId = string.IsNullOrWhiteSpace(dbEntity.ToolTypeId)
            ? "W"
            : dbEntity.ToolTypeId.Trim();

        // A blank incoming type is accepted and replaced by the stored one; " W " matches a stored
        // "W" after trimming, while any other non-empty value throws.
        if (!string.IsNullOrWhiteSpace(dto.ToolTypeId) && dto.ToolTypeId.Trim() != storedToolTypeId)
            throw new ArgumentException("The type of a tool cannot be changed after it was created.");

        // From here on the DTO always carries the stored type, so mapping cannot overwrite it.
        dto.ToolTypeId = storedToolTypeId;

        // Si cambia el artículo, una bodega vacía se toma del nuevo artículo como en el alta.
        if (!string.Equals(dto.ItemCode?.Trim(), dbEntity.ItemCode?.Trim(), StringComparison.OrdinalIgnoreCase))
            await ApplyDefaultWarehouseAsync(dto);

        // The domain object is built only after the type and the warehouse are settled, so
        // validation and normalisation see the final values.
        ToolDomain domain = ToolMapper.FromDtoToDomain(dto);
        domain.Validate();
        domain.Normalize();
        // A null or empty component list passes without a query.
        await ValidateComponentsExistAsync(dto.Components);
        // Passing the stored row means only references whose trimmed value differs from the
        // database are looked up again.
        await ValidateReferencesAsync(dto, dbEntity);

        // Documentos: si no vienen informados se conservan los almacenados.
        dto.Documents = dto.DocumentEntries != null
            ? ResourceDocumentsCodec.Serialize(dto.DocumentEntries)
            : dbEntity.Documents;

        // A transaction is opened only on a relational provider with no ambient transaction.
        // SaveCostChangesAsync may save once before the final save, and this makes both saves
        // commit together or not at all. Otherwise the value is null and the caller's transaction,
        // if any, governs.
        IDbContextTransaction? transaction = beasContext.Database.IsRelational() &&
                                             beasContext.Database.CurrentTransaction == null
            ? await beasContext.Database.BeginTransactionAsync()
            : null;

        // If anything throws before CommitAsync, the finally block disposes an uncommitted
        // transaction, which rolls back the intermediate save as well.
        try
        {
            DateTime now = DateTime.Now;

            // The tracked row is changed in place; the audit fields are set after mapping so the
            // mapper cannot overwrite them.
            ToolMapper.ApplyDtoToDb(dto, domain, dbEntity);
            dbEntity.ModifiedTimestamp = now;
            dbEntity.ModifiedUser = currentUser;

            // A null list leaves the stored lines untouched, while an empty list removes every
            // line, because no position is kept.
            if (dto.Components != null)
            {
                // Loaded with tracking so SaveComponents can remove or change these rows directly.
                List<ToolComponentDB> existingComponents = await beasContext.ToolComponents
                    .Where(c => c.ToolCode == code)
                    .ToListAsync();

                SaveComponents(code, dto.Components, existingComponents, currentUser, now);
            }

            // Same rule as components: null keeps the stored entries, and an empty list removes
            // them all.
            if (dto.CostChanges != null)
            {
                List<ToolCostChangeDB> existingCostChanges = await beasContext.ToolCostChanges
                    .Where(c => c.ToolCode == code)
                    .ToListAsync();

                // This call may save already, inside the transaction opened above, when a message
                // changes only in case.
                await SaveCostChangesAsync(code, dto.CostChanges, existingCostChanges, currentUser, now);
            }

            await beasContext.SaveChangesAsync();
            // Committed only after the final save succeeds.
            if (transaction != null) await transaction.CommitAsync();

            // The reload runs before the finally block disposes the transaction.
            return (await GetByKeyAsync(code))!;
        }
        finally
        {
            // Disposal without a prior commit rolls back; after a commit it only releases the
            // transaction.
            if (transaction != null) await transaction.DisposeAsync();
        }
    }

    // ================================================================
    // ELIMINAR
    // ================================================================

    // Baja de la herramienta con su enunciado, sus cambios de coste y sus paradas. Una herramienta
    // usada por otros datos maestros no se da de baja.
    public async Task DeleteAsync(string code)
    {
        // Tracked, because Remove below needs the entity attached to this context.
        ToolDB? dbEntity = await beasContext.Tools.FirstOrDefaultAsync(x => x.Code == code);
        if (dbEntity == null)
            throw new EntityNotFoundException("TOOL", code);

        // The usage checks run in a fixed order and the first hit throws, so the exception names
        // one category even when several apply. Routing rows count only when their resource type
        // is null or "W".
        if (await beasContext.ItemRoutingTools.AnyAsync(t =>
            t.ToolCode == code && (t.ResourceType ?? "W") == "W"))
            throw new EntityInUseException("TOOL", [code], ["ITEM_ROUTING_RESOURCE"]);

        if (await beasContext.OperationTools.AnyAsync(t =>
            t.ToolCode == code && (t.ResourceType ?? "W") == "W"))
            throw new EntityInUseException("TOOL", [code], ["OPERATION_RESOURCE"]);

        if (await beasContext.WorkOrderRoutingTools.AnyAsync(t =>
            t.ToolCode == code && (t.ResourceType ?? "W") == "W"))
            throw new EntityInUseException("TOOL", [code], ["WORK_ORDER_OPERATION_RESOURCE"]);

        // Time receipts refer to the tool through WkzId.
        if (await beasContext.ProductionTimes.AnyAsync(p => p.WkzId == code))
            throw new EntityInUseException("TOOL", [code], ["TIME_RECEIPT"]);

        if (await beasContext.QcTemplates.AnyAsync(q => q.ToolId == code))
            throw new EntityInUseException("TOOL", [code], ["QC_TEMPLATE"]);

        if (await beasContext.QcInspectionPlanPositions.AnyAsync(q => q.ToolId == code))
            throw new EntityInUseException("TOOL", [code], ["QC_INSPECTION_PLAN_POSITION"]);

        if (await beasContext.QcOrderLines.AnyAsync(q => q.ToolId == code))
            throw new EntityInUseException("TOOL", [code], ["QC_ORDER_POSITION"]);

        // Maintenance objects point to a tool through the base object type constant plus the code.
        if (await beasContext.MaintenanceObjects.AnyAsync(m =>
            m.BaseObjectType == MaintenanceBaseObjectType && m.BaseObjectId == code))
            throw new EntityInUseException("TOOL", [code], ["MAINTENANCE_OBJECT"]);

        // Usada como componente por otra herramienta.
        if (await beasContext.ToolComponents.AnyAsync(c =>
            c.ComponentCode == code && c.ToolCode != code))
            throw new EntityInUseException("TOOL", [code], ["TOOL_COMPONENT"]);

        // The component check above skips rows where the tool lists itself, so such a
        // self-reference does not block deletion and is removed here with the tool's own lines.
        List<ToolComponentDB> components = await beasContext.ToolComponents
            .Where(c => c.ToolCode == code)
            .ToListAsync();

        // RemoveRange, like the other removals below, only marks rows; all deletions and the
        // header go to the database in one SaveChangesAsync.
        beasContext.ToolComponents.RemoveRange(components);

        List<ToolCostChangeDB> costChanges = await beasContext.ToolCostChanges
            .Where(c => c.ToolCode == code)
            .ToListAsync();

        beasContext.ToolCostChanges.RemoveRange(costChanges);

        // Only downtimes of the tool resource type are selected, so another resource that shares
        // this code keeps its downtimes.
        List<ResourceDowntimeDB> downtimes = await beasContext.ResourceDowntimes
            .Where(d => d.ResourceCode == code && d.ResourceType == DowntimeResourceType)
            .ToListAsync();

        beasContext.ResourceDowntimes.RemoveRange(downtimes);
        beasContext.Tools.Remove(dbEntity);

        // No explicit transaction is opened here; the single save writes all marked deletions
        // together.
        await beasContext.SaveChangesAsync();
    }

    // ================================================================
    // CONSULTAS DE USO
    // ================================================================

    // Usos de la herramienta por los demás datos maestros, con la categoría, el contexto, la
    // referencia y la descripción de cada uso.
    public async Task<List<ToolUsageEntryDto>> GetUsageAsync(string code)
    {
        // Entries come out grouped by category in a fixed order: item routing, operation, work
        // order, parent tool, quality template, inspection plan, quality order and time receipt,
        // each sorted by its own query.
        List<ToolUsageEntryDto> entries = [];

        // Recursos de la hoja de ruta del artículo.
        List<(string ItemCode, int PositionId, int ToolPositionId)> routingRows = await beasContext.ItemRoutingTools
            .AsNoTracking()
            .Where(t => t.ToolCode == code && (t.ResourceType ?? "W") == "W")
            .OrderBy(t => t.ItemCode).ThenBy(t => t.PositionId).ThenBy(t => t.ToolPositionId)
            .Select(t => new ValueTuple<string, int, int>(t.ItemCode, t.PositionId, t.ToolPositionId))
            .ToListAsync();

        // Distinct item codes let one query fetch every description. The lookup groups by key and
        // keeps the first row, because ToDictionary would throw on duplicate keys.
        List<string> routingItemCodes = routingRows.Select(r => r.Item1).Distinct().ToList();

        // Descripción de la posición de la hoja de ruta a la que pertenece la línea.
        Dictionary<(string ItemCode, int PositionId), string> routingDescriptions = routingItemCodes.Count == 0
            ? []
            : (await beasContext.ItemRoutings
                .AsNoTracking()
                .Where(r => routingItemCodes.Contains(r.ItemCode))
                .Select(r => new ValueTuple<string, int, string?>(r.ItemCode, r.PositionId, r.OperationDescription))
                .ToListAsync())
              .GroupBy(r => (r.Item1, r.Item2))
              .ToDictionary(g => g.Key, g => g.First().Item3);

        // Context is the item code and the reference joins both positions, so position 10 with
        // tool position 2 gives "10/2". A missing routing line leaves the description null.
        foreach (var row in routingRows)
            entries.Add(Usage(
                "ITEM_ROUTING",
                row.Item1,
                $"{row.PositionId}/{row.ToolPositionId}",
                routingDescriptions.GetValueOrDefault((row.Item1, row.PositionId))));

        // Recursos de la operación.
        List<(string OperationCode, int ToolPositionId)> operationRows = await beasContext.OperationTools
            .AsNoTracking()
            .Where(t => t.ToolCode == code && (t.ResourceType ?? "W") == "W")
            .OrderBy(t => t.OperationCode).ThenBy(t => t.ToolPositionId)
            .Select(t => new ValueTuple<string, int>(t.OperationCode, t.ToolPositionId))
            .ToListAsync();

        // Operation descriptions are keyed by operation code in one query; operation rows carry no
        // context.
        List<string> operationCodes = operationRows.Select(r => r.Item1).Distinct().ToList();

        // Descripción de la operación a la que pertenece la línea.
        Dictionary<string, string?> operationDescriptions = operationCodes.Count == 0
            ? []
            : await beasContext.Operations
                .AsNoTracking()
                .Where(o => operationCodes.Contains(o.Code))
                .Select(o => new { o.Code, o.Description })
                .ToDictionaryAsync(o => o.Code, o => o.Description);

        // Reference "OP1/3" for tool position 3 of operation OP1; an unknown operation gives a
        // null description.
        foreach (var row in operationRows)
            entries.Add(Usage(
                "OPERATION",
                null,
                $"{row.OperationCode}/{row.ToolPositionId}",
                operationDescriptions.GetValueOrDefault(row.OperationCode)));

        // Recursos de la hoja de ruta de la orden de trabajo.
        List<(int DocEntry, int LineNumber, int PosId, int ToolPositionId)> workOrderRows =
            await beasContext.WorkOrderRoutingTools
                .AsNoTracking()
                .Where(t => t.ToolCode == code && (t.ResourceType ?? "W") == "W")
                .OrderBy(t => t.DocEntry).ThenBy(t => t.LineNumber)
                .ThenBy(t => t.PosId).ThenBy(t => t.ToolPositionId)
                .Select(t => new ValueTuple<int, int, int, int>(
                    t.DocEntry, t.LineNumber, t.PosId, t.ToolPositionId))
                .ToListAsync();

        // Work-order routing lines are fetched by document entry only, then grouped in memory by
        // entry, line and position, keeping the first description.
        List<int> docEntries = workOrderRows.Select(r => r.Item1).Distinct().ToList();

        // Descripción de la posición de la hoja de ruta de la orden a la que pertenece la línea.
        Dictionary<(int DocEntry, int LineNumber, int PosId), string> workOrderDescriptions = docEntries.Count == 0
            ? []
            : (await beasContext.WorkOrderRoutings
                .AsNoTracking()
                .Where(w => docEntries.Contains(w.DocEntry))
                .Select(w => new ValueTuple<int, int, int, string?>(w.DocEntry, w.LineNumber, w.PosId, w.Description))
                .ToListAsync())
              .GroupBy(w => (w.Item1, w.Item2, w.Item3))
              .ToDictionary(g => g.Key, g => g.First().Item4);

        // Context identifies the order line, for example "120/1", and the reference gives the
        // routing position and tool position.
        foreach (var row in workOrderRows)
            entries.Add(Usage(
                "WORK_ORDER",
                $"{row.DocEntry}/{row.LineNumber}",
                $"{row.PosId}/{row.ToolPositionId}",
                workOrderDescriptions.GetValueOrDefault((row.DocEntry, row.LineNumber, row.PosId))));

        // Otra herramienta de la que forma parte como componente.
        List<ToolComponentDB> parentRows = await beasContext.ToolComponents
            .AsNoTracking()
            .Where(c => c.ComponentCode == code && c.ToolCode != code)
            .OrderBy(c => c.ToolCode).ThenBy(c => c.PositionId)
            .ToListAsync();

        // Descriptions are keyed by the trimmed parent code, and the lookup below trims ToolCode
        // as well, so padded stored codes still match.
        List<string> parentCodes = parentRows.Select(r => r.ToolCode).Distinct().ToList();

        Dictionary<string, string?> parentDescriptions = parentCodes.Count == 0
            ? []
            : await beasContext.Tools
                .AsNoTracking()
                .Where(t => parentCodes.Contains(t.Code))
                .ToDictionaryAsync(t => t.Code.Trim(), t => t.Description);

        // Context is the parent tool and the reference is the component position on that parent.
        foreach (ToolComponentDB row in parentRows)
            entries.Add(Usage("TOOL_BOM", row.ToolCode.Trim(), row.PositionId.ToString(),
                parentDescriptions.GetValueOrDefault(row.ToolCode.Trim())));

        // Quality templates are built directly in the query; Context stays unset.
        entries.AddRange(await beasContext.QcTemplates.AsNoTracking()
            .Where(q => q.ToolId == code).OrderBy(q => q.Code)
            .Select(q => new ToolUsageEntryDto
            {
                Category = "QC_TEMPLATE",
                Reference = q.Code,
                Description = q.Description
            })
            .ToListAsync());

        // The formatting runs after ToListAsync, in memory. The context is the item code, or
        // "item/customer" when a customer is set: item I1 with customer " C2 " gives "I1/C2".
        entries.AddRange((await beasContext.QcInspectionPlanPositions.AsNoTracking()
            .Where(q => q.ToolId == code)
            .OrderBy(q => q.ItemCode).ThenBy(q => q.CustomerId).ThenBy(q => q.PositionId)
            .Select(q => new {
                q.ItemCode,
                q.CustomerId,
                q.PositionId,
                q.Description
            })
            .ToListAsync())
            .Select(q => Usage(
                "QC_INSPECTION_PLAN",
                string.IsNullOrWhiteSpace(q.CustomerId) ? q.ItemCode : $"{q.ItemCode}/{q.CustomerId.Trim()}",
                q.PositionId.ToString(),
                q.Description)));

        // Context is the quality order's document number and the reference is the line position.
        entries.AddRange((await beasContext.QcOrderLines.AsNoTracking()
            .Where(q => q.ToolId == code)
            .OrderBy(q => q.DocumentNumber).ThenBy(q => q.PositionId)
            .Select(q => new
            {
                q.DocumentNumber,
                q.PositionId,
                q.Description,
            })
            .ToListAsync())
            .Select(q => Usage(
                "QC_ORDER",
                q.DocumentNumber.ToString(), q.PositionId.ToString(),
                 q.Description)));

        // Context joins the document number and position, the reference is BuchNrId, and the
        // description slot carries PosId rather than text.
        entries.AddRange((await beasContext.ProductionTimes.AsNoTracking()
                .Where(p => p.WkzId == code)
                .OrderBy(p => p.BelnrId).ThenBy(p => p.BelposId).ThenBy(p => p.BuchNrId)
                .Select(p => new { p.BuchNrId, p.BelnrId, p.BelposId, p.PosId })
                .ToListAsync())
            .Select(p => Usage("TIME_RECEIPT", $"{p.BelnrId}/{p.BelposId}",
                p.BuchNrId.ToString(), p.PosId.ToString())));

        return entries;
    }

    /// <summary>
    /// Builds one entry; every row-based category above goes through here so the four fields are
    /// filled in the same order.
    /// </summary>
    private static ToolUsageEntryDto Usage(string category, string? context, string reference,
        string? description) =>
        new()
        {
            Category = category,
            Context = context,
            Reference = reference,
            Description = description
        };

    // ================================================================
    // METODOS AUXILIARES
    // ================================================================

    // Valores por defecto de un alta de la herramienta en los campos numéricos e identificativos que
    // se reciben vacíos. Las fechas toman el día del alta; los identificadores de horas, el valor
    // preconfigurado; el almacén, el del artículo de referencia.
    private async Task ApplyCreateDefaultsAsync(ToolDto dto)
    {
        // Every default uses ??=, so only nulls are replaced: a caller-sent 0 for AcquisitionCost
        // stays 0. This method runs on create only.
        dto.PurchaseDate ??= DateTime.Today;
        dto.AcquisitionCost ??= 0;
        dto.MaintenanceCost ??= 0;
        dto.OperatingDuration ??= 0;
        dto.OperatingTime ??= 0;
        dto.MaintenanceCostPer ??= 0;
        dto.TimeCostGk ??= 0;
        dto.TimeCostVk ??= 0;
        dto.CostPer ??= 0;
        dto.DeterminedTime ??= 0;
        // Quantity, Yield and the planning flags default to 1, not 0.
        dto.Quantity ??= 1;
        dto.Yield ??= 1;
        dto.ApsView ??= 1;
        dto.CapacityPlanning ??= 1;
        dto.TimeCostTimePer ??= 60;
        // Blank cost-element ids take their system setup values; they stay null when the setting
        // is missing or blank.
        if (string.IsNullOrWhiteSpace(dto.KTimeTypeId))
            dto.KTimeTypeId = await ReadSetupAsync("wkz_ktymetype_id");
        if (string.IsNullOrWhiteSpace(dto.WTimeTypeId))
            dto.WTimeTypeId = await ReadSetupAsync("wkz_wtymetype_id");
        // Runs last, after the other defaults, and fills only a blank warehouse.
        await ApplyDefaultWarehouseAsync(dto);
    }

    // Una herramienta con artículo y sin bodega toma la bodega por defecto del artículo.
    private async Task ApplyDefaultWarehouseAsync(ToolDto dto)
    {
        // Nothing happens without an item code or when a warehouse is already set. Item "A1" with
        // a blank warehouse takes A1's default warehouse; an unknown item leaves it null.
        if (string.IsNullOrWhiteSpace(dto.ItemCode) || !string.IsNullOrWhiteSpace(dto.Warehouse)) return;
        string itemCode = dto.ItemCode.Trim();
        dto.Warehouse = await beasContext.Items
            .AsNoTracking()
            .Where(i => i.ItemCode == itemCode)
            .Select(i => i.DefaultWarehouse)
            .FirstOrDefaultAsync();
    }

    // Valor de una variable de nivel 'sistema' (usuario vacío), recortado; null si no existe.
    private async Task<string?> ReadSetupAsync(string variableId)
    {
        // System-level means the trimmed user column is empty; the first matching row wins.
        string? value = await beasContext.BeasSysSetup
            .AsNoTracking()
            .Where(x => x.User.Trim() == "" && x.VariableId.Trim() == variableId)
            .Select(x => x.Value)
            .FirstOrDefaultAsync();

        // A blank stored value counts as missing, so callers can test for null alone.
        return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    }

    // Comprueba que cada componente del enunciado existe como herramienta.
    private async Task ValidateComponentsExistAsync(List<ToolComponentDto>? components)
    {
        // Null and empty lists pass with no query.
        if (components == null || components.Count == 0) return;

        // Codes are trimmed and made distinct ordinally, so "t1" and "T1" are both looked up.
        List<string> codes = components.Select(c => c.ComponentCode.Trim()).Distinct().ToList();

        List<string> found = await beasContext.Tools
            .AsNoTracking()
            .Where(t => codes.Contains(t.Code))
            .Select(t => t.Code)
            .ToListAsync();

        // Found codes are trimmed and compared ignoring case. With components T1 and T2 where only
        // T1 exists, the check fails on T2.
        HashSet<string> foundSet = new(found.Select(f => f.Trim()), StringComparer.OrdinalIgnoreCase);

        string? missing = codes.FirstOrDefault(c => !foundSet.Contains(c));
        if (missing != null)
            throw new EntityNotFoundException("TOOL", missing);
    }

    // Las relaciones de la herramienta con los demás datos maestros se comprueban solo
    // cuando el valor incluido cambia respecto al almacenado (create y update).
    private async Task ValidateReferencesAsync(ToolDto dto, ToolDB? stored)
    {
        // ChangedCode returns null for blank or unchanged values, so only new codes cost a lookup;
        // on create every non-empty code is checked.
        string? cardCode = ChangedCode(dto.CardCode, stored?.CardCode);
        if (cardCode != null &&
            !await beasContext.BusinessPartners.AsNoTracking().AnyAsync(x => x.CardCode == cardCode))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.CardCode), "BUSINESS_PARTNER", cardCode);

        // The vendor is validated against the same business partner table as the card code.
        string? vendorCode = ChangedCode(dto.VendorCode, stored?.VendorCode);
        if (vendorCode != null &&
            !await beasContext.BusinessPartners.AsNoTracking().AnyAsync(x => x.CardCode == vendorCode))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.VendorCode), "BUSINESS_PARTNER", vendorCode);

        string? project = ChangedCode(dto.Project, stored?.Project);
        if (project != null &&
            !await beasContext.Projects.AsNoTracking().AnyAsync(x => x.Code == project))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.Project), "PROJECT", project);

        // The item reference is checked after any default warehouse was already taken from it.
        string? itemCode = ChangedCode(dto.ItemCode, stored?.ItemCode);
        if (itemCode != null &&
            !await beasContext.Items.AsNoTracking().AnyAsync(x => x.ItemCode == itemCode))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.ItemCode), "ITEM", itemCode);

        // The warehouse is checked before the bin, since the bin lookup depends on it.
        string? warehouse = ChangedCode(dto.Warehouse, stored?.Warehouse);
        if (warehouse != null &&
            !await beasContext.Warehouses.AsNoTracking().AnyAsync(x => x.WhsCode == warehouse))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.Warehouse), "WAREHOUSE", warehouse);

        // Ubicación: se comprueba si cambia o, si cambia la bodega, aunque siga siendo la almacenada,
        // para no aceptar una que no exista en la nueva bodega.
        bool warehouseChanged = stored != null &&
            !string.Equals(dto.Warehouse?.Trim() ?? string.Empty, stored.Warehouse?.Trim() ?? string.Empty,
                StringComparison.Ordinal);

        // A changed bin is always checked. An unchanged bin is checked again when the warehouse
        // changed: stored W1/B1 with incoming W2/B1 yields B1, tested in W2. On create the
        // warehouse flag is false, but ChangedCode already returns any non-empty bin.
        string? binCode = ChangedCode(dto.BinLocation, stored?.BinLocation)
            ?? (warehouseChanged && !string.IsNullOrWhiteSpace(dto.BinLocation) ? dto.BinLocation!.Trim() : null);

        // A null warehouse lets the bin match in any warehouse.
        if (binCode != null && !await BinExistsAsync(dto.Warehouse?.Trim(), binCode))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.BinLocation), "BIN_LOCATION", binCode);

        // Both cost elements are checked against the time type table; on create these may be the
        // setup defaults.
        string? purchaseCostElement = ChangedCode(dto.KTimeTypeId, stored?.KTimeTypeId);
        if (purchaseCostElement != null &&
            !await beasContext.TimeTypes.AsNoTracking().AnyAsync(x => x.Code == purchaseCostElement))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.KTimeTypeId), "COST_ELEMENT", purchaseCostElement);

        string? maintenanceCostElement = ChangedCode(dto.WTimeTypeId, stored?.WTimeTypeId);
        if (maintenanceCostElement != null &&
            !await beasContext.TimeTypes.AsNoTracking().AnyAsync(x => x.Code == maintenanceCostElement))
            throw FieldValidationException.ReferenceNotFound(
                nameof(ToolDto.WTimeTypeId), "COST_ELEMENT", maintenanceCostElement);
    }

    // Código informado distinto al almacenado (o cualquiera, si es un alta); null si
    // es vacío o no ha cambiado, para no revalidarlo.
    private static string? ChangedCode(string? value, string? storedValue)
    {
        // Blank input becomes null, so clearing a field never triggers a lookup.
        string? trimmed = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        // The comparison is ordinal after trimming: " P1 " against stored "P1" gives null, but
        // "p1" against "P1" returns "p1" and is checked again.
        return trimmed == null || string.Equals(trimmed, storedValue?.Trim(), StringComparison.Ordinal)
            ? null
            : trimmed;
    }

    // Existe la ubicación en la bodega indicada (en cualquiera, si no se indica bodega).
    private async Task<bool> BinExistsAsync(string? warehouse, string binCode)
    {
        // The SAP bin table is searched first; the second query runs only when this one finds
        // nothing.
        bool found = await beasContext.BinLocations.AsNoTracking()
            .AnyAsync(b => b.BinCode == binCode && (warehouse == null || b.WhsCode == warehouse));

        // Si no está entre las ubicaciones de SAP, se busca también en las propias.
        return found || await beasContext.BeasBinLocations.AsNoTracking()
            .AnyAsync(b => b.BinCode == binCode && (warehouse == null || b.WhsCode == warehouse));
    }

    // Sustituye el enunciado de la herramienta: conserva y actualiza las posiciones que siguen,
    // elimina las quitadas e inserta las nuevas.
    private void SaveComponents(
        string toolCode,
        List<ToolComponentDto>? components,
        IReadOnlyCollection<ToolComponentDB> existing,
        string currentUser,
        DateTime now)
    {
        // Null means "keep the stored lines"; callers pass existing rows only when the list is
        // non-null.
        if (components == null) return;

        // Lines are matched by position. Any stored position missing from the incoming list is
        // deleted.
        HashSet<int> keptPositions = components.Select(c => c.PositionId).ToHashSet();

        beasContext.ToolComponents.RemoveRange(
            existing.Where(e => !keptPositions.Contains(e.PositionId)));

        foreach (ToolComponentDto dto in components)
        {
            string componentCode = dto.ComponentCode.Trim();
            // A missing quantity means 1, and a stored null quantity is also read as 1, so null
            // against 1 is not a change.
            decimal quantity = dto.Quantity ?? 1;

            // The existing rows are tracked, so changing them below is enough to update them.
            ToolComponentDB? stored = existing.FirstOrDefault(e => e.PositionId == dto.PositionId);
            if (stored == null)
            {
                beasContext.ToolComponents.Add(new ToolComponentDB
                {
                    ToolCode = toolCode,
                    PositionId = dto.PositionId,
                    ComponentCode = componentCode,
                    Quantity = quantity,
                    Info = dto.Info,
                    CreatedTimestamp = now,
                    CreatedUser = currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                });
            }
            else if (stored.ComponentCode.Trim() != componentCode ||
                     (stored.Quantity ?? 1) != quantity ||
                     !SameText(stored.Info, dto.Info))
            {
                // Reached only when code, quantity or info really differ, so unchanged lines keep
                // their previous modified stamp. Info "A" against "a" counts as a change.
                stored.ComponentCode = componentCode;
                stored.Quantity = quantity;
                stored.Info = dto.Info;
                stored.ModifiedTimestamp = now;
                stored.ModifiedUser = currentUser;
            }
        }
    }

    // Sustituye los cambios de coste de la herramienta: conserva y actualiza las entradas con el
    // mismo mensaje, elimina las retiradas e inserta las nuevas.
    private async Task SaveCostChangesAsync(
        string toolCode,
        List<ToolCostChangeDto>? costChanges,
        IReadOnlyCollection<ToolCostChangeDB> existing,
        string currentUser,
        DateTime now)
    {
        // Null keeps the stored entries, as with components.
        if (costChanges == null) return;

        // The case-insensitive set decides which stored entries survive; the ordinal set below
        // detects entries whose message changed only in case.
        HashSet<string> keptMessages = costChanges.Select(c => c.Message.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        HashSet<string> exactMessages = costChanges.Select(c => c.Message.Trim()).ToHashSet(StringComparer.Ordinal);

        beasContext.ToolCostChanges.RemoveRange(
            existing.Where(e => !keptMessages.Contains(e.Message.Trim())));

        // Un mensaje que solo cambia de mayúsculas se elimina y se guarda antes de volver a
        // insertarlo, para no chocar con la clave en una base de datos que no distingue mayúsculas.
        List<ToolCostChangeDB> caseDuplicates = existing
            .Where(e => keptMessages.Contains(e.Message.Trim()) && !exactMessages.Contains(e.Message.Trim()))
            .ToList();

        // Stored "Repair" against incoming "repair" is such a case: the old row is deleted and
        // saved before the insert. This save also writes every other pending change in the
        // context.
        if (caseDuplicates.Count > 0)
        {
            beasContext.ToolCostChanges.RemoveRange(caseDuplicates);
            await beasContext.SaveChangesAsync();
        }

        foreach (ToolCostChangeDto dto in costChanges)
        {
            string message = dto.Message.Trim();
            // A missing amount is stored as 0.
            decimal amount = dto.Amount ?? 0;

            // The stored entry is found ignoring case, so a case-only rename still finds its
            // predecessor.
            ToolCostChangeDB? stored = existing.FirstOrDefault(e =>
                string.Equals(e.Message.Trim(), message, StringComparison.OrdinalIgnoreCase));

            // An exact message match updates in place; a case-only match falls through to an
            // insert, because that row was already deleted above.
            if (stored != null && stored.Message.Trim() == message)
            {
                UpdateCostChange(stored, amount, dto.Originator, currentUser, now);
            }
            else
            {
                // A re-inserted case variant keeps the creation time and user of the entry it
                // replaces; a truly new message takes now and the current user.
                beasContext.ToolCostChanges.Add(new ToolCostChangeDB
                {
                    ToolCode = toolCode,
                    Message = message,
                    Amount = amount,
                    Originator = dto.Originator,
                    CreatedTimestamp = stored?.CreatedTimestamp ?? now,
                    CreatedUser = stored?.CreatedUser ?? currentUser,
                    ModifiedTimestamp = now,
                    ModifiedUser = currentUser
                });
            }
        }
    }

    /// <summary>
    /// Leaves the row untouched, modified stamp included, when the amount (null read as 0) and the
    /// originator are unchanged; otherwise it writes both and stamps the modification.
    /// </summary>
    private static void UpdateCostChange(
        ToolCostChangeDB stored,
        decimal amount,
        string? originator,
        string currentUser,
        DateTime now)
    {
        if ((stored.Amount ?? 0) == amount && SameText(stored.Originator, originator))
            return;

        stored.Amount = amount;
        stored.Originator = originator;
        stored.ModifiedTimestamp = now;
        stored.ModifiedUser = currentUser;
    }

    // Comparación ordinal de textos, con null equivalente a vacío: un cambio solo de mayúsculas
    // cuenta como cambio.
    private static bool SameText(string? stored, string? incoming) =>
        string.Equals(stored ?? string.Empty, incoming ?? string.Empty, StringComparison.Ordinal);
}
