/*
 * Converts work order routing rows between the database entity, the DTO and the domain object.
 * Reads go through an expression tree that can be composed into queries. It trims many string
 * columns and unpacks a flag string and an inverted integer into booleans. Writes either build a
 * new entity or copy a DTO onto an entity the caller already holds, and both pack the booleans
 * back through one shared flag encoder. Only the in-place copy keeps the flag characters the
 * encoder does not own. The domain conversion works from the DTO alone and carries a narrower set
 * of fields.
 */
using BeasBusiness.Models.WorkOrder.WorkOrderRouting;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;

namespace BeasBusiness.Mappings.Entities.WorkOrder.WorkOrderRouting
{
    /// <summary>
    /// Holds no mutable state. The read mapping is a static readonly expression shared by every
    /// caller, FromDtoToDb and FromDtoToDomain depend only on their argument, and ApplyDtoToDb
    /// changes only the entity passed to it.
    /// </summary>
    internal static class WorkOrderRoutingMapper
    {
        /// <summary>
        /// This is an expression tree rather than a compiled delegate, so a LINQ provider such as
        /// Entity Framework Core can translate it inside a Select over the entity set; to map an
        /// object already in memory, call Compile() on it first. Null tests use the conditional
        /// operator because ?. is not allowed in expression trees, and when compiled they also keep
        /// Trim from running on a null column. Trim strips leading and trailing white space from
        /// the listed text columns, while Instructions, StructureInfo, the attachments and
        /// MilestoneReceiptText are copied as stored.
        /// </summary>
        public static readonly Expression<Func<WorkOrderRoutingDB, WorkOrderRoutingDto>> FromDbToDto =
            db => new WorkOrderRoutingDto
            {
                DocEntry = db.DocEntry,
                LineNumber = db.LineNumber,
                PosId = db.PosId,
                Description = db.Description != null ? db.Description.Trim() : null,
                Closed = db.Closed,
                OperationType = db.OperationType,
                Active = db.Active != null ? db.Active.Trim() : null,
                Bde = db.Bde != null ? db.Bde.Trim() : null,
                StartDate = db.StartDate,
                EndDate = db.EndDate,
                TotalStartDate = db.TotalStartDate,
                TotalEndDate = db.TotalEndDate,
                WaitStartDate = db.WaitStartDate,
                WaitEndDate = db.WaitEndDate,
                TransferStartDate = db.TransferStartDate,
                TransferEndDate = db.TransferEndDate,
                RowNumber = db.RowNumber,
                StructureInfo = db.StructureInfo,
                Attachment1 = db.Attachment1,
                Attachment2 = db.Attachment2,
                Attachment3 = db.Attachment3,
                Booked = db.Booked != null ? db.Booked.Trim() : null,
                Provided = db.Provided != null ? db.Provided.Trim() : null,
                ResourceId = db.ResourceId != null ? db.ResourceId.Trim() : null,
                PlannedSetupTime = db.PlannedSetupTime,
                PlannedRunTime = db.PlannedRunTime,
                HandlingTime = db.HandlingTime,
                TeardownTime = db.TeardownTime,
                Utilization = db.Utilization,
                OperationCount = db.OperationCount,
                QuantityPer = db.QuantityPer,
                TimePerQuantity = db.TimePerQuantity,
                ColorId = db.ColorId,
                BitmapName = db.BitmapName != null ? db.BitmapName.Trim() : null,
                PositionText = db.PositionText != null ? db.PositionText.Trim() : null,
                ThTimeTypeId = db.ThTimeTypeId != null ? db.ThTimeTypeId.Trim() : null,
                TnTimeTypeId = db.TnTimeTypeId != null ? db.TnTimeTypeId.Trim() : null,
                TrTimeTypeId = db.TrTimeTypeId != null ? db.TrTimeTypeId.Trim() : null,
                TimeTypeId = db.TimeTypeId != null ? db.TimeTypeId.Trim() : null,
                PTimeTypeId = db.PTimeTypeId != null ? db.PTimeTypeId.Trim() : null,
                OperationCode = db.OperationCode != null ? db.OperationCode.Trim() : null,
                OverlapLimit = db.OverlapLimit,
                ScrapFixedQty = db.ScrapFixedQty,
                ScrapPercent = db.ScrapPercent,
                LotSize = db.LotSize,
                PartialLotSize = db.PartialLotSize,
                QualityControlId = db.QualityControlId != null ? db.QualityControlId.Trim() : null,
                ConfirmFactor = db.ConfirmFactor,
                ConfirmInUnits = db.ConfirmInUnits != null ? db.ConfirmInUnits.Trim() : null,
                MultiMachineAllocation = db.MultiMachineAllocation != null ? db.MultiMachineAllocation.Trim() : null,
                MultiMachineAllocationQty = db.MultiMachineAllocationQty,
                SetupTime2 = db.SetupTime2,
                OriginalPositionId = db.OriginalPositionId,
                TimeRecordingFlag = db.TimeRecordingFlag != null ? db.TimeRecordingFlag.Trim() : null,
                TimeRecordingDate = db.TimeRecordingDate,
                ModuleId = db.ModuleId != null ? db.ModuleId.Trim() : null,
                WageGroup = db.WageGroup != null ? db.WageGroup.Trim() : null,
                ProcessingType = db.ProcessingType != null ? db.ProcessingType.Trim() : null,
                MultiMachineRequirement = db.MultiMachineRequirement,
                TimeTypeCode = db.TimeTypeCode != null ? db.TimeTypeCode.Trim() : null,
                SubcontractFlag = db.SubcontractFlag != null ? db.SubcontractFlag.Trim() : null,
                PhantomAssemblyGroup = db.PhantomAssemblyGroup != null ? db.PhantomAssemblyGroup.Trim() : null,
                PhantomAssemblyGroupPosition = db.PhantomAssemblyGroupPosition,
                PhantomAssemblyGroupQuantity = db.PhantomAssemblyGroupQuantity,
                PersonId = db.PersonId != null ? db.PersonId.Trim() : null,
                ProjectUid = db.ProjectUid,
                StartDateFixed = db.StartDateFixed,
                MilestoneDate = db.MilestoneDate,
                Milestone = db.Milestone != null ? db.Milestone.Trim() : null,
                ResourceOptimization = db.ResourceOptimization != 1,
                CostExtended = db.CostExtended,
                CostCenterId = db.CostCenterId != null ? db.CostCenterId.Trim() : null,
                Instructions = db.Instructions,
                LoginBlock = db.Flags != null && db.Flags.Length >= 3 && db.Flags.Substring(2, 1) == "1",
                BlockClosingWithLessQty = db.Flags != null && db.Flags.Length >= 4 && db.Flags.Substring(3, 1) == "1",
                InvisibleInPostCalculation = db.Flags != null && db.Flags.Length >= 5 && db.Flags.Substring(4, 1) == "1",
                SlaveOpBelongsToMaster = db.SlaveOpBelongsToMaster,
                VendorCode = db.VendorCode != null ? db.VendorCode.Trim() : null,
                SubcontractItemCode = db.SubcontractItemCode != null ? db.SubcontractItemCode.Trim() : null,
                SubcontractPrice = db.SubcontractPrice,
                SubcontractPricePer = db.SubcontractPricePer,
                SubcontractMinPrice = db.SubcontractMinPrice,
                SubcontractTransportPrice = db.SubcontractTransportPrice,
                SubcontractTransportPriceType = db.SubcontractTransportPriceType,
                SubcontractCurrency = db.SubcontractCurrency != null ? db.SubcontractCurrency.Trim() : null,
                UDF1 = db.UDF1 != null ? db.UDF1.Trim() : null,
                UDF2 = db.UDF2 != null ? db.UDF2.Trim() : null,
                UDF3 = db.UDF3 != null ? db.UDF3.Trim() : null,
                UDF4 = db.UDF4 != null ? db.UDF4.Trim() : null,
                UDF5 = db.UDF5 != null ? db.UDF5.Trim() : null,
                UDF6 = db.UDF6 != null ? db.UDF6.Trim() : null,
                UDF7 = db.UDF7 != null ? db.UDF7.Trim() : null,
                UDF8 = db.UDF8 != null ? db.UDF8.Trim() : null,
                UDF9 = db.UDF9 != null ? db.UDF9.Trim() : null,
                UDF10 = db.UDF10 != null ? db.UDF10.Trim() : null,
                UDF11 = db.UDF11 != null ? db.UDF11.Trim() : null,
                UDF12 = db.UDF12 != null ? db.UDF12.Trim() : null,
                UDF13 = db.UDF13 != null ? db.UDF13.Trim() : null,
                UDF14 = db.UDF14 != null ? db.UDF14.Trim() : null,
                UDF15 = db.UDF15 != null ? db.UDF15.Trim() : null,
                PurchaseOrderWarehouse = db.PurchaseOrderWarehouse,
                ActualTime = db.ActualTime,
                SortId = db.SortId,
                Number = db.Number,
                GoodQuantity = db.GoodQuantity,
                GoodQuantityRu = db.GoodQuantityRu,
                ScrapQuantityActual = db.ScrapQuantityActual,
                ScrapQuantityActualRu = db.ScrapQuantityActualRu,
                ReceiptCount = db.ReceiptCount,
                WorkTime = db.WorkTime,
                TimeGrade = db.TimeGrade,
                CloseDate = db.CloseDate,
                CloseFrom = db.CloseFrom != null ? db.CloseFrom.Trim() : null,
                MilestoneReceiptUser1 = db.MilestoneReceiptUser1 != null ? db.MilestoneReceiptUser1.Trim() : null,
                MilestoneReceiptUser2 = db.MilestoneReceiptUser2 != null ? db.MilestoneReceiptUser2.Trim() : null,
                MilestoneReceiptText = db.MilestoneReceiptText,
                MarginalCostPerMinute = db.MarginalCostPerMinute,
                FullCostPerMinute = db.FullCostPerMinute,
                SetupCostGk = db.SetupCostGk,
                SetupCostVk = db.SetupCostVk,
                TeardownCostGk = db.TeardownCostGk,
                TeardownCostVk = db.TeardownCostVk,
                HandlingCostGk = db.HandlingCostGk,
                HandlingCostVk = db.HandlingCostVk,
                PersonCostGk = db.PersonCostGk,
                PersonCostVk = db.PersonCostVk,
                TimeTypeGkPercent = db.TimeTypeGkPercent,
                TimeTypeVkPercent = db.TimeTypeVkPercent,
                SetupTimeTypeGkPercent = db.SetupTimeTypeGkPercent,
                SetupTimeTypeVkPercent = db.SetupTimeTypeVkPercent,
                TeardownTimeTypeGkPercent = db.TeardownTimeTypeGkPercent,
                TeardownTimeTypeVkPercent = db.TeardownTimeTypeVkPercent,
                HandlingTimeTypeGkPercent = db.HandlingTimeTypeGkPercent,
                HandlingTimeTypeVkPercent = db.HandlingTimeTypeVkPercent,
                PersonTimeTypeGkPercent = db.PersonTimeTypeGkPercent,
                PersonTimeTypeVkPercent = db.PersonTimeTypeVkPercent,
                Released = db.Released != null ? db.Released.Trim() : null,
                CreatedTimestamp = db.CreatedTimestamp,
                CreatedUser = db.CreatedUser != null ? db.CreatedUser.Trim() : null,
                ModifiedTimestamp = db.ModifiedTimestamp,
                ModifiedUser = db.ModifiedUser != null ? db.ModifiedUser.Trim() : null,
            };

