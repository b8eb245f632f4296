/*
 * Reads cockpit data through beasContext with untracked queries: whether a resource has an active
 * interruption, the newest material requirements run with its line count, and the lines of one run
 * shaped for a grid. The Id returned by LastMaterialRequirements is a DocEntry, the same key
 * MaterialRequirementsLines filters on.
 */
using BeasBusiness.Models.Cockpit;
using BeasBusiness.Models.Interruption;
using BeasBusiness.Models.MaterialRequirementsHeader;
using BeasBusiness.Models.Menu;
using BeasBusiness.Models.Personnel;
using BeasBusiness.Models.ProductionOrder;
using BeasBusiness.Models.ServiceCall;
using BeasBusiness.Models.Location;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Models.Warehouse;
using BeasBusiness.Others.Shared;
using BeasBusiness.Services.Repositories.Views;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Sap.Data.Hana;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BeasBusiness.Services.Implementations.Views.Cockpit
{
	public partial class CockpitService : ICockpitRepository
	{
		public async Task<InterruptionStatusInfo> ResourceInterruptionInformation(string resourceId, CancellationToken cancellationToken)
		{
			// Only an active interruption counts: status 0 with now inside its range, a missing start
			// or end read as open-ended. The inner join drops any interruption whose PersonId has no
			// Personnel row, so such a resource reads as not interrupted. With no ordering, if several
			// rows match the resource, which one is returned is not fixed.
			var now = DateTime.Now;
			var interruptionInformation = await beasContext.Interruptions.
				AsNoTracking().
				Join(beasContext.Personnel,
				i => i.PersonId,
				p => p.PersId,
				(i, p) => new
				{
					i,
					p
				}).
				Where(ip => ip.i.AplatzId == resourceId &&
					ip.i.StatusId == 0 &&
					(ip.i.DateFrom ?? InterruptionSentinel.UnboundedStart) <= now &&
					(ip.i.DateTo ?? InterruptionSentinel.IndefiniteEnd) >= now).
				Select(ip => new InterruptionStatusInfo
				{
					Employee = ip.p.DisplayName ?? string.Empty,
					StartDate = ip.i.DateFrom ?? default,
					InterruptionID = ip.i.ReasonId ?? string.Empty,
					InterruptionReason = ip.i.ReasonInfo ?? string.Empty
				}).
				FirstOrDefaultAsync(cancellationToken);
			// Callers never receive null. A matched interruption whose fields are null maps to the
			// same empty strings and default date, so empty values alone do not prove there was no
			// match.
			if (interruptionInformation is null)
			{
				interruptionInformation = new InterruptionStatusInfo
				{
					Employee = string.Empty,
					StartDate = default,
					InterruptionID = string.Empty,
					InterruptionReason = string.Empty
				};
			}
			return interruptionInformation;
		}

		public async Task<MaterialRequirementsHeaderDto?> LastMaterialRequirements(CancellationToken cancellationToken)
		{
			// The newest header is the one with the highest DocEntry, not the latest
			// CalculationDate. Only those two columns are fetched.
			var latest = await beasContext.MaterialRequirementsHeaders
				.AsNoTracking()
				.OrderByDescending(h => h.DocEntry)
				.Select(h => new { h.DocEntry, h.CalculationDate })
				.FirstOrDefaultAsync(cancellationToken);

			// With no header at all the result is null, unlike the interruption lookup, which
			// returns an empty object.
			if (latest == null)
				return null;

			// The lines are counted in a second query, so a header with no lines gets a Total of
			// 0.
			var total = await beasContext.MaterialRequirementsLines
				.CountAsync(l => l.DocEntry == latest.DocEntry, cancellationToken);

			return new MaterialRequirementsHeaderDto
			{
				Id = latest.DocEntry,
				CalculationDate = latest.CalculationDate ?? default,
				Total = total
			};
		}

		public async Task<List<MaterialRequirementsDto>> MaterialRequirementsLines(int docEntry, GridQuery gridQuery)
		{
			// OnHand sums stock over every warehouse row of the item, not only the default
			// warehouse. A missing ItemInfo gives a null Warehouse and 0 on hand. A negative
			// AvailableQuantity is clamped, so -5 becomes 0. Sorting runs in the database query,
			// and the whole filtered set is returned.
			var res = await beasContext.MaterialRequirementsLines
				.AsNoTracking()
				.Where(l => l.DocEntry == docEntry)
				.Select(l => new MaterialRequirementsDto
				{
					Id = l.LineId,
					ItemCode = l.ItemCode,
					ProdOrder = l.ProdOrder,
					Quantity = l.Quantity,
					Warehouse = l.ItemInfo != null ? l.ItemInfo.DefaultWarehouse : null,
					OnHand = l.ItemInfo != null ?
						l.ItemInfo.WarehouseInfo.Sum(wi => wi.OnHand) : 0,
					AvailableForRequest = l.AvailableQuantity < 0 ? 0 : l.AvailableQuantity,
				})
				.SortByMultipleColumns(gridQuery.Sortings, additionalSorts: gridQuery.AdditionalSorts)
				.ToListAsync();

			return res;
		}
	}
}
