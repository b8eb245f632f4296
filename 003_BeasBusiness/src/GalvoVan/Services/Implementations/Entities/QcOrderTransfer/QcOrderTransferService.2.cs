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

    /// <summary>
    /// What the QC specification knows about an item. Unit decides whether a line spells out a
    /// number column at all, and whether a numbered line appears fully posted.
    /// </summary>

    /// <summary>
    /// A posted document line, identified by the document it belongs to. ObjectType is part of
    /// the key because different document types number their lines independently.
    /// </summary>

    /// <summary>
    /// One movement a document took out of a particular position, per document type, document,
    /// line and SysNumber.
    /// </summary>

    /// <summary>
    /// A line set decomposed, with what this form has already transferred. One value rather than
    /// a tuple because its consumers - the remainder and the completeness check - must agree on it.
    /// </summary>

    /// <summary>
    /// A document a destination base copies its lines from, keyed by object type, document
    /// and base type.
    /// </summary>
}