        /// <summary>
        /// Builds a fresh entity from a DTO. The flag string starts from nothing, so EncodeFlags
        /// pads it to six zeros and only positions 2 to 4 carry DTO values. ResourceOptimization is
        /// stored inverted, true as 0 and false as 1, matching the read side, which treats only 1
        /// as false. RowNumber, StructureInfo, the attachments, ActualTime, SortId, Number, the
        /// good and scrap quantities, ReceiptCount, WorkTime, TimeGrade, Released and the created
        /// and modified stamps are not assigned and keep the entity type's defaults. Strings are
        /// copied untrimmed.
        /// </summary>
        public static WorkOrderRoutingDB FromDtoToDb(WorkOrderRoutingDto dto) => new WorkOrderRoutingDB
        {
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            PosId = dto.PosId,
            OperationType = dto.OperationType,
            MarginalCostPerMinute = dto.MarginalCostPerMinute,
            FullCostPerMinute = dto.FullCostPerMinute,
            SetupCostGk = dto.SetupCostGk,
            SetupCostVk = dto.SetupCostVk,
            TeardownCostGk = dto.TeardownCostGk,
            TeardownCostVk = dto.TeardownCostVk,
            HandlingCostGk = dto.HandlingCostGk,
            HandlingCostVk = dto.HandlingCostVk,
            PersonCostGk = dto.PersonCostGk,
            PersonCostVk = dto.PersonCostVk,
            TimeTypeGkPercent = dto.TimeTypeGkPercent,
            TimeTypeVkPercent = dto.TimeTypeVkPercent,
            SetupTimeTypeGkPercent = dto.SetupTimeTypeGkPercent,
            SetupTimeTypeVkPercent = dto.SetupTimeTypeVkPercent,
            TeardownTimeTypeGkPercent = dto.TeardownTimeTypeGkPercent,
            TeardownTimeTypeVkPercent = dto.TeardownTimeTypeVkPercent,
            HandlingTimeTypeGkPercent = dto.HandlingTimeTypeGkPercent,
            HandlingTimeTypeVkPercent = dto.HandlingTimeTypeVkPercent,
            PersonTimeTypeGkPercent = dto.PersonTimeTypeGkPercent,
            PersonTimeTypeVkPercent = dto.PersonTimeTypeVkPercent,
            Description = dto.Description,
            Closed = dto.Closed,
            Active = dto.Active,
            Bde = dto.Bde,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            TotalStartDate = dto.TotalStartDate,
            TotalEndDate = dto.TotalEndDate,
            WaitStartDate = dto.WaitStartDate,
            WaitEndDate = dto.WaitEndDate,
            TransferStartDate = dto.TransferStartDate,
            TransferEndDate = dto.TransferEndDate,
            Booked = dto.Booked,
            Provided = dto.Provided,
            ResourceId = dto.ResourceId,
            PlannedSetupTime = dto.PlannedSetupTime,
            PlannedRunTime = dto.PlannedRunTime,
            HandlingTime = dto.HandlingTime,
            TeardownTime = dto.TeardownTime,
            Utilization = dto.Utilization,
            OperationCount = dto.OperationCount,
            QuantityPer = dto.QuantityPer,
            TimePerQuantity = dto.TimePerQuantity,
            ColorId = dto.ColorId,
            BitmapName = dto.BitmapName,
            PositionText = dto.PositionText,
            ThTimeTypeId = dto.ThTimeTypeId,
            TnTimeTypeId = dto.TnTimeTypeId,
            TrTimeTypeId = dto.TrTimeTypeId,
            TimeTypeId = dto.TimeTypeId,
            PTimeTypeId = dto.PTimeTypeId,
            OperationCode = dto.OperationCode,
            OverlapLimit = dto.OverlapLimit,
            ScrapFixedQty = dto.ScrapFixedQty,
            ScrapPercent = dto.ScrapPercent,
            LotSize = dto.LotSize,
            PartialLotSize = dto.PartialLotSize,
            QualityControlId = dto.QualityControlId,
            ConfirmFactor = dto.ConfirmFactor,
            ConfirmInUnits = dto.ConfirmInUnits,
            MultiMachineAllocation = dto.MultiMachineAllocation,
            MultiMachineAllocationQty = dto.MultiMachineAllocationQty,
            SetupTime2 = dto.SetupTime2,
            OriginalPositionId = dto.OriginalPositionId,
            TimeRecordingFlag = dto.TimeRecordingFlag,
            TimeRecordingDate = dto.TimeRecordingDate,
            ModuleId = dto.ModuleId,
            WageGroup = dto.WageGroup,
            ProcessingType = dto.ProcessingType,
            MultiMachineRequirement = dto.MultiMachineRequirement,
            TimeTypeCode = dto.TimeTypeCode,
            SubcontractFlag = dto.SubcontractFlag,
            PhantomAssemblyGroup = dto.PhantomAssemblyGroup,
            PhantomAssemblyGroupPosition = dto.PhantomAssemblyGroupPosition,
            PhantomAssemblyGroupQuantity = dto.PhantomAssemblyGroupQuantity,
            PersonId = dto.PersonId,
            ProjectUid = dto.ProjectUid,
            StartDateFixed = dto.StartDateFixed,
            MilestoneDate = dto.MilestoneDate,
            Milestone = dto.Milestone,
            MilestoneReceiptUser1 = dto.MilestoneReceiptUser1,
            MilestoneReceiptUser2 = dto.MilestoneReceiptUser2,
            MilestoneReceiptText = dto.MilestoneReceiptText,
            CloseDate = dto.CloseDate,
            CloseFrom = dto.CloseFrom,
            ResourceOptimization = dto.ResourceOptimization ? 0 : 1,
            CostExtended = dto.CostExtended,
            CostCenterId = dto.CostCenterId,
            Instructions = dto.Instructions,
            Flags = EncodeFlags(dto, null),
            SlaveOpBelongsToMaster = dto.SlaveOpBelongsToMaster,
            VendorCode = dto.VendorCode,
            SubcontractItemCode = dto.SubcontractItemCode,
            SubcontractPrice = dto.SubcontractPrice,
            SubcontractPricePer = dto.SubcontractPricePer,
            SubcontractMinPrice = dto.SubcontractMinPrice,
            SubcontractTransportPrice = dto.SubcontractTransportPrice,
            SubcontractTransportPriceType = dto.SubcontractTransportPriceType,
            SubcontractCurrency = dto.SubcontractCurrency,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,
            PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse,
        };

