namespace BeasBusiness.Models.QcOrder.QcOrderTransfer;

/// <summary>
/// Values of the QC order's MaterialTransfer column: 1 while the checked stock still has to
/// leave QC, 2 once the transfer is booked.
/// </summary>
public enum QcOrderMaterialTransfer
{
    TransferRequired = 1,
    Transferred = 2,
}

/// <summary>Values of the QC order's closed flag (ABGKZ).</summary>
public static class QcOrderClosedFlag
{
    public const string Closed = "J";
}

/// <summary>
/// The U_beas_basetype a transfer document line carries: QC for accepted (sevk) quantity, QB
/// for rejected quantity.
/// </summary>
public static class QcOrderTransferBaseTypeCodes
{
    public const string Sevk = "QC";
    public const string Reject = "QB";
}

/// <summary>The document types of a QC order transfer.</summary>
public static class QcOrderTransferDocumentTypeCodes
{
    public const string TransferRequest = "TransferRequest";
    public const string Transfer = "Transfer";
    public const string Issue = "Issue";
    public const string PoReturn = "PoReturn";
}
