using CrossCutting.Attributes;
using CrossCutting.Enums;
using CrossCutting.Utils;
using Data.DTO.Entities;
using Data.DTO.External.SAP;
using Data.Models.Entities.WorkOrders;
using Microsoft.EntityFrameworkCore;
using BeasContextData.DataContexts;
using BeasBusiness.Services.Repositories.Entities;
using BeasBusiness.Services.Repositories.External.SAP;

namespace BeasBusiness.Services.Implementations.Entities.WorkOrders;

public partial class WorkOrderPositionsService : IWorkOrderPositionsRepository
{
    /// <summary>
    /// One purchase-order / returns line belonging to a work order position.
    /// <see cref="DocNum"/> and <see cref="DocDate"/> may be null.
    /// </summary>
    internal sealed partial record PurchaseLineRow
    {
        /// <summary>
        /// Null when the line is not tied to a posted document number; deconstructing callers must
        /// handle a null here.
        /// </summary>
        public int? DocNum { get; init; } = DocNum;
        public int LineNum { get; init; } = LineNum;
        public int VisOrder { get; init; } = VisOrder;
        public string CardCode { get; init; } = CardCode;
        public string CardName { get; init; } = CardName;
        /// <summary>
        /// Null together with DocNum in the shown summary, so sort or filter on it only after a
        /// null check.
        /// </summary>
        public DateTime? DocDate { get; init; } = DocDate;
        public decimal? Quantity { get; init; } = Quantity;
        public string LineStatus { get; init; } = LineStatus;
        /// <summary>
        /// BaseType, BaseEntry and BaseLine are all nullable, so a line can exist without any base
        /// document link.
        /// </summary>
        public int? BaseType { get; init; } = BaseType;
        public int? BaseEntry { get; init; } = BaseEntry;
        public int? BaseLine { get; init; } = BaseLine;
        /// <summary>
        /// Nullable, so any quantity conversion using it has to choose its own fallback when it is
        /// missing.
        /// </summary>
        public decimal? UnitsPerQuantity { get; init; } = UnitsPerQuantity;

        /// <summary>
        /// The order of these out parameters sets positional deconstruction; inserting or
        /// reordering one silently shifts values in every caller that deconstructs by position.
        /// </summary>
        public void Deconstruct(
            out string Kind,
            out int PosId,
            out bool ForMaterial,
            out int DocEntry,
            out int? DocNum,
            out int LineNum,
            out int VisOrder,
            out string CardCode,
            out string CardName,
            out DateTime? DocDate,
            out decimal? Quantity,
            out string LineStatus,
            out int? BaseType,
            out int? BaseEntry,
            out int? BaseLine,
            out decimal? UnitsPerQuantity)
        {
            (Kind, PosId, ForMaterial, DocEntry) = (this.Kind, this.PosId, this.ForMaterial, this.DocEntry);
            (DocNum, LineNum, VisOrder) = (this.DocNum, this.LineNum, this.VisOrder);
            (CardCode, CardName, DocDate, Quantity) = (this.CardCode, this.CardName, this.DocDate, this.Quantity);
            (LineStatus, BaseType, BaseEntry, BaseLine) = (this.LineStatus, this.BaseType, this.BaseEntry, this.BaseLine);
            // Assigned alone because the grouped tuple assignments above stop at BaseLine; leaving
            // this out would fail to compile, since every out parameter must be assigned.
            UnitsPerQuantity = this.UnitsPerQuantity;
        }
    }

    /// <summary>
    /// One inventory transfer line with a from or to bin code
    /// and its optional batch.
    /// </summary>

    /// <summary>
    /// One batch/serial on an inventory document line, with its warehouse,
    /// item, quantity and status. <see cref="IsSerial"/> tells whether
    /// <see cref="DistNumber"/> is a serial number or a batch number.
    /// </summary>
}