        /// <summary>
        /// Produces the string the read expression decodes. That expression takes position 2 as
        /// LoginBlock, 3 as BlockClosingWithLessQty and 4 as InvisibleInPostCalculation, each true
        /// only when the string is long enough and the character is '1'. The current value, or an
        /// empty string for null, is right-padded with '0' to at least six characters, so a longer
        /// string keeps its length and all positions except 2 to 4 pass through. Example: current
        /// "1" pads to "100000", and with only LoginBlock set the result is "101000".
        /// </summary>
        private static string EncodeFlags(WorkOrderRoutingDto dto, string? current)
        {
            // Pif_Op_WorkorderPosition.Flags — store relevant bits, keep unknown ones untouched (best-effort)
            char[] chars = (current ?? string.Empty).PadRight(6, '0').ToCharArray();
            // Writing index 2 cannot go out of range, because the padding guarantees at least six
            // characters even for a stored value such as "1".
            chars[2] = dto.LoginBlock ? '1' : '0';                  // Login block
            // If the stored string was shorter than four characters, this slot came from the
            // padding and held '0' before being set.
            chars[3] = dto.BlockClosingWithLessQty ? '1' : '0';     // Block closing with less qty
            // Position 4 is the highest one written, so position 5 and anything after it keep the
            // stored or padded character.
            chars[4] = dto.InvisibleInPostCalculation ? '1' : '0';  // Invisible in post-calculation
            // The result is never null and never shorter than six characters, so the read
            // expression's length checks always pass for strings written here and return exactly
            // the three booleans just stored.
            return new string(chars);
        }

