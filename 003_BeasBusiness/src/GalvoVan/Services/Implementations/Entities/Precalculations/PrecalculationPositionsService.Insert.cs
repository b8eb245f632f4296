/*
 * Inserts a new structure object into a precalculation at a given line. It validates the requested
 * type and item, confirms the target line exists, and checks the schema's change lock when
 * inserting a calculation object or into a cost line. It then dispatches by type: new material and
 * operation lines go to dedicated helpers, new assemblies and existing-item material lines go
 * through exploded insertion, and other accepted types go to the engine. Each branch returns a
 * structure-change result.
 */
using BeasBusiness.Models.Precalculation;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Entities.Precalculations
{
	public partial class PrecalculationPositionsService : IPrecalculationPositionsRepository
	{
		public async Task<PrecalculationStructureChangeDto> InsertAsync(int precalculationId, PrecalculationInsertObjectDto dto, string? currentUser = null, CancellationToken ct = default)
		{
			if (!InsertTypes.Contains(dto.Type))
				throw new ValidationException($"Unknown structure object type {dto.Type}.");
			if (dto.Type == MaterialLine && string.IsNullOrWhiteSpace(dto.ItemCode))
				throw new ValidationException("An item is required to insert an existing item.");

			var dividerType = await beasContext.PrecalculationStructures.AsNoTracking()
				.Where(x => x.PrecalculationId == precalculationId && x.BuchnrId == dto.LineId)
				.Select(x => (short?)(x.LineType ?? 0))
				.FirstOrDefaultAsync(ct);
			if (dividerType == null)
				throw new KeyNotFoundException($"Line {dto.LineId} of precalculation {precalculationId} not found.");

			// Inserting calculation objects or inserting into cost lines requires an unlocked schema.
			if (dto.Type == InsertCalculationObject || IsCostLine(dividerType))
			{
				var schemaId = await beasContext.Precalculations.AsNoTracking().Where(x => x.Id == precalculationId).Select(x => x.SchemaId).FirstOrDefaultAsync(ct);
				var schema = await PrecalculationSchemaHeader.LoadAsync(beasContext, schemaId, ct);
				// A null schema header passes this check, since only LockChange equal to 1 throws.
				if (schema?.LockChange == 1)
					throw SchemaLockedError();
			}

			if (dto.Type == NewMaterial)
			{
				return await InsertNewMaterialAsync(precalculationId, dto.LineId, ct);
			}
			if (dto.Type == OperationLine)
			{
				return await AddOperationAtLineAsync(precalculationId, dto.LineId, currentUser, ct);
			}

			if (dto.Type == NewAssembly)
			{
				var newId = await InsertExplodedAsync(precalculationId, dto.LineId, dto.Type, null, null, ct);
				return StructureChange(newId, null);
			}
			if (dto.Type == MaterialLine)
			{
				// ItemCode is non-blank here because of the earlier validation, and the same
				// trimmed code is used for both the existence check and the insert.
				var itemCode = dto.ItemCode.Trim();
				var itemExists = await beasContext.Items.AsNoTracking().AnyAsync(x => x.ItemCode == itemCode, ct);
				if (!itemExists)
					throw new ValidationException($"Item {itemCode} does not exist.");

				var newId = await InsertExplodedAsync(precalculationId, dto.LineId, dto.Type, itemCode, dto.Version, ct);
				return StructureChange(newId, null);
			}

			// Remaining types accepted by InsertTypes fall through to the engine; ItemCode may be
			// null here, in which case trimming is skipped.
			var lineNo = await engine.InsertObjectAsync(precalculationId, dto.LineId, dto.Type, dto.ItemCode?.Trim(), ct);
			return StructureChange(lineNo, null);
		}
	}
}
