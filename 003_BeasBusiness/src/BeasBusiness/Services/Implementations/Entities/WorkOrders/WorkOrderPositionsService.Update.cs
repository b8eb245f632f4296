/*
 * Updates one work order position, found by document entry and line number, from a DTO and also
 * saves the work order header fields that travel in the same DTO. All checks run before the first
 * save, and the position and the header are then written in two separate saves. Project and print
 * flag changes on the header are pushed to the whole work order with bulk updates that go straight
 * to the database and skip tracked entities. For that reason the edited position is reloaded
 * before the quantity follow-ups run and the result is mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BeasBusiness.Models.WorkOrder.WorkOrderPosition;
using BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderPosition;
using BeasBusiness.Models.WorkOrder.WorkOrderMaterial;
using BeasBusiness.Models.WorkOrder;
using BeasBusiness.Others;
using BeasBusiness.Others.Webhooks;
using BeasBusiness.Others.WorkOrders;
using BeasBusiness.Others.Exceptions;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders
{
  public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
  {
    /// <summary>
    /// Throws KeyNotFoundException when no position matches, and ArgumentException or a 409
    /// conflict when a check fails.
    /// </summary>
    public async Task<WorkOrderPositionDto> UpdateAsync(int docEntry, int lineNumber, WorkOrderPositionDto dto, string currentUser)
    {
      var position = await beasContext.WorkOrdersPositions
          .FirstOrDefaultAsync(x => x.DocEntry == docEntry && x.LineNumber == lineNumber)
          ?? throw new KeyNotFoundException($"WorkOrderPosition with DocEntry '{docEntry}' and LineNumber '{lineNumber}' not found.");

      // Captured before the entity is overwritten, because comparing after the assignment further
      // down would always be false.
      var quantityChanged = position.QuantityConsumption != dto.QuantityConsumption;

      // These checks come before any write, so a rejected update leaves the stored row untouched.
      EnsureNotNegative(dto.QuantityConsumption, "Qty. to produce");
      EnsureNotNegative(dto.QuantityPlanned, "Qty. planned");
      EnsureNotNegative(dto.QuantityOrdered, "Qty. ordered");
      // Zero is refused only when the quantity changes: stored 0 and sent 0 passes, but stored 5
      // and sent 0 throws.
      if (quantityChanged && dto.QuantityConsumption == 0)
        throw new ArgumentException("Please enter production quantity.");

      // The comparison is trimmed and ordinal, so "W01 " against "W01" and null against null count
      // as unchanged and skip the item check. The untrimmed DTO value is still what gets stored.
      if (!string.Equals(position.WarehouseCode?.Trim(), dto.WarehouseCode?.Trim(), StringComparison.Ordinal))
        await EnsureWarehouseAvailableForItemAsync(position.ItemCode, dto.WarehouseCode, CancellationToken.None);

      PlanningWindow.ValidateIfChanged(position.DeliveryDate, dto.DeliveryDate, "Delivery date");

      var header = await beasContext.WorkOrders
          .FirstOrDefaultAsync(x => x.DocEntry == docEntry);

      // With no header row, the collective order rule is not applied.
      if (quantityChanged && header?.CollectiveOrder == 1)
        throw new RenrizaOperationException("The quantity of a collective order position cannot be changed.", StatusCodes.Status409Conflict);

      if (header != null)
        PlanningWindow.ValidateIfChanged(header.DeliveryDate, dto.WoDeliveryDate, "Work order delivery date");

      position.StatusId = dto.StatusId;
      position.WarehouseCode = dto.WarehouseCode;
      position.QuantityOrdered = dto.QuantityOrdered;
      position.QuantityConsumption = dto.QuantityConsumption;
      // For these three fields a null in the DTO keeps the stored value, while every other field
      // is overwritten even with null.
      position.QuantityPlanned = dto.QuantityPlanned ?? position.QuantityPlanned;
      position.QuantityWaste = dto.QuantityWaste ?? position.QuantityWaste;
      position.UnitConversionFactor = dto.UnitConversionFactor ?? position.UnitConversionFactor;
      position.Project = dto.Project;
      // The stored value is a task uid looked up from the DTO's project and task number.
      position.ProjectTaskUid = await ResolveProjectTaskUidAsync(dto.Project, dto.ProjectTask);
      position.AdditionalText = dto.AdditionalText;
      // Boolean flags are stored as 1 or 0, and the print flag as "J" or "N".
      position.Confirmed = dto.Approved ? 1 : 0;
      position.CanModifyWo = dto.AllowChanges ? 1 : 0;
      position.StartCapacityPlanning = dto.CapacityPlanning ? 1 : 0;
      position.StartDisposition = dto.MaterialPlanning ? 1 : 0;
      position.StartBooking = dto.StartBooking ? 1 : 0;
      position.StartTimeRequest = dto.StartTimeRequest ? 1 : 0;
      position.PrintFlag = dto.PrintFlag ? "J" : "N";
      position.PrintDate = dto.PrintDate;
      position.RevisionLevel = dto.RevisionLevel;
      position.StartDatePlanned = dto.StartDatePlanned;
      position.StartStructureDate = dto.StartStructureDate;
      position.RawMaterialId = dto.RawMaterialId;
      position.MatchCode = dto.MatchCode;
      position.Din = dto.Din;
      position.BranchId = dto.BranchId;
      position.QcInspectionPlanId = dto.QcInspectionPlanId;
      position.SchemaId = dto.SchemaId;
      position.AccountWip = dto.AccountWip?.Trim();
      position.AccountVariance = dto.AccountVariance?.Trim();
      position.StlItemCode = dto.StlItemCode;
      position.VariantRoutingIndex = dto.VariantRoutingIndex;
      position.SalesPrice = dto.SalesPrice;
      position.StandardCostId = dto.StandardCostId;
      position.BatchId = dto.BatchId;
      position.SortOrder = dto.SortOrder;
      position.StartDate = dto.StartDate;
      position.EndDate = dto.EndDate;
      position.DeliveryDate = dto.DeliveryDate;
      // A null list keeps the existing documents, while an empty list is serialized and replaces
      // them.
      if (dto.DocumentEntries != null)
        position.Documents = WorkOrderPositionDocumentsCodec.Serialize(dto.DocumentEntries);
      position.UDF1 = dto.UDF1;
      position.UDF2 = dto.UDF2;
      position.UDF3 = dto.UDF3;
      position.UDF4 = dto.UDF4;
      position.UDF5 = dto.UDF5;
      position.UDF6 = dto.UDF6;
      position.UDF7 = dto.UDF7;
      position.UDF8 = dto.UDF8;
      position.UDF9 = dto.UDF9;
      position.UDF10 = dto.UDF10;
      position.UDF11 = dto.UDF11;
      position.UDF12 = dto.UDF12;
      position.UDF13 = dto.UDF13;
      position.UDF14 = dto.UDF14;
      position.UDF15 = dto.UDF15;
      position.ModifiedTimestamp = DateTime.Now;
      position.ModifiedUser = currentUser;

      // The position is committed on its own, so a failure in the header save below leaves this
      // change stored.
      await beasContext.SaveChangesAsync();

      if (header is not null)
      {
        // Header fields editable alongside the position are saved
        // together with it.
        var oldWoProject = header.Project;
        // Old header values are kept so that transitions can be detected after the DTO values are
        // written.
        var oldWoPrintFlag = header.PrintFlag?.Trim() == "J";
        var oldWoClosed = header.Closed == true;

        header.DeliveryDate = dto.WoDeliveryDate;
        header.Closed = dto.WoClosed;
        header.Locked = dto.WoLocked;
        header.AdditionalText = dto.WoAdditionalText;
        header.Project = dto.WoProject;
        header.StatusId = dto.WoStatusId;
        header.PrintFlag = dto.WoPrintFlag ? "J" : "N";
        await beasContext.SaveChangesAsync();

        // Runs after the header is saved.
        await SyncHeaderItemCodeAsync(docEntry, header);

        // The closing event fires only when the save flips the
        // Closed flag from open to closed, not on reopening.
        if (!oldWoClosed && dto.WoClosed)
          await webhookPublisher.PublishAsync("workorders.closed", docEntry.ToString(), new WebhookEventData("WorkOrders", "closed", docEntry.ToString()));

        // A changed header project is passed on to all positions
        // and materials of the work order.
        if (dto.WoProject != oldWoProject)
        {
          // This also overwrites the edited position, so a DTO with Project "P1" and a header
          // project changed to "P2" leaves the position with "P2".
          await beasContext.WorkOrdersPositions
            .Where(x => x.DocEntry == docEntry)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.Project, dto.WoProject));

          await beasContext.WorkOrderMaterials
            .Where(x => x.DocEntry == docEntry)
            .ExecuteUpdateAsync(s => s.SetProperty(x => x.Project, dto.WoProject));
        }

        // A changed header print flag is passed on to the positions
        // that are not closed.
        if (dto.WoPrintFlag && !oldWoPrintFlag)
          await beasContext.WorkOrdersPositions
            .Where(x => x.DocEntry == docEntry && (x.PrintFlag == null || x.PrintFlag.Trim() != "J") && x.Closed == false)
            .ExecuteUpdateAsync(s => s
              .SetProperty(x => x.PrintFlag, "J")
              .SetProperty(x => x.PrintDate, DateTime.Now));
        else if (!dto.WoPrintFlag && oldWoPrintFlag)
          await beasContext.WorkOrdersPositions
            .Where(x => x.DocEntry == docEntry && x.PrintFlag != null && x.PrintFlag.Trim() == "J" && x.Closed == false)
            .ExecuteUpdateAsync(s => s
              .SetProperty(x => x.PrintFlag, "N")
              .SetProperty(x => x.PrintDate, (DateTime?)null));

        // The bulk updates above change the database but not this tracked entity, so the reload
        // pulls in their project and print flag values. It is needed only in this branch, because
        // the bulk updates happen only here.
        await beasContext.Entry(position).ReloadAsync();
      }

      // Runs after every save, so the follow-ups see the final stored data.
      await RunQuantityChangeFollowUpsAsync(docEntry, quantityChanged);

      // The result is mapped from the tracked entity, which holds the stored values of this
      // position.
      var result = WorkOrderPositionMapper.FromDbToDto.Compile().Invoke(position);
      // The task number is read back from the stored uid rather than copied from the DTO.
      result.ProjectTask = await GetTaskNumberAsync(position.ProjectTaskUid);
      return result;
    }
  }
}