        /// <summary>
        /// Copies a DTO onto an existing entity in place; nothing is saved here, so the caller must
        /// persist the entity through its own context. DocEntry, LineNumber and PosId are not
        /// assigned, so the row keeps the identity it was loaded with. A null dto or db throws
        /// NullReferenceException at the first assignment, before any column has changed.
        /// </summary>
        public static void ApplyDtoToDb(WorkOrderRoutingDto dto, WorkOrderRoutingDB db)
        {
            // Each assignment reads only the DTO and writes its own column, so their order does
            // not matter. The Flags line is the only one that also reads from db, and it does so
            // before overwriting that same column.
            db.OperationType = dto.OperationType;
            db.MarginalCostPerMinute = dto.MarginalCostPerMinute;
            db.FullCostPerMinute = dto.FullCostPerMinute;
            db.SetupCostGk = dto.SetupCostGk;
            db.SetupCostVk = dto.SetupCostVk;
            db.TeardownCostGk = dto.TeardownCostGk;
            db.TeardownCostVk = dto.TeardownCostVk;
            db.HandlingCostGk = dto.HandlingCostGk;
            db.HandlingCostVk = dto.HandlingCostVk;
            db.PersonCostGk = dto.PersonCostGk;
            db.PersonCostVk = dto.PersonCostVk;
            db.TimeTypeGkPercent = dto.TimeTypeGkPercent;
            db.TimeTypeVkPercent = dto.TimeTypeVkPercent;
            db.SetupTimeTypeGkPercent = dto.SetupTimeTypeGkPercent;
            db.SetupTimeTypeVkPercent = dto.SetupTimeTypeVkPercent;
            db.TeardownTimeTypeGkPercent = dto.TeardownTimeTypeGkPercent;
            db.TeardownTimeTypeVkPercent = dto.TeardownTimeTypeVkPercent;
            db.HandlingTimeTypeGkPercent = dto.HandlingTimeTypeGkPercent;
            db.HandlingTimeTypeVkPercent = dto.HandlingTimeTypeVkPercent;
            db.PersonTimeTypeGkPercent = dto.PersonTimeTypeGkPercent;
            db.PersonTimeTypeVkPercent = dto.PersonTimeTypeVkPercent;
            // Strings are written back untrimmed. A value that went through the read expression
            // therefore reaches the entity in its trimmed form, not with its original padding.
            db.Description = dto.Description;
            // Closed is copied as given and is not derived from CloseDate or CloseFrom.
            db.Closed = dto.Closed;
            db.Active = dto.Active;
            db.Bde = dto.Bde;
            db.StartDate = dto.StartDate;
            db.EndDate = dto.EndDate;
            db.TotalStartDate = dto.TotalStartDate;
            db.TotalEndDate = dto.TotalEndDate;
            db.WaitStartDate = dto.WaitStartDate;
            db.WaitEndDate = dto.WaitEndDate;
            db.TransferStartDate = dto.TransferStartDate;
            db.TransferEndDate = dto.TransferEndDate;
            // RowNumber, StructureInfo and the three attachments are written only by this method,
            // while FromDtoToDb leaves them at the entity defaults.
            db.RowNumber = dto.RowNumber;
            db.StructureInfo = dto.StructureInfo;
            db.Attachment1 = dto.Attachment1;
            db.Attachment2 = dto.Attachment2;
            db.Attachment3 = dto.Attachment3;
            db.Booked = dto.Booked;
            db.Provided = dto.Provided;
            db.ResourceId = dto.ResourceId;
            db.PlannedSetupTime = dto.PlannedSetupTime;
            db.PlannedRunTime = dto.PlannedRunTime;
            db.HandlingTime = dto.HandlingTime;
            db.TeardownTime = dto.TeardownTime;
            db.Utilization = dto.Utilization;
            db.OperationCount = dto.OperationCount;
            db.QuantityPer = dto.QuantityPer;
            db.TimePerQuantity = dto.TimePerQuantity;
            db.ColorId = dto.ColorId;
            db.BitmapName = dto.BitmapName;
            db.PositionText = dto.PositionText;
            db.ThTimeTypeId = dto.ThTimeTypeId;
            db.TnTimeTypeId = dto.TnTimeTypeId;
            db.TrTimeTypeId = dto.TrTimeTypeId;
            db.TimeTypeId = dto.TimeTypeId;
            db.PTimeTypeId = dto.PTimeTypeId;
            db.OperationCode = dto.OperationCode;
            db.OverlapLimit = dto.OverlapLimit;
            db.ScrapFixedQty = dto.ScrapFixedQty;
            db.ScrapPercent = dto.ScrapPercent;
            db.LotSize = dto.LotSize;
            db.PartialLotSize = dto.PartialLotSize;
            db.QualityControlId = dto.QualityControlId;
            db.ConfirmFactor = dto.ConfirmFactor;
            db.ConfirmInUnits = dto.ConfirmInUnits;
            db.MultiMachineAllocation = dto.MultiMachineAllocation;
            db.MultiMachineAllocationQty = dto.MultiMachineAllocationQty;
            db.SetupTime2 = dto.SetupTime2;
            db.OriginalPositionId = dto.OriginalPositionId;
            db.TimeRecordingFlag = dto.TimeRecordingFlag;
            db.TimeRecordingDate = dto.TimeRecordingDate;
            db.ModuleId = dto.ModuleId;
            db.WageGroup = dto.WageGroup;
            db.ProcessingType = dto.ProcessingType;
            db.MultiMachineRequirement = dto.MultiMachineRequirement;
            db.TimeTypeCode = dto.TimeTypeCode;
            db.SubcontractFlag = dto.SubcontractFlag;
            db.PhantomAssemblyGroup = dto.PhantomAssemblyGroup;
            db.PhantomAssemblyGroupPosition = dto.PhantomAssemblyGroupPosition;
            db.PhantomAssemblyGroupQuantity = dto.PhantomAssemblyGroupQuantity;
            db.PersonId = dto.PersonId;
            // ProjectUid is assigned directly, and no lookup or check of the project happens here.
            db.ProjectUid = dto.ProjectUid;
            db.StartDateFixed = dto.StartDateFixed;
            db.MilestoneDate = dto.MilestoneDate;
            db.Milestone = dto.Milestone;
            db.MilestoneReceiptUser1 = dto.MilestoneReceiptUser1;
            db.MilestoneReceiptUser2 = dto.MilestoneReceiptUser2;
            db.MilestoneReceiptText = dto.MilestoneReceiptText;
            // CloseDate and CloseFrom overwrite the stored values with whatever the DTO holds,
            // including null or default values.
            db.CloseDate = dto.CloseDate;
            db.CloseFrom = dto.CloseFrom;
            // Inverted to match the read expression, which yields false only for a stored 1.
            // Example: a stored 2 reads as true and is written back as 0, so values other than 0
            // and 1 do not survive a round trip.
            db.ResourceOptimization = dto.ResourceOptimization ? 0 : 1;
            db.CostExtended = dto.CostExtended;
            db.CostCenterId = dto.CostCenterId;
            db.Instructions = dto.Instructions;
            // Passing the stored flags keeps every position other than 2 to 4. FromDtoToDb passes
            // null instead, which resets those other positions to '0'.
            db.Flags = EncodeFlags(dto, db.Flags);
            db.SlaveOpBelongsToMaster = dto.SlaveOpBelongsToMaster;
            db.VendorCode = dto.VendorCode;
            db.SubcontractItemCode = dto.SubcontractItemCode;
            db.SubcontractPrice = dto.SubcontractPrice;
            db.SubcontractPricePer = dto.SubcontractPricePer;
            db.SubcontractMinPrice = dto.SubcontractMinPrice;
            db.SubcontractTransportPrice = dto.SubcontractTransportPrice;
            db.SubcontractTransportPriceType = dto.SubcontractTransportPriceType;
            db.SubcontractCurrency = dto.SubcontractCurrency;
            // All fifteen user-defined fields are assigned, so a null in the DTO clears the
            // matching column rather than leaving it unchanged.
            db.UDF1 = dto.UDF1;
            db.UDF2 = dto.UDF2;
            db.UDF3 = dto.UDF3;
            db.UDF4 = dto.UDF4;
            db.UDF5 = dto.UDF5;
            db.UDF6 = dto.UDF6;
            db.UDF7 = dto.UDF7;
            db.UDF8 = dto.UDF8;
            db.UDF9 = dto.UDF9;
            db.UDF10 = dto.UDF10;
            db.UDF11 = dto.UDF11;
            db.UDF12 = dto.UDF12;
            db.UDF13 = dto.UDF13;
            db.UDF14 = dto.UDF14;
            db.UDF15 = dto.UDF15;
            // ActualTime, SortId, Number, the good and scrap quantities and their Ru variants,
            // ReceiptCount, WorkTime, TimeGrade, Released and the created and modified stamps are
            // filled by the read expression but not assigned here. They keep their stored values
            // through an update.
            db.PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse;
        }

