namespace BeasBusiness.Services.Implementations.Entities.QcOrderTransfer;
using BeasBusiness.Models.QcOrder.QcOrderTransfer;
using BeasBusiness.Services.Repositories.Entities;

public partial class QcOrderTransferService : IQcOrderTransferRepository
{
    internal sealed partial record NumberedMovement(
        int    ObjectType,
        int    DocEntry,
        int    DocLine,
        string ItemCode,
        int    SysNumber);

    /// <summary>
    /// Posted quantity per SysNumber for one warehouse.
    /// </summary>
    internal sealed partial record PostedQuantity;

    /// <summary>
    /// SAP distribution-number record Code and Version for a (SysNumber, ItemCode) pair.
    /// </summary>
    internal sealed record NumberInfo(string DistNumber, string Version);

    /// <summary>
    /// What the QC specification knows about an item. Unit decides whether a line spells out a
    /// number column at all, and whether a numbered line appears fully posted.
    /// </summary>
    internal sealed record LineItem(
        bool   BatchManaged,
        bool   SerialManaged,
        string Unit)
    {
        /// <summary>
        /// True when the item is tracked by batch or by serial number; either way its lines carry a
        /// SysNumber, so an item flagged for both still counts once as numbered. Only items with
        /// neither flag are treated as plain quantity lines, and the Unit then decides nothing
        /// about a number column. Because this is computed on each read rather than stored, the
        /// value can never drift from the two flags, and records built with the same flags always
        /// compare equal on it too. Callers that branch on numbered versus plain lines should test
        /// this property instead of repeating the flag check, so both kinds of management stay
        /// handled alike everywhere.
        /// </summary>
        public bool Numbered => BatchManaged || SerialManaged;
    }

    /// <summary>
    /// A posted document line, identified by the document it belongs to. ObjectType is part of
    /// the key because different document types number their lines independently.
    /// </summary>
    internal sealed record PostedLineKey(int ObjectType, int DocEntry, int LineNum, string BaseType);

    /// <summary>
    /// One movement a document took out of a particular position, per document type, document,
    /// line and SysNumber.
    /// </summary>
    internal sealed record OutboundMovement(int ObjectType, int DocEntry, int DocLine, int SysNumber, decimal Quantity);

    /// <summary>
    /// A line set decomposed, with what this form has already transferred. One value rather than
    /// a tuple because its consumers - the remainder and the completeness check - must agree on it.
    /// </summary>
    internal sealed record LoadedLines(
        List<QcOrderTransferLineDto> Lines,
        TransferredTotals            Totals,
        bool                         WholeBatch)
    {
        /// <summary>
        /// The remainder this form posts. For a whole batch it is the open quantity of the lines;
        /// otherwise it is the plan less what this form has transferred, floored at zero.
        /// </summary>
        public decimal Remaining(decimal planned) => WholeBatch
            ? Lines.Sum(l => l.OpenQuantity)
            : Math.Max(planned - Totals.Total, 0m);

        /// <summary>
        /// Whether the batch is already fully posted: for a whole batch when no line has an open
        /// quantity left, otherwise when the transferred total reaches the plan.
        /// </summary>
        public bool Complete(decimal planned) => WholeBatch
            ? Lines.All(l => l.OpenQuantity <= 0m)
            : Totals.Total >= planned;
    }

    /// <summary>
    /// A document a destination base copies its lines from, keyed by object type, document
    /// and base type.
    /// </summary>
    internal sealed record ExistingDocumentKey(int ObjectType, int DocEntry, string BaseType);
}