        /// <summary>
        /// Builds the domain object from the DTO, with no trimming or flag-string parsing of its
        /// own, so it uses whatever values the DTO already holds. The three flags stay as separate
        /// booleans, while ResourceOptimization is turned back into 0 for true and 1 for false, as
        /// on the entity. OriginalPositionId, the time recording, phantom assembly and cost rate
        /// fields, the milestone receipt and close fields, RowNumber, the attachments, the actual
        /// quantities and the stamps are not set and keep the domain type's defaults.
        /// </summary>
        public static WorkOrderRoutingDomain FromDtoToDomain(WorkOrderRoutingDto dto) => new WorkOrderRoutingDomain
        {
            DocEntry = dto.DocEntry,
            LineNumber = dto.LineNumber,
            PosId = dto.PosId,
            Description = dto.Description,
            Closed = dto.Closed,
            Active = dto.Active,
            Bde = dto.Bde,
            StartDate = dto.StartDate,
            EndDate = dto.EndDate,
            TotalStartDate = dto.TotalStartDate,
            TotalEndDate = dto.TotalEndDate,
            WaitStartDate = dto.WaitStartDate,
            WaitEndDate = dto.WaitEndDate,
            TransferStartDate = dto.TransferStartDate,
            TransferEndDate = dto.TransferEndDate,
            Booked = dto.Booked,
            Provided = dto.Provided,
            ResourceId = dto.ResourceId,
            PlannedSetupTime = dto.PlannedSetupTime,
            PlannedRunTime = dto.PlannedRunTime,
            HandlingTime = dto.HandlingTime,
            TeardownTime = dto.TeardownTime,
            Utilization = dto.Utilization,
            OperationCount = dto.OperationCount,
            QuantityPer = dto.QuantityPer,
            TimePerQuantity = dto.TimePerQuantity,
            ColorId = dto.ColorId,
            BitmapName = dto.BitmapName,
            PositionText = dto.PositionText,
            ThTimeTypeId = dto.ThTimeTypeId,
            TnTimeTypeId = dto.TnTimeTypeId,
            TrTimeTypeId = dto.TrTimeTypeId,
            TimeTypeId = dto.TimeTypeId,
            PTimeTypeId = dto.PTimeTypeId,
            OperationCode = dto.OperationCode,
            OverlapLimit = dto.OverlapLimit,
            ScrapFixedQty = dto.ScrapFixedQty,
            ScrapPercent = dto.ScrapPercent,
            LotSize = dto.LotSize,
            PartialLotSize = dto.PartialLotSize,
            QualityControlId = dto.QualityControlId,
            ConfirmFactor = dto.ConfirmFactor,
            ConfirmInUnits = dto.ConfirmInUnits,
            MultiMachineAllocation = dto.MultiMachineAllocation,
            MultiMachineAllocationQty = dto.MultiMachineAllocationQty,
            SetupTime2 = dto.SetupTime2,
            PersonId = dto.PersonId,
            ProjectUid = dto.ProjectUid,
            StartDateFixed = dto.StartDateFixed,
            MilestoneDate = dto.MilestoneDate,
            Milestone = dto.Milestone,
            ResourceOptimization = dto.ResourceOptimization ? 0 : 1,
            CostExtended = dto.CostExtended,
            CostCenterId = dto.CostCenterId,
            Instructions = dto.Instructions,
            LoginBlock = dto.LoginBlock,
            BlockClosingWithLessQty = dto.BlockClosingWithLessQty,
            InvisibleInPostCalculation = dto.InvisibleInPostCalculation,
            SlaveOpBelongsToMaster = dto.SlaveOpBelongsToMaster,
            VendorCode = dto.VendorCode,
            SubcontractItemCode = dto.SubcontractItemCode,
            SubcontractPrice = dto.SubcontractPrice,
            SubcontractPricePer = dto.SubcontractPricePer,
            SubcontractMinPrice = dto.SubcontractMinPrice,
            SubcontractTransportPrice = dto.SubcontractTransportPrice,
            SubcontractTransportPriceType = dto.SubcontractTransportPriceType,
            SubcontractCurrency = dto.SubcontractCurrency,
            UDF1 = dto.UDF1,
            UDF2 = dto.UDF2,
            UDF3 = dto.UDF3,
            UDF4 = dto.UDF4,
            UDF5 = dto.UDF5,
            UDF6 = dto.UDF6,
            UDF7 = dto.UDF7,
            UDF8 = dto.UDF8,
            UDF9 = dto.UDF9,
            UDF10 = dto.UDF10,
            UDF11 = dto.UDF11,
            UDF12 = dto.UDF12,
            UDF13 = dto.UDF13,
            UDF14 = dto.UDF14,
            UDF15 = dto.UDF15,
            PurchaseOrderWarehouse = dto.PurchaseOrderWarehouse,
        };
    }
}
